// Stand-in for the Vintage Story API (not the game): hotkeys that mods register, with their key combinations and handlers.
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    /// <summary>Key codes as the game numbers them; mods cast their saved numbers to it.</summary>
    public enum GlKeys
    {
    }

    public enum HotkeyType
    {
        CharacterControls,
        GUIOrOtherControls
    }

    public class KeyCombination
    {
        public int KeyCode;
        public bool Alt;
        public bool Ctrl;
        public bool Shift;

        public bool Matches(int keyCode, bool alt, bool ctrl, bool shift) => KeyCode == keyCode && Alt == alt && Ctrl == ctrl && Shift == shift;
    }

    public class HotKey
    {
        public string Code;
        public string Name;
        public HotkeyType KeyCombinationType;
        public KeyCombination DefaultMapping;
        /// <summary>The combination that triggers it now (the player can rebind it).</summary>
        public KeyCombination CurrentMapping;
        public ActionConsumable<KeyCombination> Handler;
    }

    public interface IInputAPI
    {
        void RegisterHotKey(string hotkeyCode, string name, GlKeys key, HotkeyType type = HotkeyType.CharacterControls, bool altPressed = false, bool ctrlPressed = false, bool shiftPressed = false);
        void SetHotKeyHandler(string hotkeyCode, ActionConsumable<KeyCombination> handler);
        HotKey GetHotKeyByCode(string toggleKeyCombinationCode);
    }
}

namespace Vintagestory.API.Common
{
    public delegate bool ActionConsumable<T>(T t1);

    public delegate bool ActionConsumable<T1, T2>(T1 t1, T2 t2);
}
