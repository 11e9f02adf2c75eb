using System;

namespace DL500.Api
{
    /// <summary>Panel discovery data data returned from the corresponding Discover function</summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IDeviceDiscoveryData
    {
        /// <summary>Model name such as L501</summary>
        string Model { get; }

        /// <summary>Firmware version EX2.10.0.3</summary>
        string Version { get; }

        /// <summary>Serial number including check digit</summary>
        String SerialNumber { get; }

        /// <summary>Code page to use</summary>
        int Language { get; }

        /// <summary>Panel name</summary>
        String Name { get; }

        /// <summary>Panel encryption mode either none or AES128</summary>
        EncryptionMode EncryptionMode { get; }

        /// <summary>IP panel MAC address</summary>
        String MacAddress { get; }
    }
}
