/*
 * Holds one lock record as JSON-mapped fields: a version number, user, computer, and the start and
 * last-heartbeat times kept as plain strings, so any parsing happens wherever they are read.
 */
using System.Text.Json.Serialization;

namespace WorkspaceManager.Models;

public class LockInfo
{
    [JsonPropertyName("Version")]
    public int Version { get; set; }
    
    [JsonPropertyName("User")]
    public string User { get; set; } = string.Empty;
    
    [JsonPropertyName("Computer")]
    public string Computer { get; set; } = string.Empty;
    
    [JsonPropertyName("StartTime")]
    public string StartTime { get; set; } = string.Empty;
    
    [JsonPropertyName("LastHeartbeat")]
    public string LastHeartbeat { get; set; } = string.Empty;
}
