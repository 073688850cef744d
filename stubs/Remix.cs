// Stand-in for the game's options menu library: config pages (OptionInterface) with their saved
// values (Configurable) and the menu elements that the mod's page uses. The menu screen is played by
// the host, which opens a page, clicks its items and applies the recorded changes.
using Menu.Remix;
using Menu.Remix.MixedUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public abstract class ConfigurableBase(string key, string defaultValue)
{
    public string key = key, defaultValue = defaultValue;

    public abstract string BoxedValue { get; set; }
}

public class Configurable<T>(string key, T defaultValue) : ConfigurableBase(key, defaultValue.ToString())
{
    public T Value = defaultValue;

    public override string BoxedValue { get => Value.ToString(); set => Value = (T)Convert.ChangeType(value, typeof(T)); }
}

public class OptionInterface
{
    public class ConfigHolder
    {
        public List<ConfigurableBase> configurables = [];

        public Configurable<T> Bind<T>(string key, T defaultValue)
        {
            Configurable<T> configurable = new(key, defaultValue);
            configurables.Add(configurable);
            return configurable;
        }
    }

    // Set when the page is registered under its mod's id.
    public string modID;
    public ConfigHolder config = new();
    public OpTab[] Tabs;
    // Raised by the host when the page opens and when it is reset to its defaults.
    public Action OnActivate, OnConfigReset;

    private string ConfigPath => Path.Combine("ModConfigs", modID + ".txt");

    public virtual void Initialize() { }
    public virtual string ValidationString() => ValidationString_ID();
    public string ValidationString_ID() => $"[{modID}]";

    // A line a configurable, key=value, the value escaped so that one holding newlines stays on its line.
    public void _SaveConfigFile() => On.OptionInterface.Chain_SaveConfigFile(self =>
    {
        Directory.CreateDirectory("ModConfigs");
        File.WriteAllLines(self.ConfigPath, self.config.configurables.Select(c => c.key + "=" + Uri.EscapeDataString(c.BoxedValue)));
    })(this);

    // A missing file, or a key that it lacks, leaves the value as it is.
    public void _LoadConfigFile() => On.OptionInterface.Chain_LoadConfigFile(self =>
    {
        if (!File.Exists(self.ConfigPath)) return;
        foreach (string[] line in File.ReadAllLines(self.ConfigPath).Select(l => l.Split(['='], 2)))
        {
            ConfigurableBase configurable = self.config.configurables.Find(c => c.key == line[0]);
            if (configurable != null) configurable.BoxedValue = Uri.UnescapeDataString(line[1]);
        }
    })(this);
}

namespace Menu.Remix
{
    public static class MachineConnector
    {
        public static readonly Dictionary<string, OptionInterface> registeredOIs = [];

        public static void SetRegisteredOI(string modID, OptionInterface oi)
        {
            oi.modID = modID;
            registeredOIs[modID] = oi;
        }
    }

    public class ConfigContainer
    {
        public static ConfigContainer instance = new();
        public static OptionInterface ActiveInterface;
        // The page's changes that are not applied yet.
        public List<UIconfig> _history = [];

        public static bool HasConfigChanged() => On.Menu.Remix.ConfigContainer.ChainHasConfigChanged(() => instance._history.Count > 0)();
    }
}

namespace Menu.Remix.MixedUI
{
    public class UIelement(Vector2 pos, Vector2 size)
    {
        public Vector2 pos = pos, size = size;
        public FContainer myContainer = new();
        public OpTab tab;
        public OpScrollBox scrollBox;

        public static FLabel FLabelCreate(string text, bool bigText) => new(text);

        // A tab draws its items in order, so the last is drawn in front.
        public void MoveToFront()
        {
            tab.items.Remove(this);
            tab.items.Add(this);
        }
    }

    public class OpTab(OptionInterface owner, string name)
    {
        public string name = name;
        public List<UIelement> items = [];

        public void AddItems(params UIelement[] elements)
        {
            foreach (UIelement element in elements)
            {
                element.tab = this;
                items.Add(element);
            }
        }

        public void RemoveItems(params UIelement[] elements) => items.RemoveAll(elements.Contains);
    }

    public class OpLabel(Vector2 pos, Vector2 size, string text, FLabelAlignment alignment, bool bigText) : UIelement(pos, size)
    {
        public enum LabelVAlignment { Top }

        public string text = text;
        public bool autoWrap;
        public LabelVAlignment verticalAlignment;
    }

    public class UIconfig(ConfigurableBase cfgEntry, Vector2 pos, Vector2 size) : UIelement(pos, size)
    {
        public ConfigurableBase cfgEntry = cfgEntry;
        private string _value = cfgEntry.BoxedValue;

        // A choice is held here and recorded in the history until the host applies it.
        public string value
        {
            get => _value;
            set
            {
                _value = value;
                ConfigContainer.instance._history.Add(this);
            }
        }
    }

    public class OpComboBox(Configurable<string> config, Vector2 pos, float width, string[] items) : UIconfig(config, pos, new(width, 24f))
    {
        public string[] items = items;
    }

    public class OpSimpleButton(Vector2 pos, Vector2 size, string displayText = "") : UIelement(pos, size)
    {
        public string _text = displayText;
        public FLabel _label;

        public event Action<UIelement> OnClick;

        // The host's click: every listener is signalled with the button as the trigger.
        public void Click() => OnClick?.Invoke(this);
    }

    public class OpSimpleImageButton : OpSimpleButton
    {
        public FSprite sprite;
        public bool _IsImageButton = true;
        public Color colorEdge = new(0.66f, 0.66f, 0.66f);
        public BumpBehaviour bumpBehav = new();

        public OpSimpleImageButton(Vector2 pos, Vector2 size, string fAtlasElement) : base(pos, size)
        {
            sprite = new FSprite(fAtlasElement) { x = size.x / 2f, y = size.y / 2f };
            myContainer.AddChild(sprite);
        }

        // The sprite is tinted with the button's edge colour.
        public virtual void GrafUpdate(float timeStacker) => sprite.color = bumpBehav.GetColor(colorEdge);
    }

    public class BumpBehaviour
    {
        // Nothing is hovered or held here, so a colour is given back as it is.
        public Color GetColor(Color color) => color;
    }

    public class OpScrollBox(Vector2 pos, Vector2 size, float contentSize, bool horizontal, bool hasBack, bool hasSlideBar) : UIelement(pos, size)
    {
        public float contentSize = contentSize;
        public List<UIelement> items = [];

        // Nothing is drawn here, so there is no view to scroll.
        public void ScrollToTop(bool immediate) { }

        // An item of a scroll box sits on the scroll box's tab as well.
        public void AddItems(params UIelement[] elements)
        {
            foreach (UIelement element in elements)
            {
                element.scrollBox = this;
                items.Add(element);
            }
            tab.AddItems(elements);
        }

        public static void RemoveItemsFromScrollBox(params UIelement[] elements)
        {
            foreach (UIelement element in elements)
            {
                element.scrollBox?.items.Remove(element);
            }
        }
    }
}
