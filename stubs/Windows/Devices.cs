/*
 * Stand-in for the Windows Runtime's device identification, which does not exist on Linux: a
 * package token derived from this machine's id, and the device container of this machine with the
 * manufacturer and model that its firmware (DMI) tells.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.System.Profile
{
    /// <summary>
    /// An id of this machine for this app.
    /// </summary>
    public sealed class HardwareToken
    {
        internal HardwareToken(IBuffer id)
        {
            this.Id = id;
        }

        public IBuffer Id { get; }
    }

    public static class HardwareIdentification
    {
        private const string MachineIdFile = "/etc/machine-id";

        /// <summary>
        /// The SHA-256 of this machine's id (its host name where it has none), the same on every call.
        /// </summary>
        public static HardwareToken GetPackageSpecificToken(IBuffer nonce)
        {
            string machineId = File.Exists(MachineIdFile) ? File.ReadAllText(MachineIdFile).Trim() : global::System.Environment.MachineName;
            return new HardwareToken(new Buffer(SHA256.HashData(Encoding.UTF8.GetBytes(machineId))));
        }
    }
}

namespace Windows.Devices.Enumeration.Pnp
{
    public enum PnpObjectType
    {
        DeviceContainer
    }

    /// <summary>
    /// A device container and the requested properties that this machine tells for it.
    /// </summary>
    public sealed class PnpObject
    {
        /// <summary>
        /// The container that stands for the machine itself.
        /// </summary>
        private const string MachineContainerId = "{00000000-0000-0000-FFFF-FFFFFFFFFFFF}";

        private static readonly Dictionary<string, string> FirmwareFiles = new Dictionary<string, string>
        {
            { "System.Devices.Manufacturer", "/sys/class/dmi/id/sys_vendor" },
            { "System.Devices.ModelName", "/sys/class/dmi/id/product_name" }
        };

        public string Id { get; private set; }

        public IReadOnlyDictionary<string, object> Properties { get; private set; }

        /// <summary>
        /// Finds this machine's container, carrying each requested property that its firmware tells.
        /// </summary>
        public static Task<IReadOnlyList<PnpObject>> FindAllAsync(PnpObjectType type, IEnumerable<string> requestedProperties)
        {
            var properties = new Dictionary<string, object>();
            foreach (string name in requestedProperties)
            {
                if (FirmwareFiles.TryGetValue(name, out string file) && File.Exists(file))
                {
                    properties[name] = File.ReadAllText(file).Trim();
                }
            }
            IReadOnlyList<PnpObject> found = new[] { new PnpObject { Id = MachineContainerId, Properties = properties } };
            return Task.FromResult(found);
        }
    }
}
