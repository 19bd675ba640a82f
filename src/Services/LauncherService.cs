/*
 * Opens a local workspace folder, either in a configured executable that receives the folder path
 * as an argument or in Windows Explorer as the fallback. OpenWorkspace decides between the two,
 * BuildArguments fills the argument template, and all process starts and process lookups go
 * through ProcessHelper.
 */
using Microsoft.Extensions.Logging;
using WorkspaceManager.Helpers;

namespace WorkspaceManager.Services
{
    public class LauncherService
    {
        private readonly ProcessHelper _processHelper;
        private readonly ILogger<LauncherService> _logger;

        public LauncherService(ProcessHelper processHelper, ILogger<LauncherService> logger)
        {
            _processHelper     = processHelper;
            _logger            = logger;
        }

        /// <summary>Startet die konfigurierte Anwendung mit dem Workspace-Pfad als Argument.
        /// Fallback auf Windows-Explorer wenn keine App konfiguriert oder Start fehlschlägt.</summary>
        public bool OpenWorkspace(
            string  localFolderPath,
            string? launchCommand         = null,
            string? launchArguments       = null,
            bool    openInExplorerFallback = true)
        {
            // A missing folder returns false before any process is started.
            if (!Directory.Exists(localFolderPath))
            {
                _logger.LogError("Local workspace folder not found: {Path}", localFolderPath);
                return false;
            }

            // The app counts as configured only when the command is an existing file path. A bare
            // program name that would resolve through PATH is treated as not configured.
            bool appConfigured = !string.IsNullOrWhiteSpace(launchCommand)
                && File.Exists(launchCommand);

            if (appConfigured)
            {
                string args = BuildArguments(launchArguments, localFolderPath);
                if (_processHelper.StartApplication(launchCommand!, args))
                    return true;

                _logger.LogWarning("Configured application failed to start, falling back to Explorer.");
            }

            // Explorer opens when no app is configured, whatever the flag says, or when a
            // configured app failed and the fallback is enabled. A failed app with the fallback
            // disabled returns false.
            return (openInExplorerFallback || !appConfigured)
                && _processHelper.OpenInExplorer(localFolderPath);
        }

        /// <summary>Baut das Argument-String zusammen.
        /// <para><c>{path}</c> im Template wird durch den Pfad ersetzt.</para>
        /// <para>Kein {path}-Platzhalter → Pfad wird angehängt (abwärtskompatibel).</para></summary>
        private static string BuildArguments(string? argumentTemplate, string folderPath)
        {
            // The quoted path is used for an empty template and for appending. The {path}
            // replacement below inserts the path unquoted, so the template has to supply quotes
            // itself.
            string quoted = "\"" + folderPath + "\"";
            if (string.IsNullOrWhiteSpace(argumentTemplate))
                return quoted;

            // Regex.Escape is needed because of the braces, and the evaluator lambda inserts the
            // path literally, so a "$" in it is not treated as a substitution. For example, the
            // template --vault "{PATH}" with C:\W gives --vault "C:\W".
            if (argumentTemplate.Contains("{path}", StringComparison.OrdinalIgnoreCase))
                return System.Text.RegularExpressions.Regex.Replace(argumentTemplate, System.Text.RegularExpressions.Regex.Escape("{path}"), _ => folderPath, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // Fallback: Pfad ans Ende anhängen
            return $"{argumentTemplate} {quoted}".Trim();
        }

        /// <summary>
        /// Checks if a process is running
        /// </summary>
        public bool IsProcessRunning(string processName)
        {
            // Any exception from the lookup is logged as a warning and reported as "not running".
            try
            {
                return _processHelper.IsProcessRunning(processName);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error checking if process is running: {ProcessName}", processName);
                return false;
            }
        }
    }
}
