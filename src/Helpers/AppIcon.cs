using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace WorkspaceManager.Helpers;

/// <summary>
/// Loads the application icon that is embedded into the executable as a
/// managed resource.
/// </summary>
public static class AppIcon
{
    private const string ResourceName = "WorkspaceManager.AppIcon.ico";

    /// <summary>
    /// The icon is loaded once, on first access, and the same Icon instance is shared by every
    /// form.
    /// </summary>
    private static readonly Lazy<Icon?> _icon = new(LoadIcon);

    /// <summary>
    /// The app icon, or <c>null</c> if the embedded resource could not be found.
    /// </summary>
    public static Icon? Value => _icon.Value;

    /// <summary>
    /// Applies the app icon to the given form if available.
    /// </summary>
    public static void Apply(Form form)
    {
        var icon = Value;
        if (icon is not null)
        {
            form.Icon = icon;
        }
    }

    private static Icon? LoadIcon()
    {
        try
        {
            // The stream can be disposed right after construction because the Icon constructor has
            // already read it by then.
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName);
            return stream is null ? null : new Icon(stream);
        }
        catch
        {
            return null;
        }
    }
}
