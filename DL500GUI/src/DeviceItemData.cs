/*
 * Carries a caption, index and id set by the constructor, plus panel details (model, firmware
 * version, serial number, database version, language, optional protocol) filled in afterwards
 * through the setters.
 */
using System;
using DL500GUI.Reflection;
using DL500.Utilities.Configuration;

namespace DL500GUI
{
    //Tree item data
    class DeviceItemData
    {
        public string    Caption   { get; set; }
        public int       Index     { get; set; }
        public int       Id        { get; set; }
        public PanelModel Model { get; set; }
        public string FwVersion { get; set; }
        public string SerialNo { get; set; }
        public int DBVersion { get; set; }
        public int Language { get; set; }
        public int? Protocol { get; set; }

        public DeviceItemData() { }
        public DeviceItemData(string caption, int index, int id)
        {
            Caption = caption;
            Index = index;
            Id = id;
        }
        /// <summary>
        /// The text form is the index, then the caption: index 3 with caption "Main" gives "3.
        /// Main".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}. {1}", Index, Caption);
        }
    }
}
