// Stand-in for the Vintage Story game API (not the game's code): client GUI API, icons and text textures, written from what the pelvirio mod calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Cairo;

namespace Vintagestory.API.Client
{
    public interface IGuiAPI
    {
        GuiComposer CreateCompo(string dialogName, ElementBounds bounds);
        IconUtil Icons { get; }
        TextTextureUtil TextTexture { get; }
        List<GuiDialog> OpenedGuis { get; }
    }

    public class GuiAPI : IGuiAPI
    {
        private readonly ICoreClientAPI capi;

        public GuiAPI(ICoreClientAPI capi)
        {
            this.capi = capi;
        }

        public IconUtil Icons { get; } = new IconUtil();
        public TextTextureUtil TextTexture { get; } = new TextTextureUtil();
        public List<GuiDialog> OpenedGuis { get; } = new List<GuiDialog>();

        public GuiComposer CreateCompo(string dialogName, ElementBounds bounds) => new GuiComposer(capi, dialogName, bounds);
    }

    public class IconUtil
    {
        /// <summary>A five-pointed star filling the box (x, y, w, h).</summary>
        public void DrawWaypointStar1(Context ctx, double x, double y, double w, double h, double[] color)
        {
            double cx = x + w / 2, cy = y + h / 2, outer = Math.Min(w, h) / 2, inner = outer * 0.4;
            for (int i = 0; i < 10; i++)
            {
                double r = i % 2 == 0 ? outer : inner;
                double angle = -Math.PI / 2 + i * Math.PI / 5;
                double px = cx + r * Math.Cos(angle), py = cy + r * Math.Sin(angle);
                if (i == 0)
                {
                    ctx.MoveTo(px, py);
                }
                else
                {
                    ctx.LineTo(px, py);
                }
            }
            ctx.ClosePath();
            SetColor(ctx, color);
            ctx.Fill();
        }

        /// <summary>A grow/shrink icon: an outlined square with a filled square of half its size in the middle.</summary>
        public void Drawgrowshrink_svg(Context ctx, double x, double y, double w, double h, double[] color)
        {
            SetColor(ctx, color);
            ctx.Rectangle(x, y, w, h);
            ctx.Stroke();
            ctx.Rectangle(x + w / 4, y + h / 4, w / 2, h / 2);
            ctx.Fill();
        }

        private static void SetColor(Context ctx, double[] color)
        {
            ctx.SetSourceRGBA(color[0], color[1], color[2], color.Length > 3 ? color[3] : 1);
        }
    }

    public class TextBackground
    {
        public double[] FillColor;
        public int Padding;
        public double Radius;
    }

    public class LoadedTexture : IDisposable
    {
        public LoadedTexture(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
        public bool Disposed { get; private set; }

        public void Dispose() => Disposed = true;
    }

    public class TextTextureUtil
    {
        /// <summary>A texture sized for the text: each character about 0.6 font sizes wide, each line one font size high, plus the background padding.</summary>
        public LoadedTexture GenUnscaledTextTexture(string text, CairoFont font, TextBackground background)
        {
            string[] lines = (text ?? "").Split('\n');
            int longest = lines.Max(line => line.Length);
            int padding = background == null ? 0 : background.Padding;
            int width = (int)Math.Ceiling(longest * font.FontSize * 0.6) + 2 * padding;
            int height = (int)Math.Ceiling(lines.Length * font.FontSize) + 2 * padding;
            return new LoadedTexture(width, height);
        }
    }
}
