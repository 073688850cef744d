// Drives the mod as the game and its loader do, on the stand-ins in stubs/. The mod is loaded once,
// with its flags in the folder that Plugin.FlagsPath names for this build.
using Menu.Remix;
using Menu.Remix.MixedUI;
using PrideRainbows;
using UnityEngine;
using Xunit;

public class ModTests
{
    private static readonly string Flags = Plugin.FlagsPath;
    private static readonly RainWorld Game = new();
    /// <summary>
    /// This holds the error output of the first, failing init, with the number of Room.Loaded hooks
    /// appended after it.
    /// </summary>
    private static readonly string FailedInitLog;
    private static readonly OptionsMenu Menu;

    /// <summary>
    /// Every test shares this setup. It makes a clean flags folder holding four image copies and
    /// one non-image file, then runs OnModsInit once without the asset bundle file and twice with
    /// it.
    /// </summary>
    static ModTests()
    {
        // The mod folder is taken as the grandparent of the flags folder.
        AssetManager.ModFolder = Path.GetDirectoryName(Path.GetDirectoryName(Flags));
        Directory.CreateDirectory(Flags);
        // Files from an earlier run are deleted, so only the files added below exist.
        Array.ForEach(Directory.GetFiles(Flags), File.Delete);
        // Without this file AssetBundle.LoadFromFile returns null, which makes the first init
        // fail.
        File.Delete(AssetManager.ResolveFilePath("assets/priderainbows"));
        Array.ForEach(["Normal Rainbow", "Pride", "Trans", "Bi"], AddFlag);
        File.WriteAllText(Flags + "/notes.txt", "not an image");

        new Plugin().OnEnable();
        StringWriter log = new();
        // Console.SetError routes the plugin logger, which writes to Console.Error, into log. It
        // is never switched back.
        Console.SetError(log);
        Game.OnModsInit();
        FailedInitLog = log + $"hooks: {On.Room.Loaded?.GetInvocationList().Length ?? 0}";
        File.WriteAllText(AssetManager.ResolveFilePath("assets/priderainbows"), "");
        // These two extra calls let a test check that repeated inits add each hook only once.
        Game.OnModsInit();
        Game.OnModsInit();
        // The cast throws if the registered page is not an OptionsMenu.
        Menu = (OptionsMenu)MachineConnector.registeredOIs["Solvifen.PrideRainbows"];
        // Saved values are loaded before Initialize builds the page from them.
        Menu._LoadConfigFile();
        ConfigContainer.ActiveInterface = Menu;
        Menu.Initialize();
    }

    /// <summary>
    /// Every flag is a copy of the same image, four folders above the test output. The true
    /// argument overwrites an existing file.
    /// </summary>
    private static void AddFlag(string name) => File.Copy(AppContext.BaseDirectory + "../../../../assets/flags/Pride.png", $"{Flags}/{name}.png", true);

    private static PrideFlagButton[] FlagButtons() => [.. Menu.Tabs[0].items.OfType<PrideFlagButton>()];

    /// <summary>
    /// First throws when no button matches, which fails the test.
    /// </summary>
    private static void Click(string text) => Menu.Tabs[0].items.OfType<OpSimpleButton>().First(b => b._text == text || (b as OpSimpleImageButton)?.sprite.element == text).Click();

    // Leaves only these flags enabled and saves, as applying the page does.
    private static void Enable(params string[] flags)
    {
        // All flags are turned off first, then each named flag's button is clicked once to toggle
        // it back on.
        Click("DISABLE ALL");
        Array.ForEach(flags, Click);
        Menu._SaveConfigFile();
    }

    // Loads the room, updates its objects, drops the removed ones and draws the rainbows left.
    private static List<(Rainbow Rainbow, FSprite Sprite)> LoadRoom(string text)
    {
        File.WriteAllText("Room.txt", text);
        RainWorldGame game = new() { rainWorld = Game };
        Room room = Room.FromFile(game, "Room.txt");
        room.Loaded();
        room.updateList.ForEach(obj => obj.Update(false));
        // Rainbow's own Update body does nothing, so any rainbow removed here was destroyed by a
        // hook.
        room.updateList.RemoveAll(obj => obj.slatedForDeletion);
        // One leaser is shared. Each InitiateSprites call replaces its sprites, so sprites[0] is
        // read straight after each call.
        RoomCamera.SpriteLeaser sLeaser = new();
        return [.. room.updateList.OfType<Rainbow>().Select(rainbow =>
        {
            rainbow.InitiateSprites(sLeaser, new RoomCamera(game));
            return (rainbow, sLeaser.sprites[0]);
        })];
    }

