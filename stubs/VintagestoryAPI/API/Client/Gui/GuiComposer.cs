// Stand-in for the game's GUI composer (not the game): it keeps the elements it was given, in order, so that
// the host can read a dialog's texts and flip its switches and dropdowns; custom draws run at Compose.
using System;
using System.Collections.Generic;
using System.Linq;
using Cairo;

namespace Vintagestory.API.Client
{
    public delegate void DrawDelegateWithBounds(Context ctx, ImageSurface surface, ElementBounds currentBounds);

    public delegate void SelectionChangedDelegate(string code, bool selected);

    public class GuiComposer
    {
        private readonly Stack<ElementBounds> parentBounds = new Stack<ElementBounds>();

        public ElementBounds Bounds { get; private set; }
        public List<GuiElement> Elements { get; } = new List<GuiElement>();
        public bool Composed { get; private set; }

        /// <summary>
        /// The dialog name is dropped here, whereas the game's composer keeps it as DialogName.
        /// </summary>
        public GuiComposer(string dialogName, ElementBounds bounds)
        {
            Bounds = bounds;
        }

        /// <summary>The texts the dialog shows, in order.</summary>
        public IEnumerable<string> Texts => Elements.Select(element => element.Text).Where(text => text != null);

        /// <summary>What the custom draws drew at the last Compose, in order.</summary>
        public IEnumerable<string> Drawn => Elements.OfType<GuiElementCustomDraw>().SelectMany(element => element.Drawn);

        public GuiComposer AddElement(GuiElement element, string key = null)
        {
            if (element.Bounds.ParentBounds == null)
            {
                (parentBounds.Count > 0 ? parentBounds.Peek() : Bounds).WithChild(element.Bounds);
                element.BoundsAttachedByComposer = true;
            }
            element.Key = key;
            Elements.Add(element);
            return this;
        }

        public GuiComposer BeginChildElements(ElementBounds bounds)
        {
            if (bounds.ParentBounds == null)
            {
                (parentBounds.Count > 0 ? parentBounds.Peek() : Bounds).WithChild(bounds);
            }
            parentBounds.Push(bounds);
            return this;
        }

        public GuiComposer EndChildElements()
        {
            parentBounds.Pop();
            return this;
        }

        /// <summary>
        /// Here Compose only runs each element's Compose and ignores focusFirstElement, whereas the
        /// game also lays out the bounds, renders the elements to textures and, when asked, focuses
        /// the first interactive element.
        /// </summary>
        public GuiComposer Compose(bool focusFirstElement = true)
        {
            foreach (GuiElement element in Elements)
            {
                element.Compose();
            }
            Composed = true;
            return this;
        }

        public void ReCompose()
        {
            Compose();
        }

        /// <summary>Removes every element and starts over with the given dialog bounds.</summary>
        public void Clear(ElementBounds dialogBounds)
        {
            foreach (GuiElement element in Elements.Where(element => element.BoundsAttachedByComposer))
            {
                element.Bounds.ParentBounds?.ChildBounds.Remove(element.Bounds);
                element.Bounds.ParentBounds = null;
            }
            Elements.Clear();
            parentBounds.Clear();
            Bounds = dialogBounds;
            Composed = false;
        }

        public GuiElement GetElement(string key) => Elements.FirstOrDefault(element => key != null && element.Key == key);

        public GuiElementSwitch GetSwitch(string key) => GetElement(key) as GuiElementSwitch;

        public GuiElementDropDown GetDropDown(string key) => GetElement(key) as GuiElementDropDown;
    }

    public class GuiElement
    {
        public ElementBounds Bounds { get; }
        public string Key { get; set; }
        internal bool BoundsAttachedByComposer { get; set; }

        public GuiElement(ElementBounds bounds)
        {
            Bounds = bounds;
        }

        /// <summary>The text this element shows, or null.</summary>
        public virtual string Text => null;

        public virtual void Compose()
        {
        }
    }

    public class GuiElementStaticText : GuiElement
    {
        private readonly string text;
        public CairoFont Font { get; }
        public EnumTextOrientation Orientation { get; }

        public GuiElementStaticText(string text, CairoFont font, EnumTextOrientation orientation, ElementBounds bounds) : base(bounds)
        {
            this.text = text;
            Font = font;
            Orientation = orientation;
        }

        public override string Text => text;
    }

    public class GuiElementDialogTitleBar : GuiElement
    {
        private readonly string title;
        private readonly Action onClose;

        public GuiElementDialogTitleBar(string title, Action onClose, ElementBounds bounds) : base(bounds)
        {
            this.title = title;
            this.onClose = onClose;
        }

        public override string Text => title;

        /// <summary>A click on the close button.</summary>
        public void Close()
        {
            onClose?.Invoke();
        }
    }

    /// <summary>A dialog background or game overlay: draws no text.</summary>
    public class GuiElementDialogBackground : GuiElement
    {
        public GuiElementDialogBackground(ElementBounds bounds) : base(bounds)
        {
        }
    }

