using System;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Text;
using Ace;

namespace DL500.Panel.Connection
{
	/// <summary>
	/// Helpers shared by the panel sessions: message dumps for error reports, progress, and the
	/// conversions between panel values and database columns.
	/// </summary>
	internal static class Utilities
	{
		/// <summary>
		/// The message as it goes over the wire: its id and every property with its index and
		/// value.
		/// </summary>
		internal static string ToString(IMessage message)
		{
			return message.ToString();
		}

		/// <summary>
		/// One "name[index]" line for every property that holds a faulty default, the properties
		/// that make a message not Valid.
		/// </summary>
		internal static string ShowInvalidMessage(IMessage message)
		{
			var text = new StringBuilder();
			foreach (var name in message.Info.Properties.Keys) {
				for (int index = 0; index <= message.Count; index++) {
					if (message.GetPropertyStatus(name, index) == PropertyStatus.FaultDefault)
						text.AppendFormat(CultureInfo.InvariantCulture, "{0}[{1}]", name, index).AppendLine();
				}
			}
			return text.ToString();
		}

		/// <summary>
		/// Keeps the stack trace of an exception caught on another thread when it is thrown again.
		/// </summary>
		internal static void PreserveStackTrace(Exception exception)
		{
			var method = typeof(Exception).GetMethod("InternalPreserveStackTrace", BindingFlags.Instance | BindingFlags.NonPublic);
			if (method != null)
				method.Invoke(exception, null);
		}

		/// <summary>
		/// current of total in whole per cents (0 when there is nothing to do).
		/// </summary>
		internal static int CalculateProgress(int current, int total)
		{
			return total > 0 ? (int)((long)current * 100 / total) : 0;
		}

		/// <summary>
		/// An address as the database column holds it: its four bytes in machine order.
		/// </summary>
		internal static int IPAddressToInt(IPAddress address)
		{
			return BitConverter.ToInt32(address.GetAddressBytes(), 0);
		}

		internal static IPAddress IntToIPAddress(int value)
		{
			return new IPAddress(BitConverter.GetBytes(value));
		}

		/// <summary>
		/// Bytes as the database column holds them: hex digits, two per byte.
		/// </summary>
		internal static string BytesToString(byte[] value)
		{
			return BitConverter.ToString(value).Replace("-", string.Empty);
		}

		internal static byte[] StringToBytes(string value)
		{
			var result = new byte[value.Length / 2];
			for (int i = 0; i < result.Length; i++)
				result[i] = Convert.ToByte(value.Substring(2 * i, 2), 16);
			return result;
		}

		/// <summary>
		/// A card as the USER_CARD column holds it: its bytes as decimal numbers joined by dots,
		/// trailing zero bytes left out ("12.0.255"); a card of zeros only is no card (null).
		/// </summary>
		internal static object MakeCardData(byte[] card)
		{
			int length = card == null ? 0 : card.Length;
			while (length > 0 && card[length - 1] == 0)
				length--;
			if (length == 0)
				return null;
			var parts = new string[length];
			for (int i = 0; i < length; i++)
				parts[i] = card[i].ToString(CultureInfo.InvariantCulture);
			return string.Join(".", parts);
		}
	}
}
