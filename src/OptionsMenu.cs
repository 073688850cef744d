/*
 * Builds the mod's settings tab: a spawn-intensity combo box bound to a saved setting, bulk enable
 * and disable buttons, folder and refresh buttons, and a scroll box with one toggle button per
 * loaded flag. Button clicks edit a working string of disabled flag names, and HasChanged marks
 * that string as unsaved. Two static hooks on the options interface copy the string into the saved
 * setting before a save and back out after a load. Each hook then passes the saved value to
 * Plugin.UpdateValidFlags, so the game's flag pool follows the page.
 */
using Menu.Remix.MixedUI;
using UnityEngine;

namespace PrideRainbows
{
    /// <summary>
    /// Settings page for the mod. Disabled flags are kept as one string of flag names, each
    /// followed by "\n", and are tested by substring search on "\nname\n" with "\n" put in front.
    /// </summary>
    public class OptionsMenu : OptionInterface
    {
        /// <summary>
        /// Persisted copy of the disabled-flag list. RefreshFlagList reads it, and only the save
        /// hook writes it.
        /// </summary>
        private readonly Configurable<string> DisabledFlagsConfigurable;
        public readonly Configurable<string> SpawnIntensity;
        /// <summary>
        /// Working copy edited by the buttons; it can differ from the persisted value until the
        /// next save.
        /// </summary>
        private string DisabledFlags = "";
        /// <summary>
        /// Set by every flag edit and cleared on save or load. Plugin's HasConfigChanged hook reads
        /// it, because edits to this plain string are not otherwise seen as config changes.
        /// </summary>
        public bool HasChanged;

        private OpScrollBox FlagScrollBox;
        private PrideFlagButton[] PrideFlagButtons;

        public OptionsMenu()
        {
            DisabledFlagsConfigurable = config.Bind("PrideRainbows_DisbledFlags", "");
            SpawnIntensity = config.Bind("PrideRainbows_SpawnIntensity", "Medium");

            // Re-syncs each button's dimmed state with the working string whenever the page is
            // opened.
            OnActivate += () => UpdateFlagsState();
            // A reset clears the working list, which enables every flag in the UI; the saved value
            // changes only on the next save.
            OnConfigReset += () =>
            {
                DisabledFlags = "";
                UpdateFlagsState();
            };
        }

        public override string ValidationString()
        {
            return base.ValidationString_ID() + " Spawn intensity: " + SpawnIntensity.Value;
        }

        public override void Initialize()
        {
            base.Initialize();

            OpTab optionsTab = new(this, "Options");
            Tabs = [
                optionsTab,
            ];

            // Title
            optionsTab.AddItems(new OpLabel(new Vector2(50f, 515f), new Vector2(500f, 100f), "Pride Flag Rainbows", FLabelAlignment.Center, true));
            optionsTab.AddItems(new OpLabel(new Vector2(50f, 425f), new Vector2(500f, 100f), "Here you can controll which flags can apear in your world if you want only the ones you identify with to apear! You can also add in custom flags if you have your own designs! Flags should be 64x64 and only striped designs will work.", FLabelAlignment.Left, false)
            {
                autoWrap = true,
                verticalAlignment = OpLabel.LabelVAlignment.Top
            });

            // Plugin compares SpawnIntensity with these exact strings, so renaming one changes
            // behaviour. Any value other than the four it checks behaves like Low.
            OpComboBox intensitySetting = new(SpawnIntensity, new Vector2(150f, 400f), 200f, ["Only replace normal rainbows", "Low", "Medium", "High", "Pride blast"]);
            optionsTab.AddItems(intensitySetting);
            optionsTab.AddItems(new OpLabel(new Vector2(50f, 400f), new Vector2(100f, 20f), "Spawn intensity", FLabelAlignment.Left, false));

            // Disable/enable all buttons
            OpSimpleButton enableAll = new(new Vector2(50f, 310f), new Vector2(100f, 30f), "ENABLE ALL");
            optionsTab.AddItems(enableAll);
            enableAll.OnClick += _ =>
            {
                DisabledFlags = "";
                foreach (PrideFlagButton flagButton in PrideFlagButtons)
                {
                    flagButton.Active = true;
                }
                HasChanged = true;
            };

            OpSimpleButton disableAll = new(new Vector2(160f, 310f), new Vector2(100f, 30f), "DISABLE ALL");
            optionsTab.AddItems(disableAll);
            disableAll.OnClick += _ =>
            {
                // Rebuilt from scratch, so each name appears once and each is followed by a
                // newline.
                DisabledFlags = "";
                foreach (PrideFlagButton flagButton in PrideFlagButtons)
                {
                    flagButton.Active = false;
                    DisabledFlags += flagButton.FlagName + "\n";
                }
                HasChanged = true;
            };

            // Open folder button
            OpSimpleButton openFolderButton = new(new Vector2(390f, 310f), new Vector2(120f, 30f), "OPEN FOLDER");
            optionsTab.AddItems(openFolderButton);
            openFolderButton.OnClick += _ =>
            {
                // Slashes are converted to backslashes for explorer.exe; image files added to this
                // folder are picked up by the refresh button.
                System.Diagnostics.Process.Start("explorer.exe", Plugin.FlagsPath.Replace("/", "\\"));
            };

            // Refresh button
            OpSimpleImageButton refreshButton = new(new Vector2(520f, 310f), new Vector2(30f, 30f), "Menu_Symbol_Repeats");
            optionsTab.AddItems(refreshButton);
            refreshButton.OnClick += _ =>
            {
                RefreshFlagList(optionsTab);
            };

            // Flag toggling
            FlagScrollBox = new OpScrollBox(new Vector2(50f, 0f), new Vector2(500f, 300f), 300f, false, true, true);
            optionsTab.AddItems(FlagScrollBox);

            RefreshFlagList(optionsTab);

            // Brought to the front after the scroll box is added, so its opened list is drawn over
            // the flag buttons.
            intensitySetting.MoveToFront();
        }

