using System.Text.Json;

namespace WorkspaceManager.Helpers;

/// <summary>
/// Plain file access shared by the settings, lock, version and history services. Errors are
/// thrown to the caller, which logs them.
/// </summary>
public class FileHelper
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true
    };

    public void EnsureDirectoryExists(string path)
    {
        Directory.CreateDirectory(path);
    }

    public void AppendTextLine(string path, string line)
    {
        File.AppendAllText(path, line + Environment.NewLine);
    }

    /// <summary>
    /// All lines of the file, or an empty list when it does not exist.
    /// </summary>
    public List<string> ReadTextFile(string path)
    {
        return File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
    }

    public T? ReadJsonFile<T>(string path)
    {
        return JsonSerializer.Deserialize<T>(File.ReadAllText(path), JsonOptions);
    }

    public void WriteJsonFile<T>(string path, T data)
    {
        File.WriteAllText(path, JsonSerializer.Serialize(data, JsonOptions));
    }

    public void DeleteFile(string path)
    {
        if (File.Exists(path))
            File.Delete(path);
    }

    /// <summary>
    /// The first line of the file, trimmed.
    /// </summary>
    public string ReadSingleLine(string path)
    {
        return File.ReadLines(path).FirstOrDefault()?.Trim() ?? string.Empty;
    }

    public void WriteSingleLine(string path, string value)
    {
        File.WriteAllText(path, value + Environment.NewLine);
    }
}
