/*
 * Debug settings from the host. The static using brings in the HostServices DebugType and
 * DeviceType enums for the fields, and DebugSettings wraps one record in the shared response
 * fields.
 */
using Mint.Common;
using static Mint.Common.HostServices;

namespace Mint.Model
{
    public class DebugData
    {
        public DebugType DebugType { get; set; }
        public DeviceType DeviceType { get; set; }
        public string DeviceGuid { get; set; }
        public bool DebugMode { get; set; }
    }

    public class DebugSettings : ResponseBaseClass
    {
        public DebugData data { get; set; }
    }

}
