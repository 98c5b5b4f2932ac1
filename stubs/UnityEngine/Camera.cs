// Stand-in for the Unity engine (not Unity's code): a perspective camera that looks along its transform's
// +z with a vertical field of view, its pixels the screen's. Screen points are in pixels from the
// bottom left, with z the depth in front of the camera; viewport points the same in 0..1.
using System;

namespace UnityEngine
{
    public class Camera : Component
    {
        public float fieldOfView = 60;

        // Half the view's height and width at depth 1.
        float HalfHeight { get { return (float)Math.Tan(fieldOfView * Math.PI / 360.0); } }
        float HalfWidth { get { return HalfHeight * Screen.width / Screen.height; } }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 c = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3(0.5f + c.x / (2 * HalfWidth * c.z), 0.5f + c.y / (2 * HalfHeight * c.z), c.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            Vector3 c = new Vector3((2 * s.x / Screen.width - 1) * HalfWidth * s.z, (2 * s.y / Screen.height - 1) * HalfHeight * s.z, s.z);
            return transform.position + transform.rotation * c;
        }

        public Ray ViewportPointToRay(Vector3 v)
        {
            Vector3 direction = new Vector3((2 * v.x - 1) * HalfWidth, (2 * v.y - 1) * HalfHeight, 1);
            return new Ray(transform.position, transform.rotation * direction);
        }

        public Ray ScreenPointToRay(Vector3 s)
        {
            return ViewportPointToRay(new Vector3(s.x / Screen.width, s.y / Screen.height, 0));
        }
    }
}
