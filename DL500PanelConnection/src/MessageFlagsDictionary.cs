using System.Collections.Generic;
using Ace;

namespace DL500.Panel.Connection
{
	/// <summary>
	/// The status flags a status reply carries: every bool property of the message by name.
	/// </summary>
	internal class MessageFlagsDictionary : Dictionary<string, bool>
	{
		internal MessageFlagsDictionary(IMessage message)
		{
			foreach (var property in message.Info.Properties) {
				if (property.Value.Attributes["type"] == "bool")
					Add(property.Key, (bool) message.GetProperty(property.Key, 0, typeof(bool)));
			}
		}
	}
}
