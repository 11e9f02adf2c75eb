using System.Net.NetworkInformation;
using DL500.Api;

namespace DL500.Utilities
{
    /// <summary>
    /// What a panel reports about itself at discovery or login, or what a template's PANELS
    /// record holds.
    /// </summary>
    public class DeviceDiscoveryData : IDeviceDiscoveryData
    {
        public DeviceDiscoveryData(string model, PanelVersion panelVersion, string serialNumber, int language,
                                   string name, int? norm, int encryptionMode, PhysicalAddress macAddress)
        {
            Model = model;
            PanelVersion = panelVersion;
            SerialNumber = serialNumber;
            Language = language;
            Name = name;
            Norm = norm;
            EncryptionMode = (EncryptionMode)encryptionMode;
            RawMacAddress = macAddress;
        }

        public string Model { get; private set; }

        public PanelVersion PanelVersion { get; private set; }

        public string Version
        {
            get { return PanelVersion.ToString(); }
        }

        public string SerialNumber { get; private set; }

        public int Language { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Panel norm; null when the panel does not report it (below protocol 5).
        /// </summary>
        public int? Norm { get; private set; }

        public EncryptionMode EncryptionMode { get; private set; }

        /// <summary>
        /// MAC address as hexadecimal digits; empty when the panel has none.
        /// </summary>
        public string MacAddress
        {
            get { return RawMacAddress.ToString(); }
        }

        public PhysicalAddress RawMacAddress { get; private set; }
    }
}
