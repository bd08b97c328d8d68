/*
 * Carries one setting's display text, value and edit state to the user interface, with a list type
 * for passing several together.
 */
namespace AuthServer.Models
{
    using System.Collections.Generic;
    using AuthServer.CoreServices;

    public class SettingUIModel
    {
        public SettingUIModel()
        {

        }

        /// <summary>
        /// This constructor lacks SetsRequiredMembers, so callers must still set every required
        /// property in an object initializer, which runs afterwards and overwrites the values
        /// assigned here.
        /// </summary>
        public SettingUIModel(UIProperties props)
        {
            SettingDataType = UIDataType.isString;
            HasEditPermission = false;

            UIName = props.UIName;  
            UIDescription = props.UIDescription;
        }

        public required string UIName { get; set; }
        public required string UIDescription { get; set; }
        public required string SettingName { get; set; }
        public required string SettingValue { get; set; }
        public required UIDataType SettingDataType { get; set; }
        public required bool HasEditPermission { get; set; }
        public required bool IsModified { get; set; }
    }

    public class SettingUIModelCollection : List<SettingUIModel>
    {
        public SettingUIModelCollection() { }
    }
}
