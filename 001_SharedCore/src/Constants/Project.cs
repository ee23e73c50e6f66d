/*
 * Builds fixed Windows install and data paths by joining const strings, so every value is a
 * compile-time constant usable in attributes and switch cases. Install folders and executables
 * hang off one root under Program Files (x86), while settings files and logs hang off a separate
 * root under ProgramData.
 */
namespace Shared.Core.Constants;

public static class Project
{
    /// <summary>
    /// Each root ends in a backslash, so derived paths append a name with no separator; dropping it
    /// would fuse the folder names together.
    /// </summary>
    public const string AppRoot = @"C:\Program Files (x86)\Mivabex\";
    public const string ClientServicesRoot = AppRoot + @"QuabeVel\";
    public const string LanvaRiaRoot = AppRoot + @"LanvaRia\";
    public const string MivabexServiceUpdaterRoot = AppRoot + @"MivabexServiceUpdater\";
    public const string SystmOneAutoLoginRoot = AppRoot + @"SystmOneAutoLogin\";
    public const string MivabexKioskManagerRoot = AppRoot + @"MivabexKioskManager\";
    public const string UpdatesRoot = AppRoot + @"Updates\";
    public const string BackupsRoot = AppRoot + @"Backups\";
    
    public const string ClientServicesExecutable = ClientServicesRoot + @"QuabeVel.exe";
    public const string LanvaRiaExecutable = LanvaRiaRoot + @"LanvaRia.exe";
    public const string MivabexServiceUpdaterExecutable = MivabexServiceUpdaterRoot + @"MivabexServiceUpdater.exe";
    public const string SystmOneAutoLoginExecutable = SystmOneAutoLoginRoot + @"SystmOneAutoLogin.exe";
    public const string MivabexKioskManagerExecutable = MivabexKioskManagerRoot + @"MivabexKioskManager.exe";

    /// <summary>
    /// Data roots sit under a different base than install roots, so deleting an install folder does
    /// not touch these paths.
    /// </summary>
    public const string AppDataRoot = @"C:\ProgramData\Mivabex\";
    public const string ClientServicesDataRoot = AppDataRoot + @"QuabeVel\";
    public const string SystmOneAutoLoginDataRoot = AppDataRoot + @"SystmOneAutoLogin\";
    public const string MivabexKioskManagerDataRoot = AppDataRoot + @"MivabexKioskManager\";
    public const string ServiceManagerDataRoot = AppDataRoot + @"LanvaRia\";

    public const string ClientServicesSettingsFilePath = ClientServicesDataRoot + "Settings.json";
    public const string SystmOneAutoLoginSettingsFilePath = SystmOneAutoLoginDataRoot + "Settings.json";
    public const string MivabexKioskManagerSettingsFilePath = MivabexKioskManagerDataRoot + "Settings.json";

    public const string ClientServicesLogsPath = ClientServicesDataRoot + @"Logs\";
}
