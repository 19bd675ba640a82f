/*
 * Calls the program's private start steps, the licence check and the loading of the language
 * setting, and checks the settings and vaults that building the services leaves behind. The
 * licence manager these tests run against refuses every registration and answers every check with
 * a locked mode, so each path through the licence check has to end the start. Registry and
 * settings state set up here is removed again so later tests start clean.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using PribeNex;
using WorkspaceManager.Helpers;
using WorkspaceManager.Models;
using WorkspaceManager.Services;
using Xunit;
using static WorkspaceManager.Tests.TestApp;

namespace WorkspaceManager.Tests;

public class ProgramTests
{
    /// <summary>
    /// Runs the licence check; returns whether the start may go on and the texts of the dialogs
    /// it showed.
    /// </summary>
    private static (bool Allowed, List<string> Dialogs) CheckLicence(params Action<Form>[] answers)
    {
        // Starting at true means a false result can only come from the check itself.
        bool allowed = true;
        // WithDialogs answers the check's dialogs in order and returns their texts, while the
        // check's result is captured into allowed.
        var dialogs = WithDialogs(() => allowed = (bool)Invoke("PruefeLizenz")!, answers);
        return (allowed, dialogs);
    }

    [Fact]
    public void Without_a_licence_the_start_ends_at_registration_or_at_the_refused_check()
    {
        Reset();
        Action<Form> register(string email) => dialog =>
        {
            dialog.Controls.OfType<TextBox>().Single().Text = email;
            ((Button)dialog.AcceptButton!).PerformClick();
        };
        var registration = Loc.T("Program_Title_LicenseRegistration");

        // Cancelling registration ends the start; a blank address also ends it, and the
        // registration dialog is still the only one shown.
        var (allowed, dialogs) = CheckLicence(Answer(DialogResult.Cancel));
        Assert.False(allowed);
        Assert.Equal(new[] { registration }, dialogs);
        (allowed, dialogs) = CheckLicence(register("  "));
        Assert.False(allowed);
        Assert.Equal(new[] { registration }, dialogs);

        // The expected message uses the manager's own refusal text, so it matches whatever reason
        // is reported.
        var refusal = OnlineLicenseManager.RegistriereNeueLizenzAsync("anna@example.org").Result.Meldung!;
        (allowed, dialogs) = CheckLicence(register("anna@example.org"), Answer(DialogResult.OK));
        Assert.False(allowed);
        Assert.Equal(new[] { registration, Loc.T("Program_Msg_RegistrationFailed", refusal) }, dialogs);

        // With registration data stored, the check itself runs and its refusal ends the start.
        var exeName = Path.GetFileNameWithoutExtension(System.Diagnostics.Process.GetCurrentProcess().MainModule!.FileName);
        using (var key = Registry.CurrentUser.CreateSubKey($"Software\\PribeNex820_Lizenz\\{exeName}"))
            key.SetValue("LizenzDaten", "stored");
        try
        {
            (allowed, dialogs) = CheckLicence(Answer(DialogResult.OK));
            Assert.False(allowed);
            // The check's refusal yields exactly one dialog, which begins with the reason the
            // manager gives.
            Assert.StartsWith(OnlineLicenseManager.PruefeLizenzAsync().Result.Grund!, Assert.Single(dialogs));
        }
        finally
        {
            // The whole tree is removed even on failure, so later runs are asked to register
            // again.
            Registry.CurrentUser.DeleteSubKeyTree("Software\\PribeNex820_Lizenz");
        }
    }

    [Fact]
    public void Texts_follow_the_language_setting_with_german_as_default()
    {
        Reset();
        // Without a settings file the language is German; "en" switches texts to English, an
        // unknown culture falls back to German, and an unknown key comes back unchanged.
        Assert.Equal("de", Invoke("LadeSprachEinstellung"));
        WriteSettings("{\"Language\": \"en\"}");
        Loc.SetCulture((string)Invoke("LadeSprachEinstellung")!);
        Assert.Equal("Register", Loc.T("Program_Btn_Register"));
        Assert.Equal("Vault added: Notes", Loc.T("Main_Msg_VaultAdded", "Notes"));
        Loc.SetCulture("fr");
        Assert.Equal("Registrieren", Loc.T("Program_Btn_Register"));
        Assert.Equal("No_Such_Key", Loc.T("No_Such_Key"));
    }

    [Fact]
    public void Services_start_with_default_settings_and_the_vaults_listed_in_the_settings_imported_once()
    {
        var scratch = Reset();
        // Building the services once writes the config file with the defaults: 480-minute lock
        // timeout, 30-second refresh, German.
        using (BuildServices()) { }
        var defaults = JsonSerializer.Deserialize<Settings>(File.ReadAllText(ConfigFile))!;
        Assert.Equal((480, 30, "de"), (defaults.LockTimeoutMinutes, defaults.RefreshIntervalSeconds, defaults.Language));

        // Two vaults and a current project id in the settings; the services are then built twice,
        // so a third provider still seeing just A and B shows the import runs only once.
        WriteSettings($"{{\"CurrentProjectId\": \"p2\", \"Projects\": [" +
            $"{{\"Id\": \"p1\", \"Name\": \"A\", \"NetworkVault\": \"{scratch}/a\", \"LocalVault\": \"{scratch}/la\"}}," +
            $"{{\"Id\": \"p2\", \"Name\": \"B\", \"NetworkVault\": \"{scratch}\", \"LocalVault\": \"{scratch}/lb\"}}]}}");
        using (BuildServices()) { }
        using (var provider = BuildServices())
        {
            var projects = provider.GetRequiredService<ProjectService>();
            Assert.Equal(new[] { "A", "B" }, projects.GetAllProjects().Select(p => p.Name));
            Assert.Equal("B", projects.GetCurrentProject()!.Name);
            // Making B current also creates its local folder.
            Assert.True(Directory.Exists(Path.Combine(scratch, "lb")));

            // Lock, version and history go to the current vault's network folder.
            Assert.True(provider.GetRequiredService<LockService>().AcquireLock("anna", "PC1", 0));
            provider.GetRequiredService<HistoryService>().RecordSync("anna", "PC1", provider.GetRequiredService<VersionService>().IncrementVersion());
            Assert.Equal(new[] { "History.log", "Lock.json", "Version.txt" }, Directory.GetFiles(scratch).Select(Path.GetFileName).OrderBy(n => n));
        }
    }
}
