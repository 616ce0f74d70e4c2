// Stand-in for the game's GUI fonts and style constants (not the game).
namespace Vintagestory.API.Client
{
    public enum EnumTextOrientation
    {
        Left,
        Right,
        Center,
        Justify
    }

    public class CairoFont
    {
        public EnumTextOrientation Orientation { get; set; } = EnumTextOrientation.Left;

        /// <summary>
        /// Size is ignored here; the game's font keeps it.
        /// </summary>
        public CairoFont(double unscaledFontsize)
        {
        }

        public static CairoFont WhiteSmallText() => new CairoFont(16);
        public static CairoFont WhiteSmallishText() => new CairoFont(18);
        public static CairoFont WhiteDetailText() => new CairoFont(14);
    }

    public static class GuiStyle
    {
        public static double DialogToScreenPadding = 10;
    }
}