    public class GuiElementSwitch : GuiElement
    {
        private readonly Action<bool> onToggle;
        public bool On { get; set; }

        public GuiElementSwitch(Action<bool> onToggle, ElementBounds bounds) : base(bounds)
        {
            this.onToggle = onToggle;
        }

        /// <summary>A click on the switch: flips it and tells its handler.</summary>
        public void Toggle()
        {
            On = !On;
            onToggle?.Invoke(On);
        }
    }

    public class GuiElementDropDown : GuiElement
    {
        private readonly SelectionChangedDelegate onSelectionChanged;
        public string[] Values { get; }
        public string[] Names { get; }
        public int SelectedIndex { get; private set; }
        public string SelectedValue => Values[SelectedIndex];

        public GuiElementDropDown(string[] values, string[] names, int selectedIndex, SelectionChangedDelegate onSelectionChanged, ElementBounds bounds) : base(bounds)
        {
            Values = values;
            Names = names;
            SelectedIndex = selectedIndex;
            this.onSelectionChanged = onSelectionChanged;
        }

        public void SetSelectedIndex(int index)
        {
            SelectedIndex = index;
        }

        /// <summary>The player picks a value from the list: selects it and tells the handler.</summary>
        public void Select(string value)
        {
            SelectedIndex = Array.IndexOf(Values, value);
            onSelectionChanged?.Invoke(value, true);
        }
    }

    public class GuiElementCustomDraw : GuiElement
    {
        private readonly DrawDelegateWithBounds onDraw;
        public List<string> Drawn { get; private set; } = new List<string>();

        public GuiElementCustomDraw(ElementBounds bounds, DrawDelegateWithBounds onDraw) : base(bounds)
        {
            this.onDraw = onDraw;
        }

        /// <summary>
        /// Draws onto a surface that is disposed right after, keeping only what it recorded,
        /// whereas the game keeps the drawing as a texture to render.
        /// </summary>
        public override void Compose()
        {
            using ImageSurface surface = new ImageSurface(Format.Argb32, (int)Bounds.OuterWidth, (int)Bounds.OuterHeight);
            using Context ctx = new Context(surface);
            onDraw(ctx, surface, Bounds);
            Drawn = surface.Drawn;
        }
    }

    public static class GuiComposerHelpers
    {
        /// <summary>
        /// Adds only a plain background element, ignoring the title bar flag, stroke width and
        /// alpha, whereas the game paints a shaded, bordered backdrop with them.
        /// </summary>
        public static GuiComposer AddShadedDialogBG(this GuiComposer composer, ElementBounds bounds, bool withTitleBar = true, double strokeWidth = 5, float alpha = 0.75f)
        {
            return composer.AddElement(new GuiElementDialogBackground(bounds));
        }

        /// <summary>
        /// backgroundColor is ignored here, whereas the game fills the overlay with it.
        /// </summary>
        public static GuiComposer AddGameOverlay(this GuiComposer composer, ElementBounds bounds, double[] backgroundColor = null)
        {
            return composer.AddElement(new GuiElementDialogBackground(bounds));
        }

        /// <summary>
        /// The font is ignored here, whereas the game draws the title in it.
        /// </summary>
        public static GuiComposer AddDialogTitleBar(this GuiComposer composer, string text, Action onClose = null, CairoFont font = null, ElementBounds bounds = null)
        {
            return composer.AddElement(new GuiElementDialogTitleBar(text, onClose, bounds ?? ElementBounds.Fixed(0, 0, 0, 30)));
        }

        public static GuiComposer AddStaticText(this GuiComposer composer, string text, CairoFont font, ElementBounds bounds, string key = null)
        {
            return composer.AddElement(new GuiElementStaticText(text, font, font.Orientation, bounds), key);
        }

        public static GuiComposer AddStaticTextAutoBoxSize(this GuiComposer composer, string text, CairoFont font, EnumTextOrientation orientation, ElementBounds bounds, string key = null)
        {
            return composer.AddElement(new GuiElementStaticText(text, font, orientation, bounds), key);
        }

        public static GuiComposer AddStaticCustomDraw(this GuiComposer composer, ElementBounds bounds, DrawDelegateWithBounds onDraw)
        {
            return composer.AddElement(new GuiElementCustomDraw(bounds, onDraw));
        }

        /// <summary>
        /// size and padding are ignored here, whereas the game uses them for the switch's drawn
        /// size.
        /// </summary>
        public static GuiComposer AddSwitch(this GuiComposer composer, Action<bool> onToggle, ElementBounds bounds, string key = null, double size = 30, double padding = 4)
        {
            return composer.AddElement(new GuiElementSwitch(onToggle, bounds), key);
        }

        public static GuiComposer AddDropDown(this GuiComposer composer, string[] values, string[] names, int selectedIndex, SelectionChangedDelegate onSelectionChanged, ElementBounds bounds, string key = null)
        {
            return composer.AddElement(new GuiElementDropDown(values, names, selectedIndex, onSelectionChanged, bounds), key);
        }
    }
}
