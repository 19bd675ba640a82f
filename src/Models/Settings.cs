/*
 * Holds application settings as a JSON-mapped object: vault paths, the selected project id, lock
 * and refresh timings, language, the project list, the autostart flag and the main window bounds,
 * each with a default used when its key is absent.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;

namespace WorkspaceManager.Models;

public class Settings
{
    [JsonPropertyName("NetworkVault")]
    public string NetworkVault { get; set; } = string.Empty;
    
    [JsonPropertyName("LocalVault")]
    public string LocalVault { get; set; } = string.Empty;
    
    [JsonPropertyName("CurrentProjectId")]
    public string? CurrentProjectId { get; set; }

    [JsonPropertyName("DefaultLaunchCommand")]
    public string DefaultLaunchCommand { get; set; } = string.Empty;
    
    /// <summary>
    /// 480 minutes is eight hours; the refresh interval below defaults to 30 seconds.
    /// </summary>
    [JsonPropertyName("LockTimeoutMinutes")]
    public int LockTimeoutMinutes { get; set; } = 480;
    
    [JsonPropertyName("RefreshIntervalSeconds")]
    public int RefreshIntervalSeconds { get; set; } = 30;
    
    [JsonPropertyName("Language")]
    public string Language { get; set; } = "de";
    
    [JsonPropertyName("Projects")]
    public List<ProjectInfo> Projects { get; set; } = new();

    [JsonPropertyName("StartWithWindows")]
    public bool StartWithWindows { get; set; } = false;

    /// <summary>
    /// All four bounds default to 0 when missing from the JSON, so a zero width or height is what a
    /// reader sees before any bounds were stored.
    /// </summary>
    [JsonPropertyName("WindowLeft")]
    public int WindowLeft { get; set; } = 0;

    [JsonPropertyName("WindowTop")]
    public int WindowTop { get; set; } = 0;

    [JsonPropertyName("WindowWidth")]
    public int WindowWidth { get; set; } = 0;

    [JsonPropertyName("WindowHeight")]
    public int WindowHeight { get; set; } = 0;
}