    [Fact]
    public void LoadingTheModRegistersItsPageAndHooksOnceAfterAFailedInit()
    {
        // The first init must have logged a NullReferenceException and left no Room.Loaded hook.
        // The (.|\n)* part lets the match span several lines.
        Assert.Matches("NullReferenceException(.|\n)*hooks: 0$", FailedInitLog);
        Assert.Equal("PrideRainbow", Game.Shaders["PrideRainbow"].name);
        Delegate[] hooks = [On.RainWorld.OnModsInit, On.Rainbow.InitiateSprites, On.Rainbow.Update, On.Room.Loaded, On.OptionInterface._SaveConfigFile, On.OptionInterface._LoadConfigFile, On.Menu.Remix.ConfigContainer.HasConfigChanged];
        // After three inits each hook field must hold exactly one delegate. A field that is still
        // null throws here and fails the test.
        Assert.All(hooks, hook => Assert.Single(hook.GetInvocationList()));
    }

    [Fact]
    public void LoadingFlagsGivesEachImageAnAtlasSkipsOtherFilesAndUnloadsOnReload()
    {
        Plugin.LoadFlags();
        // Names come from the image file names, and notes.txt is not among them.
        Assert.Equal(["Bi", "Normal Rainbow", "Pride", "Trans"], Plugin.FlagNames.Order());
        // Atlases are numbered from 0, so four flags use indices 0 to 3 and there is no 4.
        Assert.True(Futile.atlasManager.DoesContainElementWithName("PrideRainbows_Flag_3"));
        Assert.False(Futile.atlasManager.DoesContainElementWithName("PrideRainbows_Flag_4"));

        // With Bi deleted, the reload counts three flags and unloads atlas 3. Bi is restored
        // before the asserts, and the last LoadFlags brings back four flags for the other tests.
        File.Delete(Flags + "/Bi.png");
        Plugin.LoadFlags();
        AddFlag("Bi");
        Assert.Equal(3, Plugin.TotalFlagCount);
        Assert.False(Futile.atlasManager.DoesContainElementWithName("PrideRainbows_Flag_3"));
        Plugin.LoadFlags();
    }

    [Fact]
    public void RainbowsAreDrawnAsEnabledFlagsOrAsTheGamesOwn()
    {
        Menu.SpawnIntensity.Value = "Only replace normal rainbows";
        // The rows hold six R tiles over a solid floor. At the replace-only setting this gives
        // exactly six rainbows.
        string room = "0 -1\n.R..R.R.\n.R.R..R.\n########";
        Enable("Pride", "Trans");
        var drawn = LoadRoom(room);
        Assert.Equal(6, drawn.Count);
        // The third underscore-separated part of the element is the index into FlagNames; for
        // example, PrideRainbows_Flag_2 gives 2.
        Assert.All(drawn, d => Assert.Contains(Plugin.FlagNames[int.Parse(d.Sprite.element.Split('_')[2])], new[] { "Pride", "Trans" }));
        Assert.All(drawn, d => Assert.Same(Game.Shaders["PrideRainbow"], d.Sprite.shader));
        // A second load must give the same flags in the same order.
        Assert.Equal(drawn.Select(d => d.Sprite.element), LoadRoom(room).Select(d => d.Sprite.element));

        Enable("Normal Rainbow");
        // With only Normal Rainbow enabled, or with no flag enabled, every rainbow keeps the
        // game's Futile_White sprite.
        Assert.All(LoadRoom(room), d => Assert.Equal("Futile_White", d.Sprite.element));
        Enable();
        Assert.All(LoadRoom(room), d => Assert.Equal("Futile_White", d.Sprite.element));
    }

    [Fact]
    public void RoomsGetExtraRainbowsByIntensity()
    {
        Enable("Pride");
        // The floor has 12 '#'. Replace turns the first 7 into air and leaves 5 '#', because the
        // remaining 5 are too few for a second match.
        string wide = "\n............\n.R..........\n############", narrow = wide.Replace("#######", ".......");
        // Each case lists an intensity, a room and the allowed range of rainbow counts. Water
        // level 1, a gate or a shelter must give none.
        foreach ((string intensity, string room, int min, int max) in new[] { ("Low", "2 -1" + wide, 0, 1), ("Medium", "2 -1" + wide, 0, 2), ("High", "2 -1" + wide, 1, 3), ("Pride blast", "2 -1" + wide, 4, 7), ("Low", "2 -1" + narrow, 1, 1), ("High", "2 1" + wide, 0, 0), ("High", "2 -1 gate" + wide, 0, 0), ("High", "2 -1 shelter" + wide, 0, 0) })
        {
            Menu.SpawnIntensity.Value = intensity;
            // Spawning is random, so each case is loaded 30 times.
            for (int i = 0; i < 30; i++)
            {
                var rainbows = LoadRoom(room);
                // Every rainbow left must have been spawned by the mod, so the placed R never
                // survives at these intensities.
                Assert.All(rainbows, d => Assert.True(d.Rainbow.alwaysShow));
                Assert.InRange(rainbows.Count, min, max);
            }
        }
        Menu.SpawnIntensity.Value = "Only replace normal rainbows";
        // At the replace-only setting, the single rainbow left is the placed one.
        Assert.False(Assert.Single(LoadRoom("2 -1" + wide)).Rainbow.alwaysShow);
    }

