// Stand-in for UnityEngine.Camera (Unity engine): an orthographic camera over the whole screen that maps viewport and world points to screen pixels. Plain stand-in, not the product; it renders nothing.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] float m_OrthographicSize = 5f;

        public float aspect => Screen.width / (float)Screen.height;

        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var offset = position - transform.position;
            float pixelsPerUnit = Screen.height / (2f * m_OrthographicSize);
            return new Vector3(Screen.width / 2f + offset.x * pixelsPerUnit, Screen.height / 2f + offset.y * pixelsPerUnit, offset.z);
        }
    }
}
