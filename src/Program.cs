/*
 * Starts the Windows Forms application. It applies visual styles and reads the UI language from
 * the settings file. It then runs a license check, which opens a registration dialog first when
 * the current user's registry has no license data, and each online call is bounded by a timeout.
 * Only if that check allows it does it build the dependency-injection container and run the main
 * form. ConfigureServices uses a temporary provider to prepare settings and the vault store, and
 * the network path it picks is passed to the lock, version and history services. Any startup
 * exception is shown in a message box and ends the process.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PribeNex;
using WorkspaceManager.Forms;
using WorkspaceManager.Helpers;
using WorkspaceManager.Services;

namespace WorkspaceManager
{
    internal static class Program
    {
        /// <summary>
        /// Used as the wait limit in seconds for each online license call, and also as the 15-pixel
        /// margin and left/top offset of the registration dialog.
        /// </summary>
        private const int LizenzTimeoutSekunden = 15;

        /// <summary>
        /// The same constant is appended to the privacy notice and searched for again in
        /// SetzeDatenschutzLink, so both places must use it unchanged.
        /// </summary>
        private const string DatenschutzUrl = "https://pribenex-820.com/datenschutz/";

        /// <summary>Ordnet Label, Textbox, Hinweis-Link und die Buttons für den
        /// Registrierungs-Dialog an: Hinweis umgebrochen, Buttons rechtsbündig,
        /// Dialoggröße passt sich dem Inhalt an.</summary>
        private static void OrdneRegistrierungsDialogAn(Form form, Label label, TextBox textBox, LinkLabel hinweis, Button btnOk, Button btnCancel, int rand, int innenBreite, int abstand)
        {
            // Content width is the larger of the requested inner width and both buttons plus one
            // gap. For example, 380 against 90 + 75 + 8 = 173 gives 380, so only very wide
            // localized button texts widen the dialog.
            int breite = Math.Max(innenBreite, btnOk.Width + btnCancel.Width + abstand);

            textBox.Width = breite;
            hinweis.Width = breite;

            textBox.Top = label.Bottom + abstand;
            hinweis.Top = textBox.Bottom + abstand + 4;
            // The notice has AutoSize off, so its height is measured here with word wrapping at
            // the final width, plus 6 pixels of padding, for text of any length.
            hinweis.Height = TextRenderer.MeasureText(hinweis.Text, hinweis.Font, new Size(breite, int.MaxValue), TextFormatFlags.WordBreak).Height + 6;

            int buttonTop = hinweis.Bottom + abstand + 8;
            btnOk.Top = buttonTop;
            btnCancel.Top = buttonTop;
            // The cancel button is right-aligned to the content edge, and OK sits left of it. With
            // rand 15, width 380 and buttons 75 and 90 wide, cancel starts at 320 and OK at 320 -
            // 90 - 8 = 222.
            btnCancel.Left = rand + breite - btnCancel.Width;
            btnOk.Left = btnCancel.Left - btnOk.Width - abstand;

            // The client area is the content width plus a margin on each side (380 + 30 = 410),
            // and its height reaches one margin below the buttons.
            form.ClientSize = new Size(breite + 2 * rand, btnOk.Bottom + rand);
        }

        /// <summary>Markiert den Datenschutz-Teil des Hinweises als Link und
        /// verdrahtet den Klick mit ProcessStartInfo { UseShellExecute = true }.</summary>
        private static void SetzeDatenschutzLink(LinkLabel hinweis)
        {
            // The search is ordinal. If the localized notice does not contain the URL, the link
            // area is empty and nothing in the label is clickable.
            int start = hinweis.Text.IndexOf(DatenschutzUrl, StringComparison.Ordinal);
            hinweis.LinkArea = start >= 0 ? new LinkArea(start, DatenschutzUrl.Length) : new LinkArea(0, 0);
            // UseShellExecute makes the shell open the URL with the default handler. Any exception
            // from starting it is swallowed, so a click never crashes the dialog.
            hinweis.LinkClicked += (_, _) =>
            {
                try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(DatenschutzUrl) { UseShellExecute = true }); }
                catch { /* kein Browser verfügbar - ignorieren */ }
            };
        }

        [STAThread]
        static void Main(string[] args)
        {
            // Enable visual styles
            Application.EnableVisualStyles();
            // This has to run before any window is created, which includes the license dialogs
            // below.
            Application.SetCompatibleTextRenderingDefault(false);

            // The culture is set before the license check so the registration dialog and license
            // messages already use the chosen language.
            Loc.SetCulture(LadeSprachEinstellung());

            // Lizenzprüfung/-registrierung VOR dem Start des Hauptfensters:
            // ohne gültige Lizenz wird die Anwendung nicht gestartet; bei einer Neuinstallation
            // (keine Lizenzdaten im Registry) erscheint die Registrierung samt Datenschutz-Hinweis.
            if (!PruefeLizenz())
            {
                // Returning here ends the process without building any services or windows.
                return;
            }

            // Autostart: Start nur zur tray-Hintergrundroutine ohne sichtbares Hauptfenster
            bool startInTray = args.Any(a =>
                string.Equals(a, "--tray", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(a, "--minimized", StringComparison.OrdinalIgnoreCase));

            var services = new ServiceCollection();

            try
            {
                ConfigureServices(services);

                // Disposing the provider after Application.Run returns also disposes the
                // disposable singletons it created, including the forms.
                using var serviceProvider = services.BuildServiceProvider();

                var mainForm = serviceProvider.GetRequiredService<MainForm>();
                // This is set before Application.Run hands the form to the message loop.
                mainForm.StartInTray = startInTray;
                Application.Run(mainForm);
            }
            catch (Exception ex)
            {
                // Errors thrown while configuring the services or resolving or running the main
                // form are shown and end the process without rethrowing.
                MessageBox.Show(Loc.T("Program_Msg_CriticalStartError", ex.Message),
                    Loc.T("Common_Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>Prüft die Lizenz über PribeNex.OnlineLicenseManager: bei einer
        /// Neuinstallation (keine Lizenzdaten im Registry) erscheint ein modaler
        /// Registrierungs-Dialog mit E-Mail-Eingabe und einem Hinweis auf die
        /// Datenschutzerklärung.</summary>
        /// <returns>true wenn der Start des Hauptfensters fortgesetzt werden darf.</returns>
        private static bool PruefeLizenz()
        {
            // Any exception from the registry, the dialog or the license calls ends in the catch
            // below and blocks the start.
            try
            {
                // Registration happens only when no license data is stored. After a successful
                // registration the online check below still runs.
                if (!IstLizenzInRegistryVorhanden())
                {
                    string? email = ZeigeRegistrierungsDialog();
                    // Cancelling the dialog or confirming with a blank address both return null,
                    // which blocks the start.
                    if (string.IsNullOrWhiteSpace(email))
                    {
                        return false;
                    }

                    // Task.Run executes the async call on a thread-pool thread, so the blocking
                    // Wait on this STA thread does not depend on the UI thread to continue it.
                    var registrierungTask = Task.Run(() => OnlineLicenseManager.RegistriereNeueLizenzAsync(email));
                    // Wait returns false after 15 seconds. The task is left running, but its
                    // result is never read.
                    if (!registrierungTask.Wait(TimeSpan.FromSeconds(LizenzTimeoutSekunden)))
                    {
                        MessageBox.Show(Loc.T("Program_Msg_RegistrationTimeout"),
                            Loc.T("Program_Title_ConnectionError"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }

                    // The task has already completed here, so GetResult does not block.
                    var (success, message) = registrierungTask.GetAwaiter().GetResult();
                    if (!success)
                    {
                        MessageBox.Show(Loc.T("Program_Msg_RegistrationFailed", message ?? string.Empty),
                            Loc.T("Common_Error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }

                var pruefungTask = Task.Run(() => OnlineLicenseManager.PruefeLizenzAsync());
                if (!pruefungTask.Wait(TimeSpan.FromSeconds(LizenzTimeoutSekunden)))
                {
                    MessageBox.Show(Loc.T("Program_Msg_LicenseCheckTimeout"),
                        Loc.T("Program_Title_ConnectionError"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }

                var ergebnis = pruefungTask.GetAwaiter().GetResult();
                // Only KeinDialog and TestInfo allow the start, and TestInfo first shows an
                // information box. Every other mode shows an error and returns false.
                switch (ergebnis.DialogModus)
                {
                    case LizenzDialogModus.KeinDialog:
                        return true;

                    case LizenzDialogModus.TestInfo:
                        string testText = Loc.T("Program_Msg_TestVersionActive");
                        if (ergebnis.GueltigBis.HasValue)
                        {
                            // The custom format always prints day.month.four-digit-year with
                            // literal dots, whatever the UI culture.
                            testText += "\n" + Loc.T("Program_Msg_ValidUntil", ergebnis.GueltigBis.Value.ToString("dd.MM.yyyy"));
                        }
                        MessageBox.Show(testText,
                            Loc.T("Program_Title_TestVersion"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return true;

                    default:
                        // A reason from the result takes precedence, and the localized generic
                        // text is used only when it is blank.
                        string reasonText = string.IsNullOrWhiteSpace(ergebnis.Grund)
                            ? Loc.T("Program_Msg_LicenseInvalid")
                            : ergebnis.Grund;
                        MessageBox.Show(reasonText + "\n\n" + Loc.T("Program_Msg_ContactVendor"),
                            Loc.T("Program_Title_LicenseError"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Loc.T("Program_Msg_LicenseCheckError", ex.Message),
                    Loc.T("Program_Title_LicenseError"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// Checks whether a non-blank LizenzDaten value exists under a current-user key named after
        /// the executable file without its extension. Any error counts as "not present", which
        /// leads to registration.
        /// </summary>
        private static bool IstLizenzInRegistryVorhanden()
        {
            try
            {
                // When no main module path is available, a fixed fallback name is used for the
                // registry key instead.
                string exeName = System.IO.Path.GetFileNameWithoutExtension(
                    System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName ?? "ObsidianVaultManger");
                using var schluessel = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                    $"Software\\PribeNex820_Lizenz\\{exeName}", writable: false);
                return schluessel?.GetValue("LizenzDaten") is { } wert && !string.IsNullOrWhiteSpace(wert.ToString());
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Modaler Registrierungs-Dialog mit E-Mail-Eingabe und Hinweis
        /// auf die Datenschutzerklärung. Gibt die eingegebene E-Mail-Adresse
        /// zurück oder null wenn abgebrochen wurde.</summary>
        private static string? ZeigeRegistrierungsDialog()
        {
            // The form stays alive until the method returns, so textBox.Text can still be read
            // after ShowDialog closes it.
            using var dialog = new Form
            {
                Text = Loc.T("Program_Title_LicenseRegistration"),
                StartPosition = FormStartPosition.CenterScreen,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false
            };

            var label = new Label { Text = Loc.T("Program_Label_EnterEmail"), AutoSize = true, Left = LizenzTimeoutSekunden, Top = LizenzTimeoutSekunden };
            var textBox = new TextBox { Left = LizenzTimeoutSekunden, Width = 380 };
            // AutoSize is off so that OrdneRegistrierungsDialogAn can set the height for the
            // wrapped notice text.
            var hinweis = new LinkLabel
            {
                Text = Loc.T("Program_Label_PrivacyNotice") + " " + DatenschutzUrl,
                Left = LizenzTimeoutSekunden,
                Width = 380,
                AutoSize = false,
                ForeColor = System.Drawing.Color.FromArgb(100, 100, 100),
                LinkColor = System.Drawing.Color.FromArgb(0, 103, 255),
                Font = new System.Drawing.Font(dialog.Font.FontFamily, dialog.Font.SizeInPoints - 0.5f)
            };
            SetzeDatenschutzLink(hinweis);
            // Because DialogResult is set on the buttons, clicking them closes the modal dialog
            // with that result without any click handler.
            var btnOk = new Button { Text = Loc.T("Program_Btn_Register"), AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, DialogResult = DialogResult.OK };
            var btnCancel = new Button { Text = Loc.T("Common_Cancel"), AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, DialogResult = DialogResult.Cancel };

            dialog.Controls.Add(label);
            dialog.Controls.Add(textBox);
            dialog.Controls.Add(hinweis);
            dialog.Controls.Add(btnOk);
            dialog.Controls.Add(btnCancel);
            // Passes margin 15, inner width 380 and gap 8, and positions every control relative to
            // the label that was placed first.
            OrdneRegistrierungsDialogAn(dialog, label, textBox, hinweis, btnOk, btnCancel, rand: LizenzTimeoutSekunden, innenBreite: 380, abstand: 8);
            // Enter triggers Register and Escape triggers Cancel.
            dialog.AcceptButton = btnOk;
            dialog.CancelButton = btnCancel;

            // Confirming with only whitespace is treated the same as cancelling.
            if (dialog.ShowDialog() != DialogResult.OK || string.IsNullOrWhiteSpace(textBox.Text))
            {
                return null;
            }

            // Only surrounding whitespace is removed. The address format is not validated here.
            return textBox.Text.Trim();
        }

        /// <summary>
        /// Reads just the Language property straight from the settings file, because no services
        /// exist yet. A missing file, a missing, non-string or blank property, or any read or parse
        /// error all give "de".
        /// </summary>
        private static string LadeSprachEinstellung()
        {
            try
            {
                string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "settings.json");
                if (!File.Exists(configPath))
                {
                    return "de";
                }

                var json = File.ReadAllText(configPath);
                using var doc = System.Text.Json.JsonDocument.Parse(json);
                if (doc.RootElement.TryGetProperty("Language", out var lang) && lang.ValueKind == System.Text.Json.JsonValueKind.String)
                {
                    var value = lang.GetString();
                    return string.IsNullOrWhiteSpace(value) ? "de" : value;
                }
            }
            catch
            {
                // Bei Fehlern Standard verwenden.
            }

            return "de"; // Default
        }

        private static void ConfigureServices(IServiceCollection services)
        {
            // Determine base directory for configuration
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var configPath = Path.Combine(baseDirectory, "Config", "settings.json");
            var logsDirectory = Path.Combine(baseDirectory, "Logs");

            // Creates the Config folder before SettingsService is built, so reading and writing
            // the file there has a directory to work in.
            var configDir = Path.GetDirectoryName(configPath);
            if (!string.IsNullOrEmpty(configDir) && !Directory.Exists(configDir))
            {
                Directory.CreateDirectory(configDir);
            }

            // Logging
            services.AddLogging(builder =>
            {
                builder.AddConsole();
                builder.SetMinimumLevel(LogLevel.Information);
            });

            // Helpers
            services.AddSingleton<FileHelper>();
            services.AddSingleton<ProcessHelper>();

            // Services
            services.AddSingleton<SettingsService>(sp =>
            {
                var fileHelper = sp.GetRequiredService<FileHelper>();
                var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<SettingsService>>();
                return new SettingsService(fileHelper, logger, configPath);
            });

            services.AddSingleton<LoggingService>(sp =>
            {
                var logger = sp.GetRequiredService<ILogger<LoggingService>>();
                return new LoggingService(logger, logsDirectory);
            });

            // Create temporary service provider to get settings and initialize the store
            var tempProvider = services.BuildServiceProvider();
            var tempSettingsService = tempProvider.GetRequiredService<SettingsService>();
            // Called before LoadSettings. A null result aborts startup.
            tempSettingsService.EnsureDefaultSettings();
            var settings = tempSettingsService.LoadSettings();

            // This exception reaches the catch in Main, which shows it as a start error.
            if (settings == null)
            {
                // This exception reaches the catch in Main, which shows it as a start error.
                throw new InvalidOperationException("Failed to load settings from " + configPath + ". Please configure the settings file.");
            }

            // Load the centralized vault store
            var vaultStore = new VaultStore(tempProvider.GetRequiredService<Microsoft.Extensions.Logging.ILogger<VaultStore>>());
            // The instance is loaded here and then registered as-is, so the final container hands
            // out this same loaded object.
            vaultStore.Load();
            services.AddSingleton(vaultStore);

            // Import vaults from settings.json if the store has not been populated yet
            if (settings.Projects.Count > 0)
            {
                vaultStore.ImportIfMissing(settings.Projects, settings.CurrentProjectId);
            }

            // Resolve the active vault
            var activeVault = vaultStore.GetVaults().Count > 0
                ? (vaultStore.GetVaults().FirstOrDefault(v => v.Id == vaultStore.CurrentVaultId) ?? vaultStore.GetVaults()[0])
                : null;

            // NetworkVault for infrastructure services (Lock, Version, History)
            var networkVaultPath = activeVault?.NetworkVault ?? settings.NetworkVault;
            var localVaultPath   = activeVault?.LocalVault   ?? settings.LocalVault;
            var fileHelper = tempProvider.GetRequiredService<FileHelper>();
            // Failing to create these directories only writes a console warning, and startup
            // continues.
            try
            {
                fileHelper.EnsureDirectoryExists(logsDirectory); // Ensure app logs dir
                if (!string.IsNullOrWhiteSpace(localVaultPath))
                    fileHelper.EnsureDirectoryExists(localVaultPath); // Local workspace dir (optional)
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Warning: Could not ensure directories: {ex.Message}");
            }

            // The temporary provider is disposed before the final services are registered. The
            // vault store is unaffected because it was created with new.
            tempProvider.Dispose();

            // Shared services use the network vault
            services.AddSingleton<LockService>(sp =>
            {
                var fh = sp.GetRequiredService<FileHelper>();
                var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<LockService>>();
                return new LockService(fh, logger, networkVaultPath);
            });

            services.AddSingleton<VersionService>(sp =>
            {
                var fh = sp.GetRequiredService<FileHelper>();
                var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<VersionService>>();
                return new VersionService(fh, logger, networkVaultPath);
            });

            services.AddSingleton<HistoryService>(sp =>
            {
                var fh = sp.GetRequiredService<FileHelper>();
                var logger = sp.GetRequiredService<Microsoft.Extensions.Logging.ILogger<HistoryService>>();
                return new HistoryService(fh, logger, networkVaultPath);
            });

            // These are built through constructor injection from the registrations above.
            services.AddSingleton<SyncService>();
            services.AddSingleton<LauncherService>();
            services.AddSingleton<ProjectService>();

            // Forms
            services.AddSingleton<MainForm>();
            services.AddSingleton<SettingsForm>();
        }
    }
}
