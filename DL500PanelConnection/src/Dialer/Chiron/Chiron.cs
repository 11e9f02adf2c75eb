/*
 * Builds the asynchronous upload and download chains for three dialer models. Each method creates
 * its transfer stages back to front, handing each stage the next stage's Begin as its
 * continuation, and returns the first stage's Begin for the caller to start. The last stage
 * continues with completed, which every stage also receives as its other callback. The models
 * differ only in the stages between the common and VDS ones: GPRS for 7400, Ethernet for 7420, and
 * Ethernet then GPRS for 7440.
 */
using System;
using Ace.Ats;
using DL500.Api;

namespace DL500.Panel.Connection.Dialer.Chiron
{
	internal sealed class Chiron7400 : IAsyncDialerTransfer
	{
		private readonly IDialerTransfer dialerTransfer;
		private readonly AtsDgpDevice dgpDevice;

		internal Chiron7400(IDialerTransfer dialerTransfer, AtsDgpDevice dgpDevice)
		{
			this.dialerTransfer = dialerTransfer;
			this.dgpDevice = dgpDevice;
		}

		Action IAsyncDialerTransfer.Upload(Action completed)
		{
			ChironUploadCommon common = null;
			ChironUploadGprs gprs = null;
			ChironUploadVds vds = null;

			// Stages are built in reverse because each constructor needs its successor's Begin,
			// which must already exist.
			vds = new ChironUploadVds(dialerTransfer, dgpDevice, completed, completed);
			gprs = new ChironUploadGprs(dialerTransfer, dgpDevice, completed, vds.Begin);
			common = new ChironUploadCommon(dialerTransfer, dgpDevice, completed, gprs.Begin);

			// Nothing is sent until the returned action is invoked; invoking it starts the common
			// stage.
			return common.Begin;
		}

		Action IAsyncDialerTransfer.Download(Action completed)
		{
			ChironDownloadCommon common = null;
			ChironDownloadGprs gprs = null;
			ChironDownloadVds vds = null;

			vds = new ChironDownloadVds(dialerTransfer, dgpDevice, completed, completed);
			gprs = new ChironDownloadGprs(dialerTransfer, dgpDevice, completed, vds.Begin);
			common = new ChironDownloadCommon(dialerTransfer, dgpDevice, completed, gprs.Begin);

			return common.Begin;
		}
	}

	internal class Chiron7420 : IAsyncDialerTransfer
	{
		private readonly IDialerTransfer dialerTransfer;
		private readonly AtsDgpDevice dgpDevice;

		internal Chiron7420(IDialerTransfer dialerTransfer, AtsDgpDevice dgpDevice)
		{
			this.dialerTransfer = dialerTransfer;
			this.dgpDevice = dgpDevice;
		}

		Action IAsyncDialerTransfer.Upload(Action completed)
		{
			ChironUploadCommon common = null;
			ChironUploadEthernet ethernet = null;
			ChironUploadVds vds = null;

			// The chain has the same shape as in Chiron7400, with Ethernet in place of GPRS.
			vds = new ChironUploadVds(dialerTransfer, dgpDevice, completed, completed);
			ethernet = new ChironUploadEthernet(dialerTransfer, dgpDevice, completed, vds.Begin);
			common = new ChironUploadCommon(dialerTransfer, dgpDevice, completed, ethernet.Begin);

			return common.Begin;
		}

		Action IAsyncDialerTransfer.Download(Action completed)
		{
			ChironDownloadCommon common = null;
			ChironDownloadEthernet ethernet = null;
			ChironDownloadVds vds = null;

			vds = new ChironDownloadVds(dialerTransfer, dgpDevice, completed, completed);
			ethernet = new ChironDownloadEthernet(dialerTransfer, dgpDevice, completed, vds.Begin);
			common = new ChironDownloadCommon(dialerTransfer, dgpDevice, completed, ethernet.Begin);

			return common.Begin;
		}
	}

	internal class Chiron7440 : IAsyncDialerTransfer
	{
		private readonly IDialerTransfer dialerTransfer;
		private readonly AtsDgpDevice dgpDevice;

		internal Chiron7440(IDialerTransfer dialerTransfer, AtsDgpDevice dgpDevice)
		{
			this.dialerTransfer = dialerTransfer;
			this.dgpDevice = dgpDevice;
		}

		Action IAsyncDialerTransfer.Upload(Action completed)
		{
			ChironUploadCommon common = null;
			ChironUploadEthernet ethernet = null;
			ChironUploadGprs gprs = null;
			ChironUploadVds vds = null;

			// The upload order here is common, Ethernet, GPRS, then VDS, each stage starting the
			// next.
			vds = new ChironUploadVds(dialerTransfer, dgpDevice, completed, completed);
			gprs = new ChironUploadGprs(dialerTransfer, dgpDevice, completed, vds.Begin);
			ethernet = new ChironUploadEthernet(dialerTransfer, dgpDevice, completed, gprs.Begin);
			common = new ChironUploadCommon(dialerTransfer, dgpDevice, completed, ethernet.Begin);

			return common.Begin;
		}

		Action IAsyncDialerTransfer.Download(Action completed)
		{
			ChironDownloadCommon common = null;
			ChironDownloadEthernet ethernet = null;
			ChironDownloadGprs gprs = null;
			ChironDownloadVds vds = null;

			// The download uses the same stage order as the upload, built from the download stage
			// classes.
			vds = new ChironDownloadVds(dialerTransfer, dgpDevice, completed, completed);
			gprs = new ChironDownloadGprs(dialerTransfer, dgpDevice, completed, vds.Begin);
			ethernet = new ChironDownloadEthernet(dialerTransfer, dgpDevice, completed, gprs.Begin);
			common = new ChironDownloadCommon(dialerTransfer, dgpDevice, completed, ethernet.Begin);

			return common.Begin;
		}
	}
}
