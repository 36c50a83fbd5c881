// Stand-in for Unity's UnityEngine.Random (engine not rebuilt): one shared pseudo-random source;
// Range(int, int) excludes max, Range(float, float) and value include it as in Unity. A class, not a
// static class, since the project makes an (empty) instance of it, as Unity of its time allowed.
using System;

namespace UnityEngine
{
    public sealed class Random
    {
        static readonly System.Random source = new System.Random();

        static float Next01()
        {
            lock (source)
            {
                // 0..1 inclusive of both ends, as Unity's value is.
                return source.Next(0, 16777217) / 16777216f;
            }
        }

        public static float value => Next01();

        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            lock (source)
            {
                return source.Next(min, max);
            }
        }

        public static float Range(float min, float max) => min + (max - min) * Next01();

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = Next01() * 2.0 * Math.PI;
                float radius = (float)Math.Sqrt(Next01());
                return new Vector2(radius * (float)Math.Cos(angle), radius * (float)Math.Sin(angle));
            }
        }
    }
}