    [Fact]
    public void OptionsPageTogglesFlagsInItsGridAndRefreshes()
    {
        Enable("Pride", "Trans", "Bi", "Normal Rainbow");
        Assert.Contains(Menu.Tabs[0].items, item => item is OpLabel { text: "Pride Flag Rainbows" });
        // After Enable saves, nothing is reported as changed.
        Assert.False(ConfigContainer.HasConfigChanged());

        Click("Pride");
        PrideFlagButton pride = FlagButtons().Single(button => button.FlagName == "Pride");
        pride.GrafUpdate(0f);
        // One click turns Pride off and marks the page as changed. After GrafUpdate, the flag that
        // is off shows at half alpha and white.
        Assert.Equal((true, false, 0.5f, Color.white), (ConfigContainer.HasConfigChanged(), pride.Active, pride.sprite.alpha, pride.sprite.color));
        Click("DISABLE ALL");
        Assert.All(FlagButtons(), button => Assert.False(button.Active));
        Click("ENABLE ALL");
        Assert.All(FlagButtons(), button => Assert.True(button.Active));

        AddFlag("Ace");
        // Menu_Symbol_Repeats is the refresh button. With Ace added, the grid has five buttons.
        Click("Menu_Symbol_Repeats");
        File.Delete(Flags + "/Ace.png");
        PrideFlagButton[] buttons = FlagButtons();
        // Buttons 0 and 3 are 360 apart on the row at y 125, so they step 120 across with four to
        // a row. The fifth wraps to (5, 5).
        Assert.Equal((5, new Vector2(5f, 125f), new Vector2(365f, 125f), new Vector2(5f, 5f)), (buttons.Length, buttons[0].pos, buttons[3].pos, buttons[4].pos));
        Click("Menu_Symbol_Repeats");

        // A flag file removed and refreshed without saving leaves the drawn flags in range.
        string first = Plugin.FlagNames[0];
        // Only the last flag stays enabled. The first file is then removed and the page refreshed
        // without saving, which shifts every flag index down by one.
        Enable(Plugin.FlagNames[^1]);
        File.Delete($"{Flags}/{first}.png");
        Click("Menu_Symbol_Repeats");
        AddFlag(first);
        Assert.NotEmpty(LoadRoom("0 -1\n..\n.R\n##"));
        Click("Menu_Symbol_Repeats");
    }

    [Fact]
    public void OpenFolderStartsExplorerOnTheFlagsFolder()
    {
        // A shell script named explorer.exe, placed first on PATH, records its arguments. Writing
        // to .tmp and then using mv makes the .args file appear only when it is complete.
        string bin = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(bin + "/explorer.exe", "#!/bin/sh\nprintf '%s' \"$*\" > \"$0.tmp\" && mv \"$0.tmp\" \"$0.args\"\n");
        // File.SetUnixFileMode throws on Windows, so this test runs only on Unix-like systems.
        File.SetUnixFileMode(bin + "/explorer.exe", UnixFileMode.UserRead | UnixFileMode.UserExecute);
        Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
        Click("OPEN FOLDER");
        // This polls up to 100 times at 100 ms, which is about ten seconds.
        for (int i = 0; i < 100 && !File.Exists(bin + "/explorer.exe.args"); i++) Thread.Sleep(100);
        // The folder is expected with backslashes, as a Windows path.
        Assert.Equal(Flags.Replace("/", "\\"), File.ReadAllText(bin + "/explorer.exe.args"));
    }

    [Fact]
    public void SavingWritesTheChoicesLoadingReadsThemBackAndResetClears()
    {
        Enable("Pride", "Normal Rainbow");
        Menu.SpawnIntensity.Value = "High";
        Menu._SaveConfigFile();
        // These changes after the save are not saved, so the load below must undo them.
        Click("ENABLE ALL");
        Menu.SpawnIntensity.Value = "Low";

        Menu._LoadConfigFile();
        Menu.OnActivate();
        Assert.Equal(["Normal Rainbow", "Pride"], FlagButtons().Where(button => button.Active).Select(button => button.FlagName).Order());
        Assert.EndsWith("Spawn intensity: High", Menu.ValidationString());
        // Loading and reactivating must leave nothing pending.
        Assert.False(ConfigContainer.HasConfigChanged());
        // Reset brings every flag back on.
        Menu.OnConfigReset();
        Assert.All(FlagButtons(), button => Assert.True(button.Active));
    }
}
