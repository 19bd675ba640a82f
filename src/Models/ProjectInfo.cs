/*
 * Describes one project entry for JSON storage, with each property pinned to an explicit JSON name
 * so renaming a C# property does not change the stored key.
 */
using System.Text.Json.Serialization;

namespace WorkspaceManager.Models;

public class ProjectInfo
{
    /// <summary>
    /// A new GUID string is assigned on construction; during deserialization a stored Id replaces
    /// it, so only entries created in code or read without an Id get a fresh one.
    /// </summary>
    [JsonPropertyName("Id")]
    public string Id { get; set; } = Guid.NewGuid().ToString();
    
    [JsonPropertyName("Name")]
    public string Name { get; set; } = string.Empty;
    
    [JsonPropertyName("NetworkVault")]
    public string NetworkVault { get; set; } = string.Empty;
    
    [JsonPropertyName("LocalVault")]
    public string LocalVault { get; set; } = string.Empty;
    
    /// <summary>
    /// Both timestamps default to the current UTC time as round-trip ("O") ISO 8601 text taken at
    /// construction, and a stored value replaces it on load.
    /// </summary>
    [JsonPropertyName("CreatedAt")]
    public string CreatedAt { get; set; } = DateTime.UtcNow.ToString("O");
    
    [JsonPropertyName("LastModified")]
    public string LastModified { get; set; } = DateTime.UtcNow.ToString("O");
    
    [JsonPropertyName("Version")]
    public int Version { get; set; } = 0;
    
    [JsonPropertyName("Description")]
    public string Description { get; set; } = string.Empty;

    [JsonPropertyName("LaunchCommand")]
    public string? LaunchCommand { get; set; }

    [JsonPropertyName("LaunchAppName")]
    public string? LaunchAppName { get; set; }

    [JsonPropertyName("LaunchArguments")]
    public string? LaunchArguments { get; set; }

    /// <summary>
    /// Defaults to true, so JSON that lacks this key yields true rather than false.
    /// </summary>
    [JsonPropertyName("OpenInExplorerFallback")]
    public bool OpenInExplorerFallback { get; set; } = true;
}