        private void RefreshFlagList(OpTab opTab)
        {
            // Reloads every flag image from disk and renumbers the atlas elements, then rebuilds
            // the game's pool from the saved list rather than the working copy.
            Plugin.LoadFlags();
            Plugin.UpdateValidFlags(DisabledFlagsConfigurable.Value);

            // Four buttons per 120-unit row: 9 flags give ceil(2.25) = 3 rows, a content height of
            // 360.
            FlagScrollBox.contentSize = Mathf.CeilToInt(Plugin.TotalFlagCount / 4f) * 120;
            FlagScrollBox.ScrollToTop(true);

            // Old buttons are removed from both the tab and the scroll box before new ones replace
            // them; the array is null only on the first call.
            if (PrideFlagButtons != null)
            {
                opTab.RemoveItems([.. PrideFlagButtons]);
                OpScrollBox.RemoveItemsFromScrollBox([.. PrideFlagButtons]);
            }
            PrideFlagButtons = new PrideFlagButton[Plugin.TotalFlagCount];
            for (int i = 0; i < Plugin.TotalFlagCount; i++)
            {
                // Row 0 sits at the top: with a content height of 360, flag 5 (column 1, row 1)
                // lands at x = 125, y = 360 + 5 - 240 = 125. The atlas element name uses index i,
                // which matches the numbering in Plugin.LoadFlags.
                PrideFlagButton prideFlagButton = new(new Vector2((i % 4) * 120 + 5, FlagScrollBox.contentSize + 5 - ((i / 4) + 1) * 120), new Vector2(110f, 110f), Plugin.FlagNames[i], $"PrideRainbows_Flag_{i}");
                // Prefixing a newline lets the first name match too, and requiring newlines on
                // both sides stops "Bi" from matching "Bit".
                prideFlagButton.Active = !("\n" + DisabledFlags).Contains("\n" + prideFlagButton.FlagName + "\n");
                prideFlagButton.OnClick += (trigger) =>
                {
                    prideFlagButton.Active = !prideFlagButton.Active;
                    if (prideFlagButton.Active)
                    {
                        // Enabling removes the name. With DisabledFlags "A\nB\n", enabling A turns
                        // "\nA\nB\n" into "\nB\n", and Substring(1) drops the added newline to
                        // leave "B\n".
                        DisabledFlags = ("\n" + DisabledFlags).Replace("\n" + prideFlagButton.FlagName + "\n", "\n").Substring(1);
                    }
                    else if (!("\n" + DisabledFlags).Contains("\n" + prideFlagButton.FlagName + "\n"))
                    {
                        // Appends only when the name is absent, which keeps one entry per name.
                        DisabledFlags += prideFlagButton.FlagName + "\n";
                    }
                    HasChanged = true;
                };
                PrideFlagButtons[i] = prideFlagButton;
                FlagScrollBox.AddItems(prideFlagButton);
            }
        }

        private void UpdateFlagsState()
        {
            // Null until Initialize has built the buttons, so an activate or reset before that
            // only changes the string.
            if (PrideFlagButtons != null)
            {
                foreach (PrideFlagButton prideFlagButton in PrideFlagButtons)
                {
                    prideFlagButton.Active = !("\n" + DisabledFlags).Contains("\n" + prideFlagButton.FlagName + "\n");
                }
            }
        }

        /// <summary>
        /// Copies the working string into the saved setting before the original save writes it. It
        /// also updates the flag pool, so rainbows created afterwards use the new list.
        /// </summary>
        internal static void _SaveConfigFileHook(On.OptionInterface.orig__SaveConfigFile orig, OptionInterface self)
        {
            if (self is OptionsMenu optionsMenu)
            {
                optionsMenu.HasChanged = false;
                optionsMenu.DisabledFlagsConfigurable.Value = optionsMenu.DisabledFlags;
                Plugin.UpdateValidFlags(optionsMenu.DisabledFlagsConfigurable.Value);
            }
            orig(self);
        }

        internal static void _LoadConfigFileHook(On.OptionInterface.orig__LoadConfigFile orig, OptionInterface self)
        {
            // Runs the original load first, so the setting holds the file's value before it
            // replaces the working string and the flag pool.
            orig(self);
            if (self is OptionsMenu optionsMenu)
            {
                optionsMenu.HasChanged = false;
                optionsMenu.DisabledFlags = optionsMenu.DisabledFlagsConfigurable.Value;
                Plugin.UpdateValidFlags(optionsMenu.DisabledFlagsConfigurable.Value);
            }
        }
    }
}
