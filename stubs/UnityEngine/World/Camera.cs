// Stand-in for the Unity engine: cameras (real perspective and orthographic projection over the whole screen; nothing is drawn) and the audio listener.
using System.Linq;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;

		float? aspectValue;

		/// <summary>Width over height: the screen's unless set.</summary>
		public float aspect { get { return aspectValue ?? (float)pixelWidth / pixelHeight; } set { aspectValue = value; } }
		public void ResetAspect() { aspectValue = null; }

		/// <summary>The camera draws to the whole screen.</summary>
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }

		/// <summary>The first enabled camera tagged "MainCamera".</summary>
		public static Camera main
		{
			get { return FindObjectsOfType<Camera>().Where(c => c.enabled && c.CompareTag("MainCamera")).FirstOrDefault(); }
		}

		// Half the view's height and width at one unit of depth (perspective) or in all (orthographic).
		Vector2 HalfExtent()
		{
			var halfHeight = orthographic ? orthographicSize : (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(halfHeight * aspect, halfHeight);
		}

		/// <summary>Viewport (0..1 from the bottom left; z the distance in front of the camera) of a world point.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			var half = HalfExtent();
			var scale = orthographic ? 1f : (local.z == 0f ? 0f : 1f / local.z);
			return new Vector3(0.5f + 0.5f * local.x * scale / half.x, 0.5f + 0.5f * local.y * scale / half.y, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			var half = HalfExtent();
			var depthScale = orthographic ? 1f : position.z;
			var local = new Vector3((2f * position.x - 1f) * half.x * depthScale, (2f * position.y - 1f) * half.y * depthScale, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 ViewportToScreenPoint(Vector3 position) { return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z); }
		public Vector3 ScreenToViewportPoint(Vector3 position) { return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z); }

		/// <summary>Screen pixels (from the bottom left; z the distance in front of the camera) of a world point.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

		/// <summary>The ray from the near plane through a viewport point.</summary>
		public Ray ViewportPointToRay(Vector3 position)
		{
			var origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
		}

		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}
}
