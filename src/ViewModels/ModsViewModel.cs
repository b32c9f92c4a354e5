/*
 * Builds the localized list of mod cards for the launcher and rebuilds it when the language
 * changes. A static table pairs each icon with a name key and a description key. ReloadMods
 * resolves those keys through the shared localization service and assigns a new list to the
 * observable Mods property, so any bound view is notified.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using EliteClient.Launcher.Services;

namespace EliteClient.Launcher.ViewModels
{
    public record ModInfo(string Icon, string Name, string Description);

    public partial class ModsViewModel : ObservableObject
    {
        /// <summary>
        /// The generated Mods property raises change notification only when a new list is assigned,
        /// which is why ReloadMods replaces the list rather than editing it.
        /// </summary>
        [ObservableProperty]
        private List<ModInfo> _mods = new();

        public ModsViewModel()
        {
            ReloadMods();
            // Each language switch runs ReloadMods again, so the cards pick up the new strings.
            LocalizationService.Instance.LanguageChanged += (_, _) => ReloadMods();
        }

        private void ReloadMods()
        {
            var l = LocalizationService.Instance;
            Mods = ModSpecs.Select(spec => new ModInfo(spec.Icon, l[spec.NameKey], l[spec.DescKey])).ToList();
        }

        /// <summary>
        /// Cards appear in this table's order, and a new entry here adds a card at that position.
        /// </summary>
        private static readonly (string Icon, string NameKey, string DescKey)[] ModSpecs =
        {
            ("📊", "mods.fps.name", "mods.fps.desc"),
            ("📦", "mods.hitboxes.name", "mods.hitboxes.desc"),
            ("🏃", "mods.autoSprint.name", "mods.autoSprint.desc"),
            ("📡", "mods.ping.name", "mods.ping.desc"),
            ("🖱", "mods.cps.name", "mods.cps.desc"),
            ("🔲", "mods.blockOverlay.name", "mods.blockOverlay.desc"),
            ("🧣", "mods.cape.name", "mods.cape.desc"),
            ("🎯", "mods.crosshair.name", "mods.crosshair.desc"),
            ("🟣", "mods.pearlLine.name", "mods.pearlLine.desc"),
            ("⌨️", "mods.keystrokes.name", "mods.keystrokes.desc"),
            ("🗺️", "mods.coordinates.name", "mods.coordinates.desc"),
            ("🛡️", "mods.armorHud.name", "mods.armorHud.desc"),
            ("📏", "mods.reach.name", "mods.reach.desc"),
            ("⚔️", "mods.combo.name", "mods.combo.desc"),
            ("🏃‍♂️", "mods.sprintToggle.name", "mods.sprintToggle.desc"),
            ("🌊", "mods.fastBridge.name", "mods.fastBridge.desc"),
        };
    }
}
