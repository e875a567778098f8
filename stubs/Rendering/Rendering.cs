// Stand-in for Unity's rendering types: Texture2D, Sprite, Material, Renderer/SpriteRenderer/LineRenderer/TrailRenderer,
// Canvas and UnityEngine.Rendering.ShadowCastingMode. They hold their settings; nothing is drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public class Texture2D : Object
    {
        /// <summary>
        /// Width and height are dropped here, while Unity's Texture2D keeps them.
        /// </summary>
        public Texture2D(int width, int height) { }
    }

    public class Sprite : Object
    {
        public Rect textureRect { get; private set; }
        /// <summary>
        /// Only the rect is kept, while Unity's Sprite also keeps its texture and pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { textureRect = rect };
    }

    public class Material : Object { }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public bool emitting { get; set; } = true;
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[2];
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) { if (index >= 0 && index < positions.Length) positions[index] = position; else Debug.LogError("LineRenderer.SetPosition index out of bounds!"); }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
        public bool loop { get; set; }
    }

    public class Canvas : Behaviour { }
}
