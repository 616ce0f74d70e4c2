// Stand-in for the game's GUI element bounds (not the game): fixed, percentual or fit-to-children sizes,
// placed by alignment inside the parent bounds (the screen for a dialog's own bounds).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vintagestory.API.Client
{
    public enum EnumDialogArea
    {
        LeftTop, CenterTop, RightTop,
        CenterMiddle,
        LeftBottom, CenterBottom, RightBottom,
        CenterFixed
    }

    public enum ElementSizing
    {
        Fixed,
        Percentual,
        FitToChildren
    }

    public class ElementBounds
    {
        /// <summary>
        /// A dialog's bounds without a parent are placed on a fixed 1920 by 1080 screen here,
        /// whereas the game uses the real window size.
        /// </summary>
        public static double ScreenWidth = 1920;
        public static double ScreenHeight = 1080;

        public EnumDialogArea Alignment;
        public ElementSizing horizontalSizing;
        public ElementSizing verticalSizing;
        public double fixedX, fixedY, fixedWidth, fixedHeight;
        public double fixedPaddingX, fixedPaddingY, fixedMarginX, fixedMarginY;
        public double fixedOffsetX, fixedOffsetY;
        public double percentWidth, percentHeight;
        public double absOffsetX, absOffsetY;
        public ElementBounds ParentBounds;
        public List<ElementBounds> ChildBounds = new List<ElementBounds>();

        public ElementSizing BothSizing
        {
            get => horizontalSizing;
            set { horizontalSizing = value; verticalSizing = value; }
        }

        public static ElementBounds Fill => new ElementBounds { BothSizing = ElementSizing.Percentual, percentWidth = 1, percentHeight = 1 };

        public static ElementBounds Fixed(double x, double y, double width, double height)
        {
            return new ElementBounds { fixedX = x, fixedY = y, fixedWidth = width, fixedHeight = height };
        }

        public static ElementBounds Fixed(EnumDialogArea alignment, double x, double y, double width, double height)
        {
            ElementBounds bounds = Fixed(x, y, width, height);
            bounds.Alignment = alignment;
            return bounds;
        }

        public static ElementBounds FixedOffseted(EnumDialogArea alignment, double offsetX, double offsetY, double width, double height)
        {
            ElementBounds bounds = Fixed(alignment, 0, 0, width, height);
            bounds.fixedOffsetX = offsetX;
            bounds.fixedOffsetY = offsetY;
            return bounds;
        }

        /// <summary>
        /// Sizes here are plain pixels, worked out afresh on every read, whereas the game scales
        /// fixed values by the GUI scale and computes absolute bounds in CalcWorldBounds.
        /// </summary>
        public double InnerWidth => Size(horizontalSizing, fixedWidth, percentWidth, b => b.InnerWidth, b => b.fixedX + b.fixedOffsetX + b.OuterWidth);
        public double InnerHeight => Size(verticalSizing, fixedHeight, percentHeight, b => b.InnerHeight, b => b.fixedY + b.fixedOffsetY + b.OuterHeight);
        public double OuterWidth => InnerWidth + 2 * fixedPaddingX;
        public double OuterHeight => InnerHeight + 2 * fixedPaddingY;

        public double absX => (ParentBounds == null ? 0 : ParentBounds.absX + ParentBounds.fixedPaddingX)
            + Place(Column(), ParentBounds == null ? ScreenWidth : ParentBounds.InnerWidth, OuterWidth, fixedX + fixedOffsetX) + absOffsetX;
        public double absY => (ParentBounds == null ? 0 : ParentBounds.absY + ParentBounds.fixedPaddingY)
            + Place(Row(), ParentBounds == null ? ScreenHeight : ParentBounds.InnerHeight, OuterHeight, fixedY + fixedOffsetY) + absOffsetY;
        public double drawX => absX + fixedPaddingX;
        public double drawY => absY + fixedPaddingY;

        private double Size(ElementSizing sizing, double fixedSize, double percent, Func<ElementBounds, double> parentInner, Func<ElementBounds, double> childExtent)
        {
            switch (sizing)
            {
                case ElementSizing.Percentual:
                    return percent * (ParentBounds == null ? 0 : parentInner(ParentBounds));
                case ElementSizing.FitToChildren:
                    // percentual children take their size from this one, so they do not size it
                    return ChildBounds.Where(c => c.horizontalSizing != ElementSizing.Percentual || c.verticalSizing != ElementSizing.Percentual)
                        .Select(childExtent).DefaultIfEmpty(0).Max();
                default:
                    return fixedSize;
            }
        }

        // 0 = start (left/top), 1 = center, 2 = end (right/bottom)
        private static double Place(int where, double container, double outer, double pos)
        {
            return where switch
            {
                1 => (container - outer) / 2 + pos,
                2 => container - outer + pos,
                _ => pos
            };
        }

        private int Column()
        {
            string name = Alignment.ToString();
            return name.StartsWith("Center") ? 1 : name.StartsWith("Right") ? 2 : 0;
        }

        private int Row()
        {
            string name = Alignment.ToString();
            return name.EndsWith("Middle") ? 1 : name.EndsWith("Bottom") ? 2 : 0;
        }

        public ElementBounds WithAlignment(EnumDialogArea alignment)
        {
            Alignment = alignment;
            return this;
        }

        public ElementBounds WithFixedPadding(double padding)
        {
            return WithFixedPadding(padding, padding);
        }

        public ElementBounds WithFixedPadding(double paddingX, double paddingY)
        {
            fixedPaddingX = paddingX;
            fixedPaddingY = paddingY;
            return this;
        }

        public ElementBounds WithFixedMargin(double margin)
        {
            fixedMarginX = margin;
            fixedMarginY = margin;
            return this;
        }

        public ElementBounds WithFixedAlignmentOffset(double offsetX, double offsetY)
        {
            fixedOffsetX = offsetX;
            fixedOffsetY = offsetY;
            return this;
        }

        public ElementBounds WithChild(ElementBounds child)
        {
            child.ParentBounds = this;
            if (!ChildBounds.Contains(child))
            {
                ChildBounds.Add(child);
            }
            return this;
        }

        public ElementBounds WithChildren(params ElementBounds[] children)
        {
            foreach (ElementBounds child in children)
            {
                WithChild(child);
            }
            return this;
        }

        /// <summary>A copy of these bounds without parent and children.</summary>
        public ElementBounds FlatCopy()
        {
            ElementBounds copy = (ElementBounds)MemberwiseClone();
            copy.ParentBounds = null;
            copy.ChildBounds = new List<ElementBounds>();
            return copy;
        }

        /// <summary>A flat copy placed right below these bounds.</summary>
        public ElementBounds BelowCopy(double fixedDeltaX = 0, double fixedDeltaY = 0, double fixedDeltaWidth = 0, double fixedDeltaHeight = 0)
        {
            ElementBounds copy = FlatCopy();
            copy.fixedX += fixedDeltaX;
            copy.fixedY += OuterHeight + fixedDeltaY;
            copy.fixedWidth += fixedDeltaWidth;
            copy.fixedHeight += fixedDeltaHeight;
            return copy;
        }
    }

    public static class ElementStdBounds
    {
        /// <summary>Dialog bounds that take the size of their contents, centered on the screen.</summary>
        public static ElementBounds AutosizedMainDialog => new ElementBounds { Alignment = EnumDialogArea.CenterMiddle, BothSizing = ElementSizing.FitToChildren };
    }
}
