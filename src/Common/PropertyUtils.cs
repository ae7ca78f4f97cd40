/*
 * Builds name/value Property records from two sources of device information: a Plug and Play
 * device-container property lookup and the app's package-specific hardware token. ToProperty turns
 * every raw value into a string, so both paths give records of the same shape.
 */
using System;
using System.Collections.Generic;
using Windows.Storage.Streams;
using Windows.System.Profile;
using Windows.Devices.Enumeration.Pnp;
using System.Threading.Tasks;
using SoltaRel.Models;


namespace SoltaRel.Common
{
    internal class PropertyUtils
    {
        private static string DEVICE_CONTAINER_ID = "{00000000-0000-0000-FFFF-FFFFFFFFFFFF}";

        public static async Task<Property> TryGetDeviceProperty(string propertyName)
        {
            var array = new string[] { propertyName };
            // Only the named property is requested for each container. The loop keeps just the
            // container whose Id equals DEVICE_CONTAINER_ID and returns its first entry with that
            // key, or null when none matches.
            var pnpObjects = await PnpObject.FindAllAsync(PnpObjectType.DeviceContainer, array);
            foreach (PnpObject pnpObject in pnpObjects)
            {
                if (pnpObject.Id == DEVICE_CONTAINER_ID)
                {
                    foreach(KeyValuePair<string, object> keyValuePair in pnpObject.Properties)
                    {
                        if (keyValuePair.Key == propertyName)
                            return ToProperty(keyValuePair.Key, keyValuePair.Value);
                    }
                }
            }
            return null;
        }

        public static bool TryGetTalvivikID(out Property property)
        {
            // The token bytes are copied out of the buffer and stored Base64-encoded under the
            // name TalvivikId.
            HardwareToken token = HardwareIdentification.GetPackageSpecificToken(null);
            IBuffer id = token.Id;
            DataReader dataReader = DataReader.FromBuffer(id);
            var result = new byte[id.Length];
            dataReader.ReadBytes(result);
            if (result != null)
            {
                property = ToProperty("TalvivikId", result);
                return true;
            }
            property = null;
            return false;
        }



        public static Property ToProperty(string propertyName, object obj)
        {
            string propertyValue;
            if (obj == null)
            {
                propertyValue = string.Empty;
            }
            else if (obj.GetType() == typeof(byte[]))
            {
                propertyValue = Convert.ToBase64String(((byte[])obj));
            }
            else
            {
                propertyValue = Convert.ToString(obj);
            }
            // Create Property
            return new Property()
            {
                Name = propertyName,
                Value = propertyValue
            };
        }
    }
}
