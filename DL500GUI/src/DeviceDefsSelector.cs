/*
 * Builds the per-panel definition helpers. Both methods map the item's Model to a PanelModelData
 * and fetch definition text for its firmware version. Entity definitions are wrapped in an
 * XmlPropertyParser and enum definitions in a TypeMaker. A null item gives null rather than an
 * exception.
 */
using DL500.Utilities;
using DL500.Utilities.Configuration;
using DL500GUI.Reflection;

namespace DL500GUI
{
    class DeviceDefsSelector
    {
        public static XmlPropertyParser GetDeviceDefParser(DeviceItemData curentPanelData)
        {
            if (curentPanelData == null) //unlikely to happen
            {
                return null;
            }

            PanelModelData panelData = PanelModelData.ValueOf(curentPanelData.Model);
            string deviceDefinedata = panelData.GetEntitiesDefinition(curentPanelData.FwVersion);

            XmlPropertyParser mProPparser = new XmlPropertyParser(deviceDefinedata);

            return mProPparser;
        }

        public static TypeMaker GetTypeMaker(DeviceItemData panelData)
        {
            if (panelData == null)
            {
                return null;
            }

            PanelModelData model = PanelModelData.ValueOf(panelData.Model);
            string enumsDef = model.GetEnumsDefinition(panelData.FwVersion);
            return new TypeMaker(enumsDef);
        }

    }
}
