/*
 * Loads flag images from a folder into numbered atlas elements and swaps Rain World rainbows for
 * single flag sprites drawn with a custom shader. Mod init registers the options page, loads the
 * flags and the shader, and installs the hooks; a static guard stops the setup from running again
 * after it succeeds. UpdateValidFlags turns the saved disabled list into a pool of flag indexes,
 * and rainbow sprite creation draws a flag from that pool. Room loading adds extra always-shown
 * rainbows on floor tiles in numbers set by the spawn intensity. Except at the replace-only
 * intensity, rainbows not marked always-shown are destroyed.
 */
using BepInEx;
using Menu.Remix;
using RWCustom;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;


namespace PrideRainbows
{
    [BepInPlugin("Solvifen.PrideRainbows", "Pride Flag Rainbows", "1.2.0")]
    public class Plugin : BaseUnityPlugin
    {
        private OptionsMenu OptionsMenu;
        private static bool IsInit = false;

        /// <summary>
        /// FlagNames[i] pairs with atlas element PrideRainbows_Flag_{i}; LoadFlags renumbers both.
        /// </summary>
        public static List<string> FlagNames = [];
        /// <summary>
        /// Indexes into FlagNames of the flags that are not in the disabled list; rainbows pick
        /// only from these.
        /// </summary>
        private static List<int> ValidFlagIndexes = [];
        public static int TotalFlagCount { get; private set; } = 0;

        /// <summary>
        /// Goes two levels up from the assembly file: a DLL at mod/sub/file.dll gives
        /// mod/assets/flags.
        /// </summary>
        public static readonly string FlagsPath = Path.Combine(Directory.GetParent(Assembly.GetExecutingAssembly().Location).Parent.FullName, "assets", "flags");

        public void OnEnable()
        {
            On.RainWorld.OnModsInit += RainWorld_OnModsInit;
        }

        private void RainWorld_OnModsInit(On.RainWorld.orig_OnModsInit orig, RainWorld self)
        {
            orig(self);
            // The guard stays false if setup throws, so a later call tries again.
            if (IsInit) return;

            try
            {
                OptionsMenu = new OptionsMenu();
                MachineConnector.SetRegisteredOI("Solvifen.PrideRainbows", OptionsMenu);

                LoadFlags();
                LoadShaders(self);

                On.Rainbow.InitiateSprites += Rainbow_InitiateSprites;
                On.Rainbow.Update += Rainbow_Update;
                On.Room.Loaded += Room_Loaded;

                On.OptionInterface._SaveConfigFile += OptionsMenu._SaveConfigFileHook;
                On.OptionInterface._LoadConfigFile += OptionsMenu._LoadConfigFileHook;
                On.Menu.Remix.ConfigContainer.HasConfigChanged += ConfigContainer_HasConfigChanged;

                IsInit = true;
            }
            catch (Exception e)
            {
                Logger.LogError(e);
            }
        }

        public static void LoadFlags()
        {
            // Unloads the previous load's atlases by their old indexes before the count is reset.
            for (int i = 0; i < TotalFlagCount; i++)
            {
                Futile.atlasManager.UnloadAtlas($"PrideRainbows_Flag_{i}");
            }

            TotalFlagCount = 0;
            FlagNames = [];
            foreach (string path in Directory.GetFiles(FlagsPath))
            {
                Texture2D texture = new(64, 64);
                // Files that fail to decode as images are skipped and their texture freed without
                // using up an index, so the indexes stay contiguous.
                if (!texture.LoadImage(File.ReadAllBytes(path)))
                {
                    Destroy(texture);
                    continue;
                }
                Futile.atlasManager.LoadAtlasFromTexture($"PrideRainbows_Flag_{TotalFlagCount}", texture, true);
                TotalFlagCount++;
                // The name is the file name without its extension, so two files that differ only
                // in extension share a name and are disabled together.
                FlagNames.Add(Path.GetFileNameWithoutExtension(path));
            }
        }

        public static void UpdateValidFlags(string saveData)
        {
            ValidFlagIndexes = [];
            for (int i = 0; i < TotalFlagCount; i++)
            {
                // Uses the same newline-delimited test as the options page: "\nBi\nTrans\n"
                // contains "\nTrans\n", so Trans is left out.
                if (!("\n" + saveData).Contains("\n" + FlagNames[i] + "\n"))
                {
                    ValidFlagIndexes.Add(i);
                }
            }
        }

        private void LoadShaders(RainWorld rainWorld)
        {
            AssetBundle assetBundle = AssetBundle.LoadFromFile(AssetManager.ResolveFilePath("assets/priderainbows"));
            rainWorld.Shaders["PrideRainbow"] = FShader.CreateShader("PrideRainbow", assetBundle.LoadAsset<Shader>("Assets/PrideRainbow.shader"));
        }

