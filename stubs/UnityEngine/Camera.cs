// A stand-in for the Unity engine: an orthographic camera and the fixed screen.
namespace UnityEngine
{
	/// <summary>A camera looking down its forward (z) axis; orthographic is the mode the game uses.</summary>
	public class Camera : Behaviour
	{
		/// <summary>The camera being rendered (set while OnPostRender runs), else null.</summary>
		public static Camera current { get; internal set; }

		/// <summary>The first enabled camera tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType(typeof(Camera)))
					if (c.enabled && c.gameObject.tag == "MainCamera")
						return c;
				return null;
			}
		}

		public bool orthographic = true;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public RenderTexture targetTexture;

		/// <summary>The size in pixels of what the camera renders to: its target texture, else the screen.</summary>
		float pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		float pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		float? aspectSet;

		/// <summary>Width over height: of the pixel rect, unless set.</summary>
		public float aspect
		{
			get { return aspectSet ?? pixelWidth / pixelHeight; }
			set { aspectSet = value; }
		}

		/// <summary>World to camera space: the camera at the origin looking down -z (OpenGL convention).</summary>
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Matrix4x4 flip = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, -1));
				return flip * Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(transform.rotation), Vector3.one) * Matrix4x4.TRS(-transform.position, Quaternion.identity, Vector3.one);
			}
		}

		/// <summary>The orthographic projection of the view volume.</summary>
		public Matrix4x4 projectionMatrix
		{
			get { return Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane); }
		}

		/// <summary>A viewport point (0..1, z = distance in front of the camera) to the world.</summary>
		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector3 local = new Vector3((position.x * 2f - 1f) * orthographicSize * aspect, (position.y * 2f - 1f) * orthographicSize, position.z);
			return transform.position + transform.rotation * local;
		}

		Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3((local.x / (orthographicSize * aspect) + 1f) / 2f, (local.y / orthographicSize + 1f) / 2f, local.z);
		}

		/// <summary>A screen point in pixels (z = distance in front of the camera) to the world.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		/// <summary>The ray from the near plane through a screen point, along the camera's forward.</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), transform.forward);
		}
	}

	/// <summary>The screen, of a fixed size.</summary>
	public static class Screen
	{
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
	}
}
