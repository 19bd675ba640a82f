using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using WorkspaceManager.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WorkspaceManager.Tests;

/// <summary>
/// Builds the program's services as Program.Main does behind the licence check, in a clean
/// state, and drives its windows and dialogs.
/// </summary>
internal static class TestApp
{
    public static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
    public static readonly string ConfigFile = Path.Combine(BaseDirectory, "Config", "settings.json");
    public static readonly string LogsDirectory = Path.Combine(BaseDirectory, "Logs");
    private static readonly Type ProgramType = typeof(MainForm).Assembly.GetType("WorkspaceManager.Program")!;

    static TestApp()
    {
        // robocopy and explorer.exe are found in stubs/, as the README's start command puts it first on PATH.
        var stubs = Path.GetFullPath(Path.Combine(BaseDirectory, "..", "..", "..", "..", "..", "stubs"));
        Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
    }

    /// <summary>
    /// Removes the settings, logs, vault store and registry entries of earlier tests, and gives a
    /// new scratch folder.
    /// </summary>
    public static string Reset()
    {
        var home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        Assert.StartsWith("/tmp/WorkspaceManager.Tests", home); // never the user's own store or registry
        foreach (var dir in new[] { Path.GetDirectoryName(ConfigFile)!, LogsDirectory, Path.Combine(home, ".config", "WorkspaceManager") })
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        WorkspaceManager.Helpers.AutostartManager.SetEnabled(false, out _);
        var scratch = Path.Combine(Path.GetTempPath(), "wm-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(scratch);
        return scratch;
    }

    public static void WriteSettings(string json)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile)!);
        File.WriteAllText(ConfigFile, json);
    }

    public static ServiceProvider BuildServices()
    {
        var services = new ServiceCollection();
        Invoke("ConfigureServices", services);
        return services.BuildServiceProvider();
    }

    public static object? Invoke(string privateStaticMethod, params object[] args) =>
        ProgramType.GetMethod(privateStaticMethod, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, args);

    public static void Invoke(object owner, string privateMethod) =>
        owner.GetType().GetMethod(privateMethod, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(owner, null);

    public static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(owner)!;

    public static void Press(Form form, string buttonField) => Field<Button>(form, buttonField).PerformClick();

    /// <summary>
    /// Clicks the button and answers the dialogs it opens (see WithDialogs).
    /// </summary>
    public static List<string> Click(Form form, string buttonField, params Action<Form>[] answers) =>
        WithDialogs(() => Press(form, buttonField), answers);

    /// <summary>
    /// Runs <paramref name="action"/> and answers, in turn, each modal dialog that comes to the
    /// front while it runs; a dialog with no answer left is closed. Returns the text of each.
    /// </summary>
    public static List<string> WithDialogs(Action action, params Action<Form>[] answers)
    {
        var texts = new List<string>();
        var pending = new Queue<Action<Form>>(answers);
        Form? front = null;
        using var timer = new System.Windows.Forms.Timer { Interval = 150 };
        timer.Tick += (_, _) =>
        {
            var top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            if (top == null || top == front) return;
            front = top;
            texts.Add(top.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(top) as string ?? top.Text);
            var answer = pending.Count > 0 ? pending.Dequeue() : f => f.DialogResult = DialogResult.Cancel;
            top.BeginInvoke(new Action(() => answer(top)));
        };
        timer.Start();
        action();
        return texts;
    }

    public static Action<Form> Answer(DialogResult result) => form => form.DialogResult = result;

    /// <summary>
    /// Pumps the window messages until <paramref name="condition"/> holds, for 20 s at most.
    /// </summary>
    public static bool WaitFor(Func<bool> condition)
    {
        var end = DateTime.Now.AddSeconds(20);
        while (!condition() && DateTime.Now < end)
        {
            Application.DoEvents();
            Thread.Sleep(50);
        }
        return condition();
    }

    /// <summary>
    /// The editor that a vault opens: a copy of /bin/sh named <paramref name="name"/>, so that its
    /// process goes by that name. Returns its path and the arguments with which it writes the
    /// folder it was given to <c>args.txt</c> beside it, then runs for <paramref name="seconds"/>.
    /// </summary>
    public static (string Command, string Arguments) WriteEditor(string folder, string name, int seconds = 0)
    {
        var path = Path.Combine(folder, name);
        File.Copy("/bin/sh", path);
        System.Diagnostics.Process.Start("chmod", $"+x \"{path}\"")!.WaitForExit();
        return (path, $"-c \"echo $0 > '{folder}/args.txt'; sleep {seconds}; true\" {{PATH}}");
    }
}
