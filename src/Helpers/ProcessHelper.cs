using System.Diagnostics;

namespace WorkspaceManager.Helpers;

/// <summary>
/// Output of a finished external program.
/// </summary>
public class ProcessResult
{
    public int ExitCode { get; set; }
    public string StandardOutput { get; set; } = string.Empty;
    public string StandardError { get; set; } = string.Empty;

    /// <summary>
    /// Robocopy's exit codes 0 to 7 report what was copied; 8 and up mean that copying failed.
    /// </summary>
    public bool IsSuccessful => ExitCode >= 0 && ExitCode < 8;
}

/// <summary>
/// Starts external programs: the configured editor, Explorer and robocopy.
/// </summary>
public class ProcessHelper
{
    public bool StartApplication(string executablePath, string arguments)
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo(executablePath, arguments) { UseShellExecute = false });
            return process != null;
        }
        catch
        {
            return false;
        }
    }

    public bool OpenInExplorer(string folderPath)
    {
        return StartApplication("explorer.exe", "\"" + folderPath + "\"");
    }

    public bool IsProcessRunning(string processName)
    {
        var processes = Process.GetProcessesByName(processName);
        foreach (var process in processes)
            process.Dispose();
        return processes.Length > 0;
    }

    /// <summary>
    /// Mirrors <paramref name="source"/> into <paramref name="destination"/> (robocopy /MIR),
    /// leaving out files that match <paramref name="excludePattern"/> (/XF).
    /// </summary>
    public ProcessResult RunRobocopy(string source, string destination, string? excludePattern = null)
    {
        var arguments = $"\"{source}\" \"{destination}\" /MIR";
        if (!string.IsNullOrWhiteSpace(excludePattern))
            arguments += $" /XF {excludePattern}";

        var startInfo = new ProcessStartInfo("robocopy", arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            CreateNoWindow = true
        };

        using var process = Process.Start(startInfo)!;
        var errorTask = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return new ProcessResult
        {
            ExitCode = process.ExitCode,
            StandardOutput = output,
            StandardError = errorTask.Result
        };
    }
}
