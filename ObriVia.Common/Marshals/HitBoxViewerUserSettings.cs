/*
 * Bundles the user name, email and error-reporting choice with a machine id that is worked out
 * afresh on each read.
 */
using JetBrains.Annotations;
using ObriVia.Common.Utilities;

namespace ObriVia.Common.Marshals
{
    class HitBoxViewerUserSettings
    {
        public string Username { get; set; }
        public string Email { get; set; }
        public bool IsErrorReportingEnabled { get; set; }
        [UsedImplicitly]
        public string MachineId => RollbarUtility.MachineId;
    }
}
