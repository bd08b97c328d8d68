/*
 * Describes one setting for a user interface: its label, description and data type, plus delegates
 * that read and write its value as text on a SettingsModel.
 */
namespace AuthServer.CoreServices
{
    public class UIProperties
    {
        public delegate string DelegateGetPropAccess(SettingsModel m);
        public delegate void DelegatePutPropAccess(SettingsModel m, string s);

        public UIProperties()
        {
        }

        public required string UIName;
        public required string UIDescription;
        public required UIDataType UIDataType;
        public required DelegateGetPropAccess UIGetProp;
        public required DelegatePutPropAccess UIPutProp;
    }
}
