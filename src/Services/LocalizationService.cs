/*
 * Keeps one shared translation table that maps each text key to a German and an English string,
 * and returns the text for the current language through the indexer. The current language is
 * always either "de" or "en". SetLanguage normalizes the input, then applies the matching .NET
 * culture. It then raises PropertyChanged for Language and for the indexer, and raises
 * LanguageChanged last. Bound views and other listeners refresh after the culture is already in
 * place. The single instance is built when the type is first used, and its constructor applies the
 * default English culture at that point.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Linq;

namespace EliteClient.Launcher.Services;

/// <summary>
/// Central app localization.
/// Supports German (de) and English (en).
/// </summary>
public sealed class LocalizationService : System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    /// The constructor is private, so this is the only instance. Creating it during type
    /// initialization also runs ApplyCulture("en") before any caller reads a translation.
    /// </summary>
    public static LocalizationService Instance { get; } = new();

    /// <summary>
    /// SetLanguage raises this twice for every real switch: once for Language and once with
    /// "Item[]". The second name tells data bindings that every indexer value may have changed, so
    /// bindings such as [nav.play] are read again.
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    /// <summary>The language was switched.</summary>
    public event EventHandler? LanguageChanged;

    /// <summary>
    /// Has no setter; only SetLanguage changes the backing field, and only to a value that
    /// Normalize returned.
    /// </summary>
    public string Language { get => _language; }
    /// <summary>
    /// Starts as "en", which is also what Normalize returns for any input other than "de".
    /// </summary>
    private string _language = "en";

    // Maps getter key → (German, English). Indexer falls back to the key itself.
    private readonly Dictionary<string, (string De, string En)> _translations = new()
    {
        // App shell
        ["nav.main"] = ("HAUPTMENU", "MAIN MENU"),
        ["nav.customization"] = ("ANPASSUNG", "CUSTOMIZATION"),
        ["nav.system"] = ("SYSTEM", "SYSTEM"),
        ["nav.play"] = ("Spielen", "Play"),
        ["nav.account"] = ("Account", "Account"),
        ["nav.capes"] = ("Capes", "Capes"),
        ["nav.mods"] = ("Mods", "Mods"),
        ["nav.settings"] = ("Einstellungen", "Settings"),
        // Play page
        ["play.tagline"] = ("DEIN PVP Client", "YOUR PVP CLIENT"),
        ["play.optifineEnable"] = (" aktivieren", " enable"),
        ["play.button"] = ("SPIELEN", "PLAY"),
        ["play.loading"] = ("LÄDT...", "LOADING..."),
        ["play.starting"] = ("STARTET...", "STARTING..."),
        ["play.notLoggedInTitle"] = ("Du bist nicht angemeldet", "You are not logged in"),
        ["play.notLoggedInHint"] = ("Melde dich mit deinem Microsoft-Konto an, um zu spielen.", "Sign in with your Microsoft account to play."),
        ["play.login"] = ("Anmelden", "Sign in"),
        ["play.cancel"] = ("Abbrechen", "Cancel"),
        ["play.copyCrashReport"] = ("Crash-Report kopieren", "Copy crash report"),
        ["play.auth.notLoggedIn"] = ("Nicht angemeldet", "Not signed in"),
        ["play.auth.loggedInAs"] = ("Angemeldet als {0}", "Signed in as {0}"),
        ["play.status.starting"] = ("Startet...", "Starting..."),
        ["play.status.preparingOptifine"] = ("OptiFine wird vorbereitet...", "Preparing OptiFine..."),
        ["play.status.gameClosedOk"] = ("Minecraft wurde beendet.", "Minecraft was closed."),
        ["play.status.gameClosedError"] = ("Minecraft wurde mit Code {0} beendet.", "Minecraft exited with code {0}."),
        ["play.status.clipboardCopied"] = ("In Zwischenablage kopiert.", "Copied to clipboard."),
        ["play.status.clipboardFailed"] = ("Konnte nicht kopieren", "Could not copy"),
        // Account page
        ["account.title"] = ("Account", "Account"),
        ["account.subtitle"] = ("Melde dich mit deinem Microsoft-Konto an", "Sign in with your Microsoft account"),
        ["account.microsoftLogin"] = ("Microsoft-Anmeldung", "Microsoft sign-in"),
        ["account.microsoftHint"] = ("Verbinde deinen Microsoft-Account um auf Servern spielen zu können.", "Connect your Microsoft account to play on servers."),
        ["account.loginButton"] = ("Mit Microsoft anmelden", "Sign in with Microsoft"),
        ["account.loginRunning"] = ("Anmeldung läuft...", "Signing in..."),
        ["account.loggedIn"] = ("Angemeldet", "Signed in"),
        ["account.loggedInAs"] = ("Eingeloggt als {0}", "Logged in as {0}"),
        ["account.connected"] = ("Microsoft-Account verbunden", "Microsoft account connected"),
        ["account.logout"] = ("Abmelden", "Sign out"),
        ["account.status.startingLogin"] = ("Microsoft-Anmeldung wird gestartet...", "Starting Microsoft sign-in..."),
        ["account.status.loginSuccess"] = ("Erfolgreich als {0} angemeldet!", "Successfully signed in as {0}!"),
        ["account.error.cancelled"] = ("Anmeldung abgebrochen.", "Sign-in cancelled."),
        ["account.error.expired"] = ("Token abgelaufen - bitte erneut anmelden.", "Token expired - please sign in again."),
        ["account.error.timeout"] = ("Zeitüberschreitung - prüfe deine Internetverbindung.", "Request timed out - check your internet connection."),
        ["account.error.noProfile"] = ("Kein Minecraft-Profil gefunden. Besitzt dieses Microsoft-Konto Minecraft?", "No Minecraft profile found. Does this Microsoft account own Minecraft?"),
        ["account.error.network"] = ("Netzwerkfehler - prüfe deine Internetverbindung.", "Network error - check your internet connection."),
        ["account.error.failed"] = ("Anmeldung fehlgeschlagen", "Sign-in failed"),
        // Capes page
        ["capes.title"] = ("Capes", "Capes"),
        ["capes.subtitle"] = ("Lade eigene Capes hoch und wähle dein Lieblings-Cape", "Upload your own capes and choose your favorite one"),
        ["capes.uploadTitle"] = ("Cape hochladen", "Upload cape"),
        ["capes.uploadFormats"] = ("Unterstützte Formate: PNG, JPG, GIF (max. 1024x1024 px)", "Supported formats: PNG, JPG, GIF (max 1024x1024 px)"),
        ["capes.uploadHint"] = ("Klicke hier um ein Cape hochzuladen", "Click here to upload a cape"),
        ["capes.myCapes"] = ("Meine Capes", "My capes"),
        ["capes.myCapesHint"] = ("Wähle ein Cape aus oder lösche es", "Select a cape or delete it"),
        ["capes.emptyTitle"] = ("Keine Capes vorhanden", "No capes available"),
        ["capes.emptyHint"] = ("Lade dein erstes Cape hoch!", "Upload your first cape!"),
        ["capes.deleteTooltip"] = ("Cape löschen", "Delete cape"),
        // Mods page
        ["mods.title"] = ("Mods", "Mods"),
        ["mods.subtitlePrefix"] = ("Alle Mods sind im Spiel mit ", "All mods can be configured in-game with "),
        ["mods.subtitleSuffix"] = (" konfigurierbar", ""),
        ["mods.implemented"] = ("Implementiert", "Implemented"),
        ["mods.active"] = ("AKTIV", "ACTIVE"),
        ["mods.fps.name"] = ("FPS", "FPS"), ["mods.fps.desc"] = ("Zeigt die aktuelle FPS-Anzahl an", "Shows the current FPS"),
        ["mods.hitboxes.name"] = ("Hitboxen", "Hitboxes"), ["mods.hitboxes.desc"] = ("Zeigt die Hitboxen aller Entities an", "Shows hitboxes of all entities"),
        ["mods.autoSprint.name"] = ("Auto Sprint", "Auto Sprint"), ["mods.autoSprint.desc"] = ("Automatisches Sprinten beim Laufen", "Automatically sprints while moving"),
        ["mods.ping.name"] = ("Ping", "Ping"), ["mods.ping.desc"] = ("Zeigt deinen Ping zum Server an", "Shows your ping to the server"),
        ["mods.cps.name"] = ("CPS", "CPS"), ["mods.cps.desc"] = ("Zeigt Clicks pro Sekunde an", "Shows clicks per second"),
        ["mods.blockOverlay.name"] = ("Block Overlay", "Block Overlay"), ["mods.blockOverlay.desc"] = ("Hebt den angeschauten Block hervor", "Highlights the block you are looking at"),
        ["mods.cape.name"] = ("Cape", "Cape"), ["mods.cape.desc"] = ("Zeigt dein EliteClient Cape an", "Shows your EliteClient cape"),
        ["mods.crosshair.name"] = ("Crosshair", "Crosshair"), ["mods.crosshair.desc"] = ("Anpassbares Fadenkreuz (Typ, Farbe, Größe, Umrandung)", "Customizable crosshair (type, color, size, outline)"),
        ["mods.pearlLine.name"] = ("Pearl Line", "Pearl Line"), ["mods.pearlLine.desc"] = ("Zeigt die Flugbahn von Enderperlen", "Shows the trajectory of ender pearls"),
        ["mods.keystrokes.name"] = ("Keystrokes", "Keystrokes"), ["mods.keystrokes.desc"] = ("Zeigt gedrückte Tasten (WASD/Maus/Space)", "Shows pressed keys (WASD/mouse/space)"),
        ["mods.coordinates.name"] = ("Coordinates", "Coordinates"), ["mods.coordinates.desc"] = ("Zeigt Position, Blickrichtung und Uhrzeit", "Shows position, direction and time"),
        ["mods.armorHud.name"] = ("Armor HUD", "Armor HUD"), ["mods.armorHud.desc"] = ("Zeigt Rüstungs-Haltbarkeit an", "Shows armor durability"),
        ["mods.reach.name"] = ("Reach", "Reach"), ["mods.reach.desc"] = ("Zeigt Reichweite beim Treffen von Gegnern", "Shows hit reach against opponents"),
        ["mods.combo.name"] = ("Combo", "Combo"), ["mods.combo.desc"] = ("PvP Combo-Counter", "PvP combo counter"),
        ["mods.sprintToggle.name"] = ("Sprint Toggle", "Sprint Toggle"), ["mods.sprintToggle.desc"] = ("Permanent-Sprint auf Tastendruck", "Toggle permanent sprint with a key press"),
        ["mods.fastBridge.name"] = ("Fast Bridge", "Fast Bridge"), ["mods.fastBridge.desc"] = ("Automatisches Sneaken beim schnellen Bridgen", "Automatically sneaks while fast bridging"),
        // Settings page
        ["settings.title"] = ("Einstellungen", "Settings"),
        ["settings.subtitle"] = ("Konfiguriere deinen Client", "Configure your client"),
        ["settings.general"] = ("Allgemein", "General"),
        ["settings.language"] = ("Sprache", "Language"), ["settings.languageHint"] = ("Wähle deine bevorzugte Sprache", "Choose your preferred language"),
        ["settings.languageGerman"] = ("Deutsch", "German"), ["settings.languageEnglish"] = ("Englisch", "English"),
        ["settings.ram"] = ("RAM Zuweisung", "RAM Allocation"), ["settings.ramHint"] = ("Wie viel Arbeitsspeicher Minecraft nutzen darf", "How much memory Minecraft may use"),
        ["settings.java"] = ("Java", "Java"),
        ["settings.javaStatus"] = ("Java Status", "Java Status"), ["settings.redetectJava"] = ("Erneut suchen", "Detect again"),
        ["settings.importExport"] = ("Import / Export", "Import / Export"),
        ["settings.share"] = ("Settings teilen", "Share settings"), ["settings.shareHint"] = ("Exportiere als JSON oder importiere von einem Freund", "Export as JSON or import from a friend"),
        ["settings.export"] = ("Exportieren", "Export"), ["settings.import"] = ("Importieren", "Import"),
        ["settings.save"] = ("Einstellungen speichern", "Save settings"), ["settings.saved"] = ("Gespeichert!", "Saved!"),
        ["status.saved"] = ("Gespeichert!", "Saved!"),
        ["status.exported"] = ("Exportiert", "Exported"), ["status.exportFailed"] = ("Export fehlgeschlagen", "Export failed"),
        ["status.imported"] = ("Importiert.", "Imported."), ["status.importFailed"] = ("Import fehlgeschlagen", "Import failed"),
        // Java status
        ["java.searching"] = ("Java wird gesucht...", "Searching for Java..."),
        ["java.searchingShort"] = ("Suche...", "Searching..."),
        ["java.notFound"] = ("Java nicht gefunden", "Java not found"),
    };

    /// <summary>
    /// Looks up the key in the table, which uses the default case-sensitive string comparison. It
    /// returns the English text when the language is "en" and the German text otherwise. An unknown
    /// key comes back as itself, so this["nav.foo"] shows "nav.foo" in the UI instead of throwing.
    /// Texts such as "play.auth.loggedInAs" keep their {0} placeholder, and callers must pass them
    /// to string.Format themselves.
    /// </summary>
    public string this[string key] =>
        _translations.TryGetValue(key, out var value) ? (_language == "en" ? value.En : value.De) : key;

    private LocalizationService()
    {
        // The culture is applied here because calling SetLanguage("en") now would return early
        // without touching the culture.
        ApplyCulture(_language);
    }

    /// <summary>
    /// Accepts any string, including null, and maps it through Normalize: "DE" becomes "de", while
    /// "fr", "" or null become "en".
    /// </summary>
    public void SetLanguage(string language)
    {
        var normalized = Normalize(language);
        // Switching to the language already active does nothing and raises no events, so repeated
        // calls from a settings page do not cause needless refreshes.
        if (normalized == _language) return;
        _language = normalized;
        // The culture is applied before any event fires, so handlers that format numbers or dates
        // already see the new culture.
        ApplyCulture(_language);
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Language)));
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
        // Raised after both PropertyChanged notifications, for code that reads texts directly
        // instead of through bindings.
        LanguageChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The comparison ignores case and is null-safe. Only an exact "de" in any casing selects
    /// German; every other value, including "de-DE" or " de", falls back to "en".
    /// </summary>
    private static string Normalize(string? language)
        => string.Equals(language, "de", StringComparison.OrdinalIgnoreCase) ? "de" : "en";

    /// <summary>
    /// Sets the formatting culture and the UI culture both for the calling thread and as the
    /// default for threads that have not set their own culture.
    /// </summary>
    private static void ApplyCulture(string language)
    {
        // Maps the two-letter language code to a specific culture. Any value other than "en" gets
        // de-DE, which matches the indexer's choice of the German text.
        var culture = CultureInfo.GetCultureInfo(language == "en" ? "en-US" : "de-DE");
        CultureInfo.CurrentCulture = culture;
        CultureInfo.CurrentUICulture = culture;
        // Without the default-thread settings, work started on new threads could keep formatting
        // with the culture that was in effect before the switch.
        CultureInfo.DefaultThreadCurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentUICulture = culture;
    }
}
