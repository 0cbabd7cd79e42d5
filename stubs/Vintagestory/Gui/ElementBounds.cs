// Stand-in for the Vintage Story game API (not the game's code): element bounds, written from what the pelvirio mod calls.
namespace Vintagestory.API.Client
{
    public enum EnumDialogArea
    {
        None,
        CenterMiddle
    }

    /// <summary>A rectangle in unscaled pixels, with padding, alignment and a parent; the fluent methods change it and return it.</summary>
    public class ElementBounds
    {
        public double fixedX;
        public double fixedY;
        public double fixedWidth;
        public double fixedHeight;
        public double fixedPaddingX;
        public double fixedPaddingY;
        public double fixedAlignmentOffsetX;
        public double fixedAlignmentOffsetY;
        public EnumDialogArea Alignment = EnumDialogArea.None;
        public ElementBounds ParentBounds;

        /// <summary>Width and height including the padding on both sides.</summary>
        public double OuterWidth => fixedWidth + 2 * fixedPaddingX;
        public double OuterHeight => fixedHeight + 2 * fixedPaddingY;

        public static ElementBounds Fixed(double x, double y) => Fixed(x, y, 0, 0);

        public static ElementBounds Fixed(double x, double y, double width, double height) => new ElementBounds { fixedX = x, fixedY = y, fixedWidth = width, fixedHeight = height };

        public static ElementBounds FixedSize(double width, double height) => Fixed(0, 0, width, height);

        public ElementBounds WithFixedPadding(double padding) => WithFixedPadding(padding, padding);

        public ElementBounds WithFixedPadding(double paddingX, double paddingY)
        {
            fixedPaddingX = paddingX;
            fixedPaddingY = paddingY;
            return this;
        }

        public ElementBounds WithAlignment(EnumDialogArea alignment)
        {
            Alignment = alignment;
            return this;
        }

        public ElementBounds WithFixedAlignmentOffset(double offsetX, double offsetY)
        {
            fixedAlignmentOffsetX = offsetX;
            fixedAlignmentOffsetY = offsetY;
            return this;
        }

        public ElementBounds FixedGrow(double width, double height)
        {
            fixedWidth += width;
            fixedHeight += height;
            return this;
        }

        /// <summary>Places these bounds to the right of leftBounds (its x plus its outer width), plus spacing.</summary>
        public ElementBounds FixedRightOf(ElementBounds leftBounds, double spacing = 0)
        {
            fixedX = leftBounds.fixedX + leftBounds.OuterWidth + spacing;
            return this;
        }

        public ElementBounds WithFixedWidth(double width)
        {
            fixedWidth = width;
            return this;
        }

        public ElementBounds WithParent(ElementBounds parent)
        {
            ParentBounds = parent;
            return this;
        }
    }

    public static class ElementStdBounds
    {
        private const double SlotSize = 48;

        /// <summary>Bounds for a grid of cols x rows item slots, each slot taking its size plus the slot padding.</summary>
        public static ElementBounds SlotGrid(EnumDialogArea alignment, double x, double y, int cols, int rows)
        {
            double cell = SlotSize + GuiElementItemSlotGridBase.unscaledSlotPadding;
            return ElementBounds.Fixed(x, y, cols * cell, rows * cell).WithAlignment(alignment);
        }
    }

    public class GuiElementItemSlotGridBase
    {
        public static double unscaledSlotPadding = 3;
    }
}
