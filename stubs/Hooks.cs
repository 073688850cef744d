// Stand-in for the hook generator's namespace On: for each hooked member, its orig_ and hook_
// delegate types and a field that the mod adds its hook to with +=. The member runs the chain
// built from the hooks added so far: the newest hook first, each handed the rest of the chain as
// orig, the member's own body last.
using System;

namespace On
{
    internal static class HookChain
    {
        public static T Build<T, THook>(THook hooks, T body, Func<THook, T, T> wrap) where THook : Delegate
        {
            foreach (THook hook in hooks?.GetInvocationList() ?? [])
            {
                body = wrap(hook, body);
            }
            return body;
        }
    }

    public static class RainWorld
    {
        public delegate void orig_OnModsInit(global::RainWorld self);
        public delegate void hook_OnModsInit(orig_OnModsInit orig, global::RainWorld self);
        /// <summary>
        /// In this stub this is a plain public static field, whereas the hook generator makes such
        /// members events. Code outside can therefore read it, count its delegates, or overwrite
        /// the whole chain with =.
        /// </summary>
        public static hook_OnModsInit OnModsInit;

        internal static orig_OnModsInit ChainOnModsInit(orig_OnModsInit body) => HookChain.Build(OnModsInit, body, (h, o) => s => h(o, s));
    }

    public static class Rainbow
    {
        public delegate void orig_InitiateSprites(global::Rainbow self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam);
        public delegate void hook_InitiateSprites(orig_InitiateSprites orig, global::Rainbow self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam);
        public delegate void orig_Update(global::Rainbow self, bool eu);
        public delegate void hook_Update(orig_Update orig, global::Rainbow self, bool eu);
        public static hook_InitiateSprites InitiateSprites;
        public static hook_Update Update;

        internal static orig_InitiateSprites ChainInitiateSprites(orig_InitiateSprites body) => HookChain.Build(InitiateSprites, body, (h, o) => (s, l, c) => h(o, s, l, c));
        internal static orig_Update ChainUpdate(orig_Update body) => HookChain.Build(Update, body, (h, o) => (s, eu) => h(o, s, eu));
    }

    public static class Room
    {
        public delegate void orig_Loaded(global::Room self);
        public delegate void hook_Loaded(orig_Loaded orig, global::Room self);
        public static hook_Loaded Loaded;

        internal static orig_Loaded ChainLoaded(orig_Loaded body) => HookChain.Build(Loaded, body, (h, o) => s => h(o, s));
    }

    public static class OptionInterface
    {
        public delegate void orig__SaveConfigFile(global::OptionInterface self);
        public delegate void hook__SaveConfigFile(orig__SaveConfigFile orig, global::OptionInterface self);
        public delegate void orig__LoadConfigFile(global::OptionInterface self);
        public delegate void hook__LoadConfigFile(orig__LoadConfigFile orig, global::OptionInterface self);
        public static hook__SaveConfigFile _SaveConfigFile;
        public static hook__LoadConfigFile _LoadConfigFile;

        internal static orig__SaveConfigFile Chain_SaveConfigFile(orig__SaveConfigFile body) => HookChain.Build(_SaveConfigFile, body, (h, o) => s => h(o, s));
        internal static orig__LoadConfigFile Chain_LoadConfigFile(orig__LoadConfigFile body) => HookChain.Build(_LoadConfigFile, body, (h, o) => s => h(o, s));
    }
}

namespace On.Menu.Remix
{
    public static class ConfigContainer
    {
        public delegate bool orig_HasConfigChanged();
        public delegate bool hook_HasConfigChanged(orig_HasConfigChanged orig);
        public static hook_HasConfigChanged HasConfigChanged;

        internal static orig_HasConfigChanged ChainHasConfigChanged(orig_HasConfigChanged body) => HookChain.Build(HasConfigChanged, body, (h, o) => () => h(o));
    }
}
