/*
 * Serves as the base for controllers that keep a hotkey in their own mod data file. Subclasses
 * supply a default binding, load it at startup and later save the live mapping.
 */
using SharedLibrary;
using Vintagestory.API.Client;

namespace hudclock.src.busineslogic {
    public abstract class AbstractLoadSaveKeybinding {
        

        protected abstract KeyBindSave DefaultKeyBinding();

        protected void AssignBinding(KeyBindSave keyBindSave, int keyCode, bool useAlt, bool useCtrl, bool useShift) {
            keyBindSave.KeyCode = keyCode;
            keyBindSave.UseAlt = useAlt;
            keyBindSave.UseCtrl = useCtrl;
            keyBindSave.UseShift = useShift;
        }

        protected KeyBindSave LoadOrCreateKeyBinding(ICoreClientAPI clientApi, string fileName, string modId) {
            KeyBindSave keyBindSave = clientApi.LoadOrCreateModDataFile<KeyBindSave>(fileName, modId);

            // A key code of 0 counts as no binding, as in a newly created file, so the subclass
            // default replaces it and is written back at once.
            if (keyBindSave.KeyCode == 0) {
                keyBindSave = DefaultKeyBinding();
                clientApi.SaveModDataFile(fileName, keyBindSave, modId);

            }

            return keyBindSave;
        }

        protected void SaveKeyBindingToFile(ICoreClientAPI clientApi, KeyCombination keyCombination, string fileName, string modId) {
            var keyBindSave = new KeyBindSave();
            // The live combination's key and its three modifiers are copied into a new save object
            // before the write.
            this.AssignBinding(keyBindSave, keyCombination.KeyCode, keyCombination.Alt, keyCombination.Ctrl, keyCombination.Shift);
            clientApi.SaveModDataFile(fileName, keyBindSave, modId);

        }
    }
}
