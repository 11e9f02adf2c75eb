using System;
using Ace.Ats;

namespace DL500.Panel.Connection.Dialer.Chiron
{
	/// <summary>
	/// Determines the dialer type.
	/// </summary>
	internal static class ChironDetector {
		/// <summary>
		/// Creates a manager of the Chiron dialers.
		/// </summary>
		/// <param name="dialerTransfer">A parent dialer transfer entity.</param>
		/// <param name="dgpDevice">An ATS DGP device assigned to the dialer.</param>
		/// <param name="version">A version of the dialer firmware to determine what exactly
		/// protocol should be used.</param>
		/// <returns>For a Chiron 7400/7420/7440 dialer, returns the corresponding dialer object.
		/// Throws an exception otherwise.</returns>
		internal static IAsyncDialerTransfer CreateDgpDialerTransfer(IDialerTransfer dialerTransfer, AtsDgpDevice dgpDevice, string version) {
			// The model is the text before the first space or dot of the version string. An
			// unparsable string throws from the ChironVersion constructor before this switch is
			// reached.
			var ver = new ChironVersion(version);
			switch (ver.Model) {
			case "7400":
				return new Chiron7400(dialerTransfer, dgpDevice);
			case "7420":
				return new Chiron7420(dialerTransfer, dgpDevice);
			case "7440":
				return new Chiron7440(dialerTransfer, dgpDevice);
			// Any other model, including one with the right digits but different letter case or
			// extra characters, is rejected.
			default:
				throw new NotSupportedException(string.Format("The dialer version {0} is not supported", version));
			}
		}
	}
}
