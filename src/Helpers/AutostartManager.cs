using Microsoft.Win32;

namespace WorkspaceManager.Helpers;

/// <summary>
/// Manages "Start WorkspaceManager automatically with Windows" by writing an
/// entry into the per-user Run registry key.
/// </summary>
public static class AutostartManager
{
    /// <summary>
    /// Both the value name and the key are under HKCU, so no administrator rights are needed and
    /// the entry affects only the current user.
    /// </summary>
    private const string RunValueName = "WorkspaceManager";
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";

    /// <summary>
    /// Command line argument added to the autostart entry so the app starts minimized in the tray.
    /// </summary>
    public const string TrayArgument = "--tray";

    /// <summary>
    /// Path of the currently running executable, or empty if it cannot be determined.
    /// </summary>
    public static string GetExecutablePath()
    {
        try
        {
            var path = Environment.ProcessPath;
            return string.IsNullOrWhiteSpace(path) ? string.Empty : path;
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Whether an autostart registry entry is currently present.
    /// </summary>
    public static bool IsEnabled()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, writable: false);
            // A value that is present but empty or not a string counts as disabled.
            return !string.IsNullOrWhiteSpace(key?.GetValue(RunValueName) as string);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Enables or disables the per-user autostart entry. On failure, <paramref name="error"/>
    /// is set to a human-readable message.
    /// </summary>
    public static bool SetEnabled(bool enabled, out string? error)
    {
        error = null;
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(RunKeyPath, writable: true)
                            ?? Registry.CurrentUser.CreateSubKey(RunKeyPath);
            if (key is null)
            {
                error = "Autostart-Registrierungsschlüssel konnte nicht geöffnet werden.";
                return false;
            }

            if (enabled)
            {
                var exe = GetExecutablePath();
                if (string.IsNullOrWhiteSpace(exe))
                {
                    error = "Pfad zur ausführbaren Datei konnte nicht ermittelt werden.";
                    return false;
                }

                // The path is quoted so that paths containing spaces still parse. TrayArgument
                // tells the app to start in the tray.
                key.SetValue(RunValueName, $"\"{exe}\" {TrayArgument}", RegistryValueKind.String);
            }
            else
            {
                // Ignore "not found" errors when disabling an entry that doesn't exist.
                if (key.GetValue(RunValueName) is not null)
                {
                    key.DeleteValue(RunValueName, throwOnMissingValue: false);
                }
            }

            return true;
        }
        catch (Exception ex)
        {
            // Any registry error is returned as its message instead of being thrown.
            error = ex.Message;
            return false;
        }
    }
}
