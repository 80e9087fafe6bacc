// Stand-in for UnityEngine (Camera): settings kept; WorldToScreenPoint is a real perspective (or orthographic) projection from the transform's pose; nothing is rendered.
namespace UnityEngine {
    public partial class Camera : Behaviour {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }

        int TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        int TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public int pixelWidth => (int)(TargetWidth * rect.width);
        public int pixelHeight => (int)(TargetHeight * rect.height);

        // Screen pixels from the bottom-left of the camera's viewport; z is the distance along the camera's forward axis.
        public Vector3 WorldToScreenPoint(Vector3 position) {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float aspect = pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;
            float halfH = orthographic ? orthographicSize : p.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float nx = p.x / (halfH * aspect), ny = p.y / halfH;
            return new Vector3(TargetWidth * rect.x + (nx + 1f) * 0.5f * pixelWidth, TargetHeight * rect.y + (ny + 1f) * 0.5f * pixelHeight, p.z);
        }
    }
}
