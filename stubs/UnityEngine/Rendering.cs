// Stand-in for Unity's Renderer, SpriteRenderer, LineRenderer, Animator and ParticleSystem (engine not
// rebuilt): blank placeholders that keep the values given to them; nothing is drawn or animated.
namespace UnityEngine
{
    public class Renderer : Component
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public void SetVertexCount(int count)
        {
            System.Array.Resize(ref positions, count);
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < positions.Length)
            {
                positions[index] = position;
            }
            else
            {
                Debug.LogError("SetPosition index out of bounds!");
            }
        }

        /// <summary>Nothing is drawn, so the colours have no effect.</summary>
        public void SetColors(Color start, Color end)
        {
        }
    }

    public class Animator : Behaviour
    {
        /// <summary>Nothing is animated, so the state asked for has no effect.</summary>
        public void Play(string stateName)
        {
        }
    }

    public class ParticleSystem : Component
    {
        public void Play()
        {
        }
    }
}
