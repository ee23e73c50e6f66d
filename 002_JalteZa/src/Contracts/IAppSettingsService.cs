/*
 * Declares settings access through GetSettings and SetSettings on a QuabeVelSettings object, with
 * a SettingsUpdated event that hands subscribers a QuabeVelSettings value.
 */
using Shared.Core.Models;
using System;

namespace JalteZa.Contracts
{
    public interface IAppSettingsService
    {
        event EventHandler<QuabeVelSettings> SettingsUpdated;
        QuabeVelSettings Settings { get; }

        void GetSettings();
        void SetSettings(QuabeVelSettings settings);
    }
}
