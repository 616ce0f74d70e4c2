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
        public double UnscaledFontsize { get; set; }
        public double[] Color { get; set; } = { 1, 1, 1, 1 };
        public EnumTextOrientation Orientation { get; set; } = EnumTextOrientation.Left;

        public CairoFont(double unscaledFontsize)
        {
            UnscaledFontsize = unscaledFontsize;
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
