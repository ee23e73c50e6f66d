using Microsoft.Extensions.Logging;
using PmsAdapters.Contracts;
using QuabeVel.Contracts;

namespace QuabeVel
{
    public class SessionManager : ISessionManager
    {
        private readonly ILogger _log;

        public string Provider { get; init; }
        public IPmsSettings PmsSettings { get; private set; }
        public string SessionId { get; set; }
        public object Connection { get; set; }

        public SessionManager(ILogger<SessionManager> log, LanvaRia serviceManager)
        {
            _log = log;

            // The provider is read once at construction and cannot change later, because it is
            // init-only.
            Provider = serviceManager.CurrentServiceSettings.PmsSettings.Provider;
        }

        /// <summary>
        ///     Compare the new settings with the current ones and update them when the comparison matches.
        /// </summary>
        /// <param name="settings">IPmsSettings settings object.</param>
        /// <returns>False when the settings were set, otherwise true.</returns>
        public bool CheckAndUpdateSettings(IPmsSettings settings)
        {
            if (PmsSettings == null)
            {
                PmsSettings = settings;
                return false;
            }

            //Compare settings properties
            var settingsMatch = PmsSettings.IsEqual(settings);

            //Set when the comparison matches
            if (settingsMatch)
            {
                PmsSettings = settings;

                _log.LogInformation("Settings were updated");

                return false;
            }

            return true;
        }
    }
}
