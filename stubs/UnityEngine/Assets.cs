// Stand-in for Unity's asset classes Texture, Texture2D, TextureFormat, Sprite, Material, Shader,
// AudioClip and Font (engine not rebuilt): blank placeholders that keep the values given to them;
// nothing is decoded, drawn or played.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D() : this(0, 0)
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            format = TextureFormat.RGBA32;
        }

        public TextureFormat format { get; private set; }
    }

    public class Sprite : Object
    {
        // A blank sprite shows a blank texture.
        public Texture2D texture { get; private set; } = new Texture2D();
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }

        /// <summary>The sprite's extent in world units, at Unity's 100 pixels a unit, around its pivot.</summary>
        public Bounds bounds =>
            new Bounds(
                new Vector3((rect.width * 0.5f - pivot.x) / PixelsPerUnit, (rect.height * 0.5f - pivot.y) / PixelsPerUnit, 0f),
                new Vector3(rect.width / PixelsPerUnit, rect.height / PixelsPerUnit, 0.2f));

        const float PixelsPerUnit = 100f;

        /// <summary>A sprite over the given part of the texture; pivot given in the 0..1 space of the rect, kept in pixels.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height)
            };
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();

        /// <summary>A number for the property name, the same for the same name during the run.</summary>
        public static int PropertyToID(string name)
        {
            lock (propertyIds)
            {
                if (!propertyIds.TryGetValue(name, out int id))
                {
                    id = propertyIds.Count + 1;
                    propertyIds.Add(name, id);
                }
                return id;
            }
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<string, Vector2> textureOffsets = new Dictionary<string, Vector2>();

        public void SetFloat(int nameID, float value) => floats[nameID] = value;

        public void SetTextureOffset(string name, Vector2 value) => textureOffsets[name] = value;
    }

    public class AudioClip : Object
    {
        /// <summary>The length in seconds: 0 for a blank placeholder, which has no sound.</summary>
        public float length { get; protected set; }
    }

    public class Font : Object
    {
    }
}
