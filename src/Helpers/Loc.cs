/*
 * Looks up interface texts in a fixed table of German and English pairs. A process-wide flag picks
 * the language: SetCulture sets it from a code, and T reads it on every call, fills in any
 * arguments and returns the text. German is used until SetCulture receives "en". Texts are fetched
 * when the controls are built, so controls made before a language change keep their old texts.
 */
using System.Globalization;

namespace WorkspaceManager.Helpers;

/// <summary>
/// User interface texts in German (the default) and English.
/// </summary>
public static class Loc
{
    /// <summary>
    /// False until SetCulture is called with "en"; one value is shared by every caller in the
    /// process.
    /// </summary>
    private static bool _english;

    /// <summary>
    /// "en" selects English; any other code selects German.
    /// </summary>
    public static void SetCulture(string code)
    {
        // The code is trimmed and compared ignoring case, so " EN " selects English, while null or
        // "de" select German.
        _english = string.Equals(code?.Trim(), "en", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The text for <paramref name="key"/> in the current language, with the arguments filled
    /// in; an unknown key is returned as it is.
    /// </summary>
    public static string T(string key, params object[] args)
    {
        // A missing key is returned as the text itself, so the gap shows on screen instead of
        // throwing.
        if (!Texts.TryGetValue(key, out var text))
            return key;

        var value = _english ? text.En : text.De;
        // Without arguments the text is returned raw, so braces stay literal; "{path}" in
        // Dialog_ArgsLabel is shown as written, which means that key must be called without
        // arguments. With arguments, string.Format fills {0}, {1} in order using the current
        // culture: Main_Msg_CheckedIn with "Alpha" and 7 gives "Alpha checked in (version 7)." in
        // English.
        return args.Length == 0 ? value : string.Format(CultureInfo.CurrentCulture, value, args);
    }

    /// <summary>
    /// Maps each key to its German and English text, read through the De and En names of the tuple.
    /// A text with placeholders up to {n} needs at least n + 1 arguments, or string.Format throws.
    /// </summary>
    private static readonly Dictionary<string, (string De, string En)> Texts = new()
    {
        ["Common_OK"] = ("OK", "OK"),
        ["Common_Cancel"] = ("Abbrechen", "Cancel"),
        ["Common_Error"] = ("Fehler", "Error"),
        ["Common_ValidationError"] = ("Ungültige Eingabe", "Invalid input"),

        ["Program_Title_LicenseRegistration"] = ("Lizenz-Registrierung", "Licence registration"),
        ["Program_Label_EnterEmail"] = ("Bitte geben Sie Ihre E-Mail-Adresse ein, um die Lizenz zu registrieren:", "Please enter your e-mail address to register the licence:"),
        ["Program_Label_PrivacyNotice"] = ("Mit der Registrierung wird Ihre E-Mail-Adresse an den Lizenzserver übertragen. Hinweise zum Datenschutz:", "Registering sends your e-mail address to the licence server. Privacy notice:"),
        ["Program_Btn_Register"] = ("Registrieren", "Register"),
        ["Program_Msg_RegistrationTimeout"] = ("Die Registrierung hat zu lange gedauert. Bitte prüfen Sie die Internetverbindung.", "Registration took too long. Please check the internet connection."),
        ["Program_Title_ConnectionError"] = ("Verbindungsfehler", "Connection error"),
        ["Program_Msg_RegistrationFailed"] = ("Die Registrierung ist fehlgeschlagen:\n{0}", "Registration failed:\n{0}"),
        ["Program_Msg_LicenseCheckTimeout"] = ("Die Lizenzprüfung hat zu lange gedauert. Bitte prüfen Sie die Internetverbindung.", "The licence check took too long. Please check the internet connection."),
        ["Program_Msg_TestVersionActive"] = ("Die Testversion ist aktiv.", "The trial version is active."),
        ["Program_Msg_ValidUntil"] = ("Gültig bis: {0}", "Valid until: {0}"),
        ["Program_Title_TestVersion"] = ("Testversion", "Trial version"),
        ["Program_Msg_LicenseInvalid"] = ("Die Lizenz ist ungültig.", "The licence is not valid."),
        ["Program_Msg_ContactVendor"] = ("Bitte wenden Sie sich an den Hersteller.", "Please contact the vendor."),
        ["Program_Title_LicenseError"] = ("Lizenzfehler", "Licence error"),
        ["Program_Msg_LicenseCheckError"] = ("Fehler bei der Lizenzprüfung:\n{0}", "Error during the licence check:\n{0}"),
        ["Program_Msg_CriticalStartError"] = ("Kritischer Fehler beim Start:\n{0}", "Critical error at start:\n{0}"),

        ["Dialog_Title_New"] = ("Neuer Vault", "New vault"),
        ["Dialog_Title_Edit"] = ("Vault bearbeiten", "Edit vault"),
        ["Dialog_NameLabel"] = ("Name:", "Name:"),
        ["Dialog_DescriptionLabel"] = ("Beschreibung:", "Description:"),
        ["Dialog_NetworkLabel"] = ("Netzwerkordner:", "Network folder:"),
        ["Dialog_LocalLabel"] = ("Lokaler Ordner:", "Local folder:"),
        ["Dialog_LaunchLabel"] = ("Programm:", "Application:"),
        ["Dialog_LaunchNameLabel"] = ("Prozessname:", "Process name:"),
        ["Dialog_ArgsLabel"] = ("Argumente ({path}):", "Arguments ({path}):"),
        ["Dialog_ExplorerFallback"] = ("Sonst im Explorer öffnen", "Otherwise open in Explorer"),
        ["Dialog_Browse_Network"] = ("Netzwerkordner des Vaults wählen", "Choose the vault's network folder"),
        ["Dialog_Browse_Local"] = ("Lokalen Ordner des Vaults wählen", "Choose the vault's local folder"),
        ["Dialog_Browse_Launch"] = ("Programm wählen", "Choose the application"),
        ["Dialog_Browse_Filter"] = ("Programme (*.exe)|*.exe|Alle Dateien (*.*)|*.*", "Applications (*.exe)|*.exe|All files (*.*)|*.*"),
        ["Dialog_Msg_NameRequired"] = ("Bitte geben Sie einen Namen ein.", "Please enter a name."),
        ["Dialog_Msg_NetworkRequired"] = ("Bitte geben Sie den Netzwerkordner an.", "Please enter the network folder."),
        ["Dialog_Msg_LocalRequired"] = ("Bitte geben Sie den lokalen Ordner an.", "Please enter the local folder."),

        ["Main_Title"] = ("WorkspaceManager", "WorkspaceManager"),
        ["Main_Title_Confirm"] = ("Bestätigen", "Confirm"),
        ["Main_Group_Vaults"] = ("Vaults", "Vaults"),
        ["Main_Group_Status"] = ("Status", "Status"),
        ["Main_Btn_New"] = ("Neu", "New"),
        ["Main_Btn_Edit"] = ("Bearbeiten", "Edit"),
        ["Main_Btn_Delete"] = ("Löschen", "Delete"),
        ["Main_Btn_CheckOut"] = ("Auschecken", "Check out"),
        ["Main_Btn_CheckIn"] = ("Einchecken", "Check in"),
        ["Main_Btn_Upload"] = ("Hochladen", "Upload"),
        ["Main_Btn_Settings"] = ("Einstellungen", "Settings"),
        ["Main_Label_Network"] = ("Netzwerk:", "Network:"),
        ["Main_Label_Local"] = ("Lokal:", "Local:"),
        ["Main_Label_Version"] = ("Version:", "Version:"),
        ["Main_Label_Lock"] = ("Sperre:", "Lock:"),
        ["Main_Label_History"] = ("Verlauf:", "History:"),
        ["Main_Lock_Free"] = ("frei", "free"),
        ["Main_Lock_Held"] = ("{0} auf {1} seit {2}, Lebenszeichen {3}", "{0} on {1} since {2}, heartbeat {3}"),
        ["Main_Lock_Stale"] = ("(veraltet)", "(stale)"),
        ["Main_Tray_Open"] = ("Öffnen", "Open"),
        ["Main_Tray_Exit"] = ("Beenden", "Exit"),
        ["Main_Msg_VaultSelected"] = ("Vault gewählt: {0}", "Vault chosen: {0}"),
        ["Main_Msg_VaultAdded"] = ("Vault angelegt: {0}", "Vault added: {0}"),
        ["Main_Msg_VaultUpdated"] = ("Vault geändert: {0}", "Vault changed: {0}"),
        ["Main_Msg_VaultDeleted"] = ("Vault gelöscht: {0}", "Vault deleted: {0}"),
        ["Main_Msg_AddFailed"] = ("Der Vault \"{0}\" konnte nicht angelegt werden (gibt es den Namen schon?).", "The vault \"{0}\" could not be added (does the name exist already?)."),
        ["Main_Msg_UpdateFailed"] = ("Der Vault \"{0}\" konnte nicht geändert werden.", "The vault \"{0}\" could not be changed."),
        ["Main_Msg_ConfirmDelete"] = ("Den Vault \"{0}\" aus der Liste löschen?", "Delete the vault \"{0}\" from the list?"),
        ["Main_Msg_NoValidVault"] = ("Kein gültiger Vault gewählt (Name, Netzwerk- und lokaler Ordner sind nötig).", "No valid vault chosen (name, network and local folder are needed)."),
        ["Main_Msg_VersionUnreadable"] = ("Die Version des Vaults kann nicht gelesen werden.", "The vault's version cannot be read."),
        ["Main_Msg_LockedBy"] = ("Der Vault ist gesperrt von {0} auf {1}.", "The vault is locked by {0} on {1}."),
        ["Main_Msg_CheckOutFailed"] = ("Auschecken fehlgeschlagen: {0} konnte nicht kopiert werden.", "Check out failed: {0} could not be copied."),
        ["Main_Msg_CheckedOut"] = ("{0} ausgecheckt (Version {1}).", "{0} checked out (version {1})."),
        ["Main_Msg_Opened"] = ("Geöffnet: {0}", "Opened: {0}"),
        ["Main_Msg_OpenFailed"] = ("{0} konnte nicht geöffnet werden.", "{0} could not be opened."),
        ["Main_Msg_EditorClosed"] = ("{0} wurde beendet, der Vault wird eingecheckt.", "{0} has ended, the vault is checked in."),
        ["Main_Msg_CheckInFailed"] = ("Einchecken fehlgeschlagen: {0} konnte nicht beschrieben werden. Die Sperre bleibt bestehen.", "Check in failed: {0} could not be written. The lock stays."),
        ["Main_Msg_CheckedIn"] = ("{0} eingecheckt (Version {1}).", "{0} checked in (version {1})."),
        ["Main_Msg_ConfirmUpload"] = ("Den lokalen Ordner {0} nach {1} hochladen?", "Upload the local folder {0} to {1}?"),
        ["Main_Msg_Uploaded"] = ("Hochgeladen nach {0}.", "Uploaded to {0}."),
        ["Main_Msg_UploadFailed"] = ("Hochladen nach {0} fehlgeschlagen.", "Upload to {0} failed."),
        ["Main_Msg_SettingsSaved"] = ("Einstellungen gespeichert.", "Settings saved."),

        ["Settings_Title"] = ("Einstellungen", "Settings"),
        ["Settings_LanguageLabel"] = ("Sprache:", "Language:"),
        ["Settings_LanguageHint"] = ("Die Sprache gilt ab dem nächsten Start.", "The language applies from the next start."),
        ["Settings_LockTimeoutLabel"] = ("Sperr-Zeitlimit (Minuten):", "Lock timeout (minutes):"),
        ["Settings_RefreshLabel"] = ("Aktualisierung (Sekunden):", "Refresh interval (seconds):"),
        ["Settings_DefaultLaunchLabel"] = ("Standardprogramm:", "Default application:"),
        ["Settings_StartWithWindows"] = ("Mit Windows starten", "Start with Windows"),
        ["Settings_Msg_Invalid"] = ("Zeitlimit und Aktualisierung müssen größer als 0 sein.", "Lock timeout and refresh interval must be greater than 0."),
        ["Settings_Msg_AutostartFailed"] = ("Autostart konnte nicht geändert werden:\n{0}", "Autostart could not be changed:\n{0}"),
        ["Settings_Msg_SaveFailed"] = ("Die Einstellungen konnten nicht gespeichert werden.", "The settings could not be saved.")
    };
}
