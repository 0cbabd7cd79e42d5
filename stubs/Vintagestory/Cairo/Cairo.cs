// Stand-in for the Vintage Story game API (not the game's code): Cairo drawing types, written from what the pelvirio mod calls.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Cairo
{
    public enum FontWeight
    {
        Normal,
        Bold
    }

    public class ImageSurface
    {
        /// <summary>
        /// Keeps only a size and has no pixel buffer, unlike Cairo's ImageSurface, which also takes
        /// a Format and allocates pixels.
        /// </summary>
        public ImageSurface(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }

    /// <summary>Records every drawing call as a string ("Rectangle 0 0 40 38") instead of drawing pixels.</summary>
    public class Context
    {
        public Context(ImageSurface target)
        {
            Target = target;
        }

        public ImageSurface Target { get; }
        public List<string> Operations { get; } = new List<string>();

        public void Rectangle(double x, double y, double width, double height) => Record("Rectangle", x, y, width, height);
        public void SetSourceRGBA(double r, double g, double b, double a) => Record("SetSourceRGBA", r, g, b, a);
        public void MoveTo(double x, double y) => Record("MoveTo", x, y);
        public void LineTo(double x, double y) => Record("LineTo", x, y);
        public void ClosePath() => Record("ClosePath");
        public void Fill() => Record("Fill");
        public void FillPreserve() => Record("FillPreserve");
        public void Stroke() => Record("Stroke");

        private void Record(string name, params double[] args)
        {
            IEnumerable<string> parts = new[] { name }.Concat(args.Select(a => a.ToString(CultureInfo.InvariantCulture)));
            Operations.Add(string.Join(" ", parts));
        }
    }
}
