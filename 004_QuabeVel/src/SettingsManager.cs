/*
 * Binds the generic settings base to QuabeVelSettings and one fixed JSON file path, passing the
 * injected file worker along.
 */
using Shared.Core;
using Shared.Core.Contracts;
using Shared.Core.Models;

namespace QuabeVel
{
    public sealed class SettingsManager : SettingsManagerBase<QuabeVelSettings>
    {
        public SettingsManager(IFileWorker fileWorker) : base(fileWorker, "C:\\ProgramData\\Mivabex\\QuabeVel\\Settings.json")
        {
            
        }
    }
}
