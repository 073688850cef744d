// Example host: plays the game's and the mod loader's part. It starts the plugins in
// <mod folder>/plugins/ (the first argument, else the repo root), then runs the commands that
// standard input gives, one a line (see the README).
using BepInEx;
using Menu.Remix;
using Menu.Remix.MixedUI;
using System.Reflection;

// Loads every DLL in the plugins folder under the mod folder, creates each class that has the
// plugin attribute and derives from the plugin base, and calls its OnEnable. It then runs the
// game's mod init on a fresh game and loads the saved config of every registered options page.
// After that it reads standard input one line at a time: the first word is the command and the
// rest is its argument. Each command works on the page that "menu" opened, held in page, or loads
// a room file. An exception from a command is printed, and the loop moves on to the next line.
string modFolder = Path.GetFullPath(args.Length > 0 ? args[0] : AppContext.BaseDirectory + "../../../..");
// This is set before any plugin runs, because ResolveFilePath joins asset paths onto it.
AssetManager.ModFolder = modFolder;
foreach (string dll in Directory.GetFiles(modFolder + "/plugins", "*.dll"))
{
    foreach (Type type in Assembly.LoadFrom(dll).GetTypes())
    {
        // A type must have both the attribute and the base class; a type with only one of them is
        // skipped.
        if (type.GetCustomAttribute<BepInPlugin>() is BepInPlugin plugin && type.IsSubclassOf(typeof(BaseUnityPlugin)))
        {
            // GetMethod with no binding flags finds only a public OnEnable. When there is none,
            // the null-conditional skips the call, so no instance is even created, yet the loaded
            // line still prints.
            type.GetMethod("OnEnable")?.Invoke(Activator.CreateInstance(type), null);
            Console.WriteLine($"Loaded plugin {plugin.GUID}: {plugin.Name} {plugin.Version}");
        }
    }
}
RainWorldGame game = new() { rainWorld = new() };
// This runs whatever OnModsInit hooks the plugins added in OnEnable. The loop below then sees the
// pages registered by that point.
game.rainWorld.OnModsInit();
foreach (OptionInterface oi in MachineConnector.registeredOIs.Values)
{
    oi._LoadConfigFile();
}
// This stays null until "menu" runs. Until then Items yields nothing, so click, intensity and
// reset find no items.
OptionInterface page = null;

string line;
while ((line = Console.ReadLine()) != null)
{
    // Split(' ', 2) keeps spaces inside the argument, so "click Normal Rainbow" gives the argument
    // "Normal Rainbow". An empty line gives the command "", which is reported as unknown.
    string[] words = line.Trim().Split(' ', 2);
    string arg = words.Length > 1 ? words[1] : "";
    Console.WriteLine("> " + line);
    try
    {
        switch (words[0])
        {
            case "menu": OpenMenu(); break;
            case "click": Click(arg); break;
            case "intensity": PickIntensity(arg); break;
            case "apply": Apply(); break;
            case "reset": Reset(); break;
            case "room": LoadRoom(arg); break;
            default: Console.WriteLine("Unknown command"); break;
        }
    }
    catch (Exception e)
    {
        Console.WriteLine("Error: " + e.Message);
    }
}

IEnumerable<UIelement> Items() => page?.Tabs.SelectMany(tab => tab.items) ?? [];

void OpenMenu()
{
    // This takes the first page in the dictionary's order. With no page registered, First throws
    // and the loop prints the error.
    page = MachineConnector.registeredOIs.Values.First();
    ConfigContainer.ActiveInterface = page;
    // The tabs are built only once, so reopening the menu keeps the existing items and their
    // pending values.
    if (page.Tabs == null) page.Initialize();
    page.OnActivate?.Invoke();
    foreach (UIelement item in Items())
    {
        (item as OpSimpleImageButton)?.GrafUpdate(0f);
        // Order matters here: OpSimpleImageButton derives from OpSimpleButton, and a labelled flag
        // must match before the plain image button case.
        Console.WriteLine("  " + item switch
        {
            OpLabel label => "label: " + label.text,
            OpComboBox combo => "spawn intensity: " + combo.value,
            OpScrollBox scrollBox => "scroll box, content height " + scrollBox.contentSize,
            OpSimpleImageButton flag when flag._label != null => $"flag {flag._text}: {(((dynamic)flag).Active ? "on" : "off")}, alpha {flag.sprite.alpha}, at {flag.pos}",
            OpSimpleImageButton button => "image button: " + button.sprite.element,
            OpSimpleButton button => "button: " + button._text,
            _ => item.GetType().Name,
        });
    }
    Console.WriteLine($"Apply enabled: {ConfigContainer.HasConfigChanged()}\nValidation string: {page.ValidationString()}");
}

void Click(string text)
{
    // A button matches by its text or, for an image button, by its sprite element name. The first
    // match wins.
    OpSimpleButton button = Items().OfType<OpSimpleButton>().FirstOrDefault(b => b._text == text || (b as OpSimpleImageButton)?.sprite.element == text);
    button?.Click();
    Console.WriteLine(button == null ? "No such item on the open page" : "Clicked " + text);
}

void PickIntensity(string value)
{
    // Setting value records the box in the change history even when that choice was already
    // selected.
    OpComboBox combo = Items().OfType<OpComboBox>().FirstOrDefault(combo => combo.items.Contains(value));
    combo?.value = value;
    Console.WriteLine(combo == null ? "No such choice on the open page" : "Spawn intensity: " + value);
}

void Apply()
{
    if (!ConfigContainer.HasConfigChanged())
    {
        Console.WriteLine("Nothing to apply");
        return;
    }
    // A box changed twice is in the history twice, and both times its current value is written.
    foreach (UIconfig item in ConfigContainer.instance._history)
    {
        item.cfgEntry.BoxedValue = item.value;
    }
    // This saves the active page, which is the page "menu" opened. Clearing the history afterwards
    // makes HasConfigChanged false again, unless a hook answers otherwise.
    ConfigContainer.ActiveInterface._SaveConfigFile();
    ConfigContainer.instance._history.Clear();
    Console.WriteLine("Applied and saved");
}

void Reset()
{
    // Each assignment also records the config in the history, so a later apply has something to
    // save.
    foreach (UIconfig item in Items().OfType<UIconfig>())
    {
        item.value = item.cfgEntry.defaultValue;
    }
    page?.OnConfigReset?.Invoke();
    Console.WriteLine("Reset to defaults");
}

void LoadRoom(string file)
{
    Room room = Room.FromFile(game, file);
    room.Loaded();
    // Each object updates once with eu false. RemoveAll then counts every object slated for
    // deletion, even though the message calls them all rainbows.
    room.updateList.ForEach(obj => obj.Update(false));
    int removed = room.updateList.RemoveAll(obj => obj.slatedForDeletion);
    Console.WriteLine($"Room {room.abstractRoom.name}: {removed} rainbows removed");
    foreach (Rainbow rainbow in room.updateList.OfType<Rainbow>())
    {
        RoomCamera.SpriteLeaser sLeaser = new();
        // Each rainbow gets a fresh leaser and camera, and sprites[0] is the first sprite its
        // InitiateSprites chain stored.
        rainbow.InitiateSprites(sLeaser, new RoomCamera(game));
        FSprite sprite = sLeaser.sprites[0];
        Console.WriteLine($"  rainbow at {rainbow.pos}, {(rainbow.alwaysShow ? "spawned by the mod" : "placed by the game")}: {sprite.element}, shader {sprite.shader?.name ?? "none"}");
    }
}
