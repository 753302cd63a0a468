/*
 * Captures a VCI device's hardware id and description, displayed as "description [id]".
 */
using Ixxat;

namespace Norlania.Com
{
    public class IxxatDeviceInfo
    {
        public readonly string HardwareId;
        public readonly string Description;

        internal IxxatDeviceInfo(Ixxat.Vci4.IVciDevice dev)
        {
            HardwareId = HwId(dev);
            Description = dev.Description;
        }
        /// <summary>
        /// Returns an empty string when the device reports no unique hardware id.
        /// </summary>
        internal static string HwId(Ixxat.Vci4.IVciDevice dev) => ((object)dev.UniqueHardwareId)?.ToString() ?? "";
        public override string ToString() => Description + " [" + HardwareId + "]";
    }
}