        private void Rainbow_InitiateSprites(On.Rainbow.orig_InitiateSprites orig, Rainbow self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
        {
            // Seeded from the room name and the rainbow's position, so within a run a given
            // rainbow gets the same flag each time its sprites are created.
            System.Random rng = new(self.room.abstractRoom.name.GetHashCode() + self.pos.GetHashCode());
            // With an empty pool this returns 0, and the next check handles the empty case before
            // indexing.
            int flagIndex = rng.Next(0, ValidFlagIndexes.Count);

            // A flag file named Normal Rainbow chooses the game's own rainbow drawing.
            if (ValidFlagIndexes.Count == 0 || FlagNames[ValidFlagIndexes[flagIndex]] == "Normal Rainbow")
            {
                orig(self, sLeaser, rCam);
                return;
            }

            // Replaces the sprite array with a single flag sprite shaded by the mod's shader.
            sLeaser.sprites = new FSprite[1];
            sLeaser.sprites[0] = new CustomFSprite($"PrideRainbows_Flag_{ValidFlagIndexes[flagIndex]}");
            sLeaser.sprites[0].shader = rCam.game.rainWorld.Shaders["PrideRainbow"];
            self.AddToContainer(sLeaser, rCam, null);
        }

        private void Rainbow_Update(On.Rainbow.orig_Update orig, Rainbow self, bool eu)
        {
            if (OptionsMenu.SpawnIntensity.Value != "Only replace normal rainbows")
            {
                // Rainbows that Room_Loaded adds set alwaysShow, so they survive this check.
                if (!self.alwaysShow) self.Destroy();
            }
            orig(self, eu);
        }

        private void Room_Loaded(On.Room.orig_Loaded orig, Room self)
        {
            orig(self);

            if (ValidFlagIndexes.Count == 0) return;
            if (OptionsMenu.SpawnIntensity.Value == "Only replace normal rainbows") return;

            if (self.game != null && !self.abstractRoom.gate && !self.abstractRoom.shelter)
            {
                List<IntVector2> placePositions = new();

                for (int x = 0; x < self.TileWidth; x++)
                {
                    for (int y = 0; y < self.TileHeight - 1; y++)
                    {
                        // A candidate is a non-solid tile resting on a solid one, above the room's
                        // default water level.
                        if (self.GetTile(x, y).Terrain != Room.Tile.TerrainType.Solid &&
                            self.GetTile(x, y - 1).Terrain == Room.Tile.TerrainType.Solid &&
                            y > self.defaultWaterLevel)
                        {
                            placePositions.Add(new IntVector2(x, y));
                        }
                    }
                }

                if (placePositions.Count == 0) return;

                int minExtras = 0;
                int maxExtras = 2;

                if (OptionsMenu.SpawnIntensity.Value == "Medium")
                {
                    maxExtras = (int)Math.Ceiling(Math.Pow(self.cameraPositions.Length, 0.5)) + 1;
                }
                else if (OptionsMenu.SpawnIntensity.Value == "High")
                {
                    minExtras = 1;
                    maxExtras = self.cameraPositions.Length + 2;
                }
                else if (OptionsMenu.SpawnIntensity.Value == "Pride blast")
                {
                    minExtras = self.cameraPositions.Length * 2;
                    maxExtras = (self.cameraPositions.Length * 3) + 2;
                }

                // Range excludes its upper bound. With 4 camera positions: Low gives 0..1, Medium
                // ceil(sqrt 4) + 1 = 3 gives 0..2, High gives 1..5, and Pride blast gives 8..13.
                int numExtras = UnityEngine.Random.Range(minExtras, maxExtras);

                // Rooms with fewer than ten candidate tiles get exactly one rainbow, even when the
                // drawn count was zero.
                if (placePositions.Count < 10)
                    numExtras = 1;

                for (int i = 0; i < numExtras; i++)
                {
                    PlacedObject placedObject = new(PlacedObject.Type.Rainbow, null);
                    // Placed up to 100 units below the centre of a randomly chosen candidate tile;
                    // a tile can be picked more than once.
                    placedObject.pos = self.MiddleOfTile(placePositions[UnityEngine.Random.Range(0, placePositions.Count)]) - new Vector2(0f, UnityEngine.Random.Range(0f, 100f));

                    Rainbow.RainbowData rainbowData = placedObject.data as Rainbow.RainbowData;
                    rainbowData.handlePos = new Vector2(0, UnityEngine.Random.Range(200f, 400f));
                    for (int j = 0; j < 4; j++)
                    {
                        rainbowData.fades[j] = UnityEngine.Random.Range(0.5f, 0.9f);
                    }
                    rainbowData.fades[4] = 0.75f;

                    // Recorded in the room settings and also added live as a Rainbow with
                    // alwaysShow set.
                    self.roomSettings.placedObjects.Add(placedObject);
                    self.AddObject(new Rainbow(self, placedObject) { alwaysShow = true });
                }
            }
        }

        private bool ConfigContainer_HasConfigChanged(On.Menu.Remix.ConfigContainer.orig_HasConfigChanged orig)
        {
            // Flag toggles edit a plain string rather than a bound UI element, so HasChanged is
            // checked together with the undo history to let the menu see them.
            if (ConfigContainer.ActiveInterface is OptionsMenu optionsMenu)
                return optionsMenu.HasChanged || ConfigContainer.instance._history.Count > 0;
            else
                return orig();
        }
    }
}
