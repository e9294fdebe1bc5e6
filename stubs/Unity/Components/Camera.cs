// Stand-in for UnityEngine.Camera: an orthographic 2D camera that renders nothing but maps
// between screen pixels (origin bottom-left) and world units from its position and size.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private bool m_Orthographic = true;
        [SerializeField] private int m_PixelWidth = 1280;
        [SerializeField] private int m_PixelHeight = 720;
        [SerializeField] private RenderTexture m_TargetTexture;

        /// <summary>The enabled camera on the first active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Camera cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled)
                        return cam;
                }
                return null;
            }
        }

        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }

        /// <summary>Screen size in pixels (the target texture's when one is set). The setter is for the host.</summary>
        public int pixelWidth
        {
            get => m_TargetTexture != null ? m_TargetTexture.width : m_PixelWidth;
            set => m_PixelWidth = value;
        }

        public int pixelHeight
        {
            get => m_TargetTexture != null ? m_TargetTexture.height : m_PixelHeight;
            set => m_PixelHeight = value;
        }

        public float aspect => (float)pixelWidth / pixelHeight;

        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }

        /// <summary>Nothing is drawn.</summary>
        public void Render() { }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            double height = 2.0 * m_OrthographicSize;
            double width = height * pixelWidth / pixelHeight;
            return new Vector3(
                (float)(cam.x + ((double)position.x / pixelWidth - 0.5) * width),
                (float)(cam.y + ((double)position.y / pixelHeight - 0.5) * height),
                cam.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 cam = transform.position;
            double height = 2.0 * m_OrthographicSize;
            double width = height * pixelWidth / pixelHeight;
            return new Vector3(
                (float)(((position.x - (double)cam.x) / width + 0.5) * pixelWidth),
                (float)(((position.y - (double)cam.y) / height + 0.5) * pixelHeight),
                position.z - cam.z);
        }
    }
}
