/*
 * Holds the list of known services, starting with an entry for this process that is built from the
 * settings file at construction. Other services are added or replaced by ID, and can be looked up
 * by ID, PMS site name or primary flag. The current-service properties search the list on every
 * read, so a replaced entry for this service's ID is seen at once.
 */
using QuabeVel.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Shared.Core.Models;
using Shared.Core;
using System.Collections.Concurrent;

namespace QuabeVel
{
    public class LanvaRia
    {
        private readonly Utils _utils;
        private readonly SettingsManager _settingsManager;
        private List<MivabexService> _services = new();
        public Guid CurrentServiceID { get; init; }
        /// <summary>
        /// Returns a copy, so callers cannot change the list through it.
        /// </summary>
        public MivabexService[] Services => _services.ToArray();
        /// <summary>
        /// First throws if no entry has this ID. The constructor adds one and Add only replaces
        /// entries by ID, so the entry stays present.
        /// </summary>
        public MivabexService CurrentService => _services.First(s => s.ID == CurrentServiceID);
        public QuabeVelSettings CurrentServiceSettings => CurrentService.Settings;
        public MivabexService? PrimaryService => _services.FirstOrDefault(s => s.PrimaryService == true);
        public SocketCommandSender CurrentServiceSocketCommandSenderInfo
        {
            get
            {
                var service = CurrentService;
                return new SocketCommandSender
                {
                    IP = service.IP,
                    Port = service.Port,
                    MachineName = service.MachineName
                };
            }
        }

        public LanvaRia(SettingsManager settingsManager, Utils utils)
        {
            _utils = utils;
            _settingsManager = settingsManager;

            // If no settings come back, defaults are created and saved through UpdateSettings
            // before their ServiceID is used.
            var settings = settingsManager.GetSettingsFromFile();
            if (settings == null)
            {
                settings = new QuabeVelSettings();
                settingsManager.UpdateSettings(settings);
            }
            CurrentServiceID = settings!.ServiceID;
            // ContactAdmin decides whether this entry counts as the primary service.
            _services.Add(new MivabexService
            {
                ID = CurrentServiceID,
                SoftwareVersion = utils.AssemblyVersion,
                StartedAt = Process.GetCurrentProcess().StartTime,
                Functions = GetActiveServices(settings),
                OsVersion = Environment.OSVersion.ToString(),
                MachineName = Environment.MachineName,
                HostIpAddresses = utils.HostIPAddresses,
                Port = settings.Port,
                IP = utils.HostIPAddress.ToString(),
                PrimaryService = settings.ContactAdmin,
                Settings = settings
            });
        }

        public void Add(MivabexService service)
        {
            // Matches on ID only; a replaced service is removed and the new one appended, so it
            // moves to the end of the list.
            var current = _services.FirstOrDefault(s => s.ID == service.ID);
            if (current != null)
            {
                _services.Remove(current);
            }
            _services.Add(service);
        }

        public MivabexService? GetServiceBySiteName(string siteName)
        {
            // An entry with no PMS settings has a null site and matches only a null siteName; the
            // first match wins.
            return _services.FirstOrDefault(service => service.Settings.PmsSettings?.Site == siteName);
        }

        public MivabexService? GetServiceByID(Guid id)
        {
            return _services.FirstOrDefault(service => service.ID == id);
        }

        public ClientInfo GetClientInfo(string serviceType = "integration")
        {
            var settings = CurrentServiceSettings;
            var now = DateTime.Now;
            // A null site becomes an empty string, but a null PmsSettings would throw. Addresses
            // are joined with " :: ", so two addresses give "A :: B".
            return new ClientInfo
            {
                ServiceType = serviceType,
                Client = settings.ClientID,
                Site = settings.PmsSettings.Site ?? string.Empty,
                HostName = Environment.MachineName,
                Ip = string.Join(" :: ", _utils.HostIPAddresses),
                ExternalIp = "0.0.0.0",
                LocalDate = now.ToString("yyyy-MM-dd"),
                LocalTime = now.ToString("H:mm:ss"),
                TimeZone = string.Empty,
                UpTime = _utils.GetServiceUptime(),
                ServiceID = CurrentServiceID
            };
        }

        private string[] GetActiveServices(QuabeVelSettings settings)
        {

            var functions = new List<string>();


            // Flags are checked in a fixed order; for example, integration and calling active
            // gives ["Integrate", "Calling"].
            if (settings.IntegrationSettings.Active) functions.Add("Integrate");

            if (settings.PmsSettings.Active) functions.Add("Pms");
            if (settings.CallingSettings.Active) functions.Add("Calling");
            return functions.ToArray();
        }
    }
}
