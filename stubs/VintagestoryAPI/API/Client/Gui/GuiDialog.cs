// Stand-in for the game's dialog classes (not the game): a dialog opens and closes and shows its SingleComposer.
using System;

namespace Vintagestory.API.Client
{
    public abstract class GuiDialog : IDisposable
    {
        protected ICoreClientAPI capi;
        private bool opened;

        public GuiDialog(ICoreClientAPI capi)
        {
            this.capi = capi;
        }

        public abstract string ToggleKeyCombinationCode { get; }

        public virtual GuiComposer SingleComposer { get; set; }

        public virtual bool IsOpened()
        {
            return opened;
        }

        public virtual bool TryOpen()
        {
            if (!opened)
            {
                opened = true;
                capi.Gui.OpenedGuis.Add(this);
                OnGuiOpened();
            }
            return true;
        }

        public virtual bool TryClose()
        {
            if (opened)
            {
                opened = false;
                capi.Gui.OpenedGuis.Remove(this);
                OnGuiClosed();
            }
            return true;
        }

        public virtual void OnGuiOpened()
        {
        }

        public virtual void OnGuiClosed()
        {
        }

        public virtual void Dispose()
        {
        }
    }

    /// <summary>A dialog drawn on the HUD.</summary>
    public abstract class HudElement : GuiDialog
    {
        public HudElement(ICoreClientAPI capi) : base(capi)
        {
        }
    }
}
