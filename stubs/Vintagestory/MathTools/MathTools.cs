// Stand-in for the Vintage Story game API (not the game's code): vectors, maths and colours, written from what the pelvirio mod calls.
using System;

namespace Vintagestory.API.MathTools
{
    public class Vec3d
    {
        public double X;
        public double Y;
        public double Z;

        public Vec3d()
        {
        }

        public Vec3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vec3d Set(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
            return this;
        }

        public Vec3d Set(Vec3d other)
        {
            return Set(other.X, other.Y, other.Z);
        }

        public Vec3d Add(double x, double y, double z)
        {
            X += x;
            Y += y;
            Z += z;
            return this;
        }

        public Vec3d Add(Vec3d other)
        {
            return Add(other.X, other.Y, other.Z);
        }

        public Vec3d Clone()
        {
            return new Vec3d(X, Y, Z);
        }

        /// <summary>
        /// The point at the given distance ahead, along the given pitch and yaw
        /// </summary>
        public Vec3d AheadCopy(double offset, double pitch, double yaw)
        {
            return new Vec3d(
                X + Math.Sin(yaw) * Math.Cos(pitch) * offset,
                Y + Math.Sin(pitch) * offset,
                Z + Math.Cos(yaw) * Math.Cos(pitch) * offset
            );
        }

        public double Length()
        {
            return Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        public static Vec3d operator -(Vec3d a, Vec3d b)
        {
            return new Vec3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public static Vec3d operator *(Vec3d a, double f)
        {
            return new Vec3d(a.X * f, a.Y * f, a.Z * f);
        }

        public override string ToString()
        {
            return string.Format("({0:0.##}, {1:0.##}, {2:0.##})", X, Y, Z);
        }
    }

    public class Vec3f
    {
        public float X;
        public float Y;
        public float Z;

        public Vec3f()
        {
        }

        public Vec3f(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vec3f Set(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
            return this;
        }
    }

    public class Vec3i
    {
        public int X;
        public int Y;
        public int Z;

        public Vec3i(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public static class GameMath
    {
        public static float Clamp(float value, float min, float max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        public static float Min(float a, float b)
        {
            return Math.Min(a, b);
        }
    }

    public static class ColorUtil
    {
        public static double[] WhiteArgbDouble = new double[] { 1, 1, 1, 1 };

        public static int ToRgba(int a, int r, int g, int b)
        {
            return (a << 24) | (r << 16) | (g << 8) | b;
        }

        public static int ColorFromRgba(int r, int g, int b, int a)
        {
            return r | (g << 8) | (b << 16) | (a << 24);
        }

        public static int ReverseColorBytes(int color)
        {
            return (int)((uint)color & 0xff00ff00) | ((color & 0xff) << 16) | ((color >> 16) & 0xff);
        }

        public static int HsvToRgba(int h, int s, int v, int a = 255)
        {
            double hue = h / 255.0 * 6, sat = s / 255.0, val = v / 255.0;
            int sector = (int)Math.Floor(hue) % 6;
            double f = hue - Math.Floor(hue);
            double p = val * (1 - sat), q = val * (1 - f * sat), t = val * (1 - (1 - f) * sat);
            double[] rgb = sector switch
            {
                0 => new[] { val, t, p },
                1 => new[] { q, val, p },
                2 => new[] { p, val, t },
                3 => new[] { p, q, val },
                4 => new[] { t, p, val },
                _ => new[] { val, p, q }
            };
            return ColorFromRgba((int)(rgb[0] * 255), (int)(rgb[1] * 255), (int)(rgb[2] * 255), a);
        }
    }

    /// <summary>
    /// Only three transform functions here; the game's enum has more, such as sine and smoothstep
    /// ones.
    /// </summary>
    public enum EnumTransformFunction
    {
        IDENTICAL,
        LINEAR,
        QUADRATIC
    }

    /// <summary>
    /// This stub only holds the transform and factor; the game's class also works out the evolving
    /// value from them.
    /// </summary>
    public class EvolvingNatFloat
    {
        public EnumTransformFunction Transform;
        public float Factor;

        public static EvolvingNatFloat create(EnumTransformFunction transform, float factor)
        {
            return new EvolvingNatFloat() { Transform = transform, Factor = factor };
        }
    }
}

namespace Vintagestory.API.MathTools
{
    public class Size2i
    {
        public int Width;
        public int Height;

        public Size2i(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }
}
