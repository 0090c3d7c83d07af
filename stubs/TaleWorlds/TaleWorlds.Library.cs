// Plain stand-in for the game engine that loads the add-on (TaleWorlds.Library): not the engine itself.
using System;
using System.Globalization;
using System.IO;

namespace TaleWorlds.Library
{
    public static class BasePath
    {
        /// <summary>
        /// The game folder with a trailing "/": the nearest folder above the running program that holds Modules.
        /// </summary>
        public static string Name { get; } = FindGameFolder();

        private static string FindGameFolder()
        {
            DirectoryInfo folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (folder.Parent != null && !Directory.Exists(Path.Combine(folder.FullName, "Modules")))
            {
                folder = folder.Parent;
            }
            return folder.FullName.TrimEnd('/') + "/";
        }
    }

    public struct Vec3
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vec3(float x, float y, float z, float w = -1f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Vec3 Up => new Vec3(0f, 0f, 1f);

        public float Length => (float)Math.Sqrt(x * x + y * y + z * z);

        public static Vec3 operator +(Vec3 a, Vec3 b) => new Vec3(a.x + b.x, a.y + b.y, a.z + b.z, a.w);

        public static Vec3 operator -(Vec3 a, Vec3 b) => new Vec3(a.x - b.x, a.y - b.y, a.z - b.z, a.w);

        public static Vec3 operator *(Vec3 v, float f) => new Vec3(v.x * f, v.y * f, v.z * f, v.w);

        /// <summary>
        /// Makes this a unit vector and returns the length it had.
        /// </summary>
        public float Normalize()
        {
            float length = Length;
            x /= length;
            y /= length;
            z /= length;
            return length;
        }

        public Vec3 NormalizedCopy()
        {
            Vec3 copy = this;
            copy.Normalize();
            return copy;
        }

        public static Vec3 CrossProduct(Vec3 a, Vec3 b) => new Vec3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static float DotProduct(Vec3 a, Vec3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##})", x, y, z);
    }

    public struct Mat3
    {
        public Vec3 s;
        public Vec3 f;
        public Vec3 u;

        public Mat3(Vec3 s, Vec3 f, Vec3 u)
        {
            this.s = s;
            this.f = f;
            this.u = u;
        }

        public static Mat3 Identity => new Mat3(new Vec3(1f, 0f, 0f), new Vec3(0f, 1f, 0f), new Vec3(0f, 0f, 1f));

        public Vec3 TransformToParent(Vec3 v) => s * v.x + f * v.y + u * v.z;
    }

    public struct MatrixFrame
    {
        public Mat3 rotation;
        public Vec3 origin;

        public MatrixFrame(Mat3 rotation, Vec3 origin)
        {
            this.rotation = rotation;
            this.origin = origin;
        }

        public MatrixFrame Elevate(float amount) => new MatrixFrame(rotation, origin + rotation.u * amount);
    }

    public struct Color
    {
        public float Red;
        public float Green;
        public float Blue;

        public Color(float red, float green, float blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }
    }

    public static class Colors
    {
        public static readonly Color Yellow = new Color(1f, 1f, 0f);
    }

    public class InformationMessage
    {
        /// <summary>
        /// The colour is dropped in this stub, unlike the game's message, which keeps it for
        /// display.
        /// </summary>
        public InformationMessage(string information, Color color)
        {
            Information = information;
        }

        public string Information { get; }
    }

    public static class InformationManager
    {
        public static void DisplayMessage(InformationMessage message)
        {
            // This stub prints to the console instead of showing the message in the game's message
            // list.
            Console.WriteLine("[message] " + message.Information);
        }
    }
}
