/*
 * Holds the description of one alert parameter: its name, gateway collection, data type, min and
 * max bounds, a property-changed flag and whether it can render. The three constructors differ
 * only in whether the caller supplies the flag and the render setting; when omitted, these default
 * to 0 and true. ParamDisplayName turns the collection and name into a key and localizes it for
 * the browser's locale.
 */
using Proxy.Common.Enums;
using ProxySDKv10;

namespace Proxy.SDK
{
    public class AlertParamDescriptor
    {
        public string ParamName;
        public string ParamKeyword;
        public AlertParamDataType ParamDataType;
        public GatewayCollection ParamCollection;
        /// <summary>
        /// The bounds are untyped objects, and no code here checks them against ParamDataType or
        /// against each other.
        /// </summary>
        public object MinValue;
        public object MaxValue;
        public uint PropChangedFlag;
        public bool CanRender;

        public AlertParamDescriptor(GatewayCollection collect, string paramName, AlertParamDataType dataType,
                                    object minValue, object maxValue)
        {
            ParamCollection = collect;
            ParamName = paramName;
            ParamDataType = dataType;
            MinValue = minValue;
            MaxValue = maxValue;
            PropChangedFlag = 0;
            CanRender = true;
        }

        public AlertParamDescriptor(GatewayCollection collect, string paramName, AlertParamDataType dataType,
                                    object minValue, object maxValue, uint propChangedFlag)
        {
            ParamCollection = collect;
            ParamName = paramName;
            ParamDataType = dataType;
            MinValue = minValue;
            MaxValue = maxValue;
            PropChangedFlag = propChangedFlag;
            CanRender = true;
        }

        public AlertParamDescriptor(GatewayCollection collect, string paramName, AlertParamDataType dataType,
                                    object minValue, object maxValue, uint propChangedFlag, bool canRender)
        {
            ParamCollection = collect;
            ParamName = paramName;
            ParamDataType = dataType;
            MinValue = minValue;
            MaxValue = maxValue;
            PropChangedFlag = propChangedFlag;
            CanRender = canRender;
        }

        public string ParamDisplayName(string browserLocale)
        {
            string paramStr;

            if (ParamCollection != GatewayCollection.collectNothing)
            {
                // The enum's integer value indexes AlertHelper.CollectionEnumNameArray, so that
                // array's order must match the enum. The key is the collection's name, an
                // underscore, then ParamName.
                paramStr = AlertHelper.CollectionEnumNameArray[(int)ParamCollection] + "_" + ParamName;
            }
            else
            {
                // Parameters without a collection use their bare name as the key.
                paramStr = ParamName;
            }

            return Proxy.Common.Resources.LocalizeManager.Localize.LocalizeString(paramStr, browserLocale);
        }
    }
}
