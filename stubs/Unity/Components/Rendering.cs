// Stand-in for UnityEngine's 2D rendering types (Renderer, SpriteRenderer, Sprite, textures,
// RenderTexture, Graphics): plain state, nothing is drawn.
namespace UnityEngine
{
    public enum SpriteSortPoint { Center, Pivot }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private string m_SortingLayerName = "Default";
        [SerializeField] private int m_SortingOrder;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public string sortingLayerName { get => m_SortingLayerName; set => m_SortingLayerName = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }

        /// <summary>World-space box of what is drawn; a zero-size box at the object without a sprite.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_FlipX;
        [SerializeField] private SpriteSortPoint m_SpriteSortPoint;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public bool flipX { get => m_FlipX; set => m_FlipX = value; }
        public SpriteSortPoint spriteSortPoint { get => m_SpriteSortPoint; set => m_SpriteSortPoint = value; }

        public override Bounds bounds
        {
            get
            {
                if (m_Sprite == null)
                    return base.bounds;
                Vector3 size = m_Sprite.bounds.size;
                // Rotation is ignored here, while Unity's bounds enclose the sprite as it is
                // rotated.
                Vector3 scale = transform.lossyScale;
                Vector3 center = m_Sprite.bounds.center;
                return new Bounds(
                    transform.position + new Vector3(center.x * scale.x, center.y * scale.y, 0f),
                    new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), 0f));
            }
        }
    }

    /// <summary>A picture asset. A placeholder sprite is one world unit square, centred on its pivot.</summary>
    public class Sprite : Object
    {
        [SerializeField] private Vector2 m_Size = Vector2.one;

        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(m_Size.x, m_Size.y, 0f));
    }

    public class Texture : Object
    {
        [SerializeField] private int m_Width;
        [SerializeField] private int m_Height;

        public int width { get => m_Width; protected set => m_Width = value; }
        public int height { get => m_Height; protected set => m_Height = value; }
    }

    public class Texture2D : Texture
    {
        [SerializeField] private Color[] m_Pixels = new Color[0];

        private Texture2D() { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            // textureFormat and mipChain are ignored, while Unity keeps them as the texture's
            // format and mip levels.
            this.width = width;
            this.height = height;
            m_Pixels = new Color[width * height];
        }

        /// <summary>Coordinates outside the texture are clamped to its edge.</summary>
        public Color GetPixel(int x, int y)
        {
            if (m_Pixels.Length == 0)
                return Color.clear;
            // Unity clamps or repeats by the texture's wrapMode, while this stub always clamps.
            return m_Pixels[Index(x, y)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height)
                return;
            m_Pixels[Index(x, y)] = color;
        }

        /// <summary>Uploads to the GPU in Unity; nothing to do here.</summary>
        public void Apply() { }

        /// <summary>Copies from RenderTexture.active. Render textures hold no pixels here, so nothing changes.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        private int Index(int x, int y)
        {
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return y * width + x;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            // depth is ignored, while Unity keeps it as the depth buffer's bit count.
            this.width = width;
            this.height = height;
        }

        public static RenderTexture GetTemporary(int width, int height)
        {
            // This always makes a new texture, while Unity reuses a free pooled one of matching
            // size, and ReleaseTemporary here returns nothing to a pool.
            return new RenderTexture(width, height, 0);
        }

        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        /// <summary>Nothing is rendered, so the copy does nothing.</summary>
        public static void Blit(Texture source, RenderTexture dest) { }
    }
}
