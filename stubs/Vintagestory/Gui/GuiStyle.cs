// Stand-in for the Vintage Story game API (not the game's code): fonts, style constants and tabs, written from what the pelvirio mod calls.
using System;

namespace Vintagestory.API.Client
{
    public static class GuiStyle
    {
        public const double ElementToDialogPadding = 20;
        public const double DialogToScreenPadding = 10;
        public const double ElementBGRadius = 4;
        public const string StandardFontName = "sans-serif";
        public static readonly double[] DialogDefaultTextColor = new double[] { 0.9, 0.9, 0.9, 1 };
        public static readonly double[] DialogDefaultBgColor = new double[] { 0.2, 0.2, 0.2, 0.8 };
    }

    public class CairoFont
    {
        public double FontSize;
        public string FontName;
        public double[] Color;
        public double[] StrokeColor;
        public Cairo.FontWeight Weight = Cairo.FontWeight.Normal;

        public CairoFont(double size, string fontName, double[] color, double[] strokeColor)
        {
            FontSize = size;
            FontName = fontName;
            Color = color;
            StrokeColor = strokeColor;
        }

        /// <summary>A new white font for detail text (smaller than WhiteSmallText).</summary>
        public static CairoFont WhiteDetailText() => new CairoFont(14, GuiStyle.StandardFontName, new double[] { 1, 1, 1, 1 }, null);

        /// <summary>A new white font for small text.</summary>
        public static CairoFont WhiteSmallText() => new CairoFont(16, GuiStyle.StandardFontName, new double[] { 1, 1, 1, 1 }, null);

        public CairoFont WithWeight(Cairo.FontWeight weight)
        {
            Weight = weight;
            return this;
        }
    }

    public class GuiTab
    {
        public string Name;
        public int DataInt;
    }

    public class GuiElementHorizontalTabs
    {
        public GuiTab[] Tabs;
        public ElementBounds Bounds;
        public Action<int> OnTabClicked;
        public CairoFont Font;
        public CairoFont SelectedFont;
        public double unscaledTabSpacing;
        public double unscaledTabPadding;
        public int activeElement;

        /// <summary>
        /// This stub only stores its arguments: unlike the game's tab element, it draws nothing and
        /// reacts to no mouse input, and activeElement changes only when set directly, as
        /// GuiComposer.ClickTab does.
        /// </summary>
        public GuiElementHorizontalTabs(GuiTab[] tabs, ElementBounds bounds, Action<int> onTabClicked, CairoFont font, CairoFont selectedFont)
        {
            Tabs = tabs;
            Bounds = bounds;
            OnTabClicked = onTabClicked;
            Font = font;
            SelectedFont = selectedFont;
        }
    }
}
