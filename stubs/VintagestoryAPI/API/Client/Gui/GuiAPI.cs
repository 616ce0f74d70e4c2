// Stand-in for the game's client GUI manager (not the game): creates composers and keeps the opened dialogs.
using System.Collections.Generic;
using System.Linq;

namespace Vintagestory.API.Client
{
    public class GuiAPI
    {
        /// <summary>The dialogs open now, in the order they were opened.</summary>
        public List<GuiDialog> OpenedGuis { get; } = new List<GuiDialog>();

        public GuiComposer CreateCompo(string dialogName, ElementBounds bounds)
        {
            return new GuiComposer(dialogName, bounds);
        }

        public List<ElementBounds> GetDialogBoundsInArea(EnumDialogArea area)
        {
            return OpenedGuis
                .Where(dialog => dialog.SingleComposer?.Bounds?.Alignment == area)
                .Select(dialog => dialog.SingleComposer.Bounds)
                .ToList();
        }
    }
}
