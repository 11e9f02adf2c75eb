using System;
using Ace.Utilities;

namespace Ace.Ats
{
    /// <summary>
    /// The kinds of ATS-LAN sub-device a panel passes requests to.
    /// </summary>
    internal enum AtsLanDeviceType
    {
        Dgp,
        Ras
    }

    /// <summary>
    /// Gives the senders of a panel's sub-devices.
    /// </summary>
    internal interface IAtsLanFinder
    {
        IPacketsSender GetAtsLanSend(AtsLanDeviceType type, int address);

        IPacketsSender GetAtsLanPost(AtsLanDeviceType type, int address);

        /// <summary>
        /// Gets the protocol of the sub-device messages.
        /// </summary>
        int GetProtocolType();
    }

    /// <summary>
    /// A sub-device reached through a panel: its requests travel with the target
    /// "dgp:N" or "ras:N" and are made by the sub-device protocol's factory.
    /// </summary>
    public abstract class AtsLanDevice : ISender
    {
        private readonly AtsAdvancedPanel panel;
        private readonly AtsLanDeviceType type;

        internal AtsLanDevice(AtsAdvancedPanel panel, AtsLanDeviceType type, int address)
        {
            if (panel == null)
                throw new ArgumentNullException("panel");
            this.panel = panel;
            this.type = type;
            Address = address;
        }

        /// <summary>
        /// Gets the address of the sub-device on the panel's bus.
        /// </summary>
        public int Address { get; private set; }

        public IAsyncResult BeginSend(IMessage message, int timeout, int retries, AsyncCallback callback, object state)
        {
            if (message == null)
                throw new ArgumentNullException("message");
            IAtsLanFinder finder = panel;
            if (message.Factory.Driver.ProtocolType != finder.GetProtocolType())
                throw new ArgumentException(Resources.TheValueIsNotSupported, "message");
            AsyncSend<IPacketsSender> asyncSend = new AsyncSend<IPacketsSender>(finder.GetAtsLanSend(type, Address),
                RpcUtilities.GetSendPackets(message), timeout, retries, callback, state);
            asyncSend.Factory = message.Factory;
            asyncSend.Start();
            return asyncSend;
        }

        public IMessage EndSend(IAsyncResult asyncResult)
        {
            AsyncSend<IPacketsSender> asyncSend = (AsyncSend<IPacketsSender>)asyncResult;
            Exception exception = asyncSend.End();
            if (exception != null)
                throw exception;
            byte[] data = asyncSend.Result;
            if (data == null)
                throw new TimeoutException(Resources.NoResponse);
            return RpcUtilities.AnalyseResult(asyncSend.Factory, data, true);
        }
    }

    /// <summary>
    /// A DGP on the panel's bus.
    /// </summary>
    public class AtsDgpDevice : AtsLanDevice
    {
        public AtsDgpDevice(AtsAdvancedPanel panel, int address)
            : base(panel, AtsLanDeviceType.Dgp, address)
        {
        }
    }

    /// <summary>
    /// A RAS (keypad or reader) on the panel's bus.
    /// </summary>
    public class AtsRasDevice : AtsLanDevice
    {
        public AtsRasDevice(AtsAdvancedPanel panel, int address)
            : base(panel, AtsLanDeviceType.Ras, address)
        {
        }
    }
}
