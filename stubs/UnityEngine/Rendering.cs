// A stand-in for the Unity engine: rendering types that keep their settings and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>A shader, known by name.</summary>
	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			Shader s = new Shader();
			s.name = name;
			return s;
		}
	}

	/// <summary>A material: a colour and named float properties.</summary>
	public class Material : Object
	{
		public Color color = Color.white;
		Dictionary<string, float> floats = new Dictionary<string, float>();

		/// <summary>A blank material; the shader is not kept, nothing is drawn.</summary>
		public Material(Shader shader) { }

		/// <summary>A copy of another material.</summary>
		public Material(Material source)
		{
			name = source.name;
			color = source.color;
			floats = new Dictionary<string, float>(source.floats);
		}

		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }

		/// <summary>Would activate the pass for GL drawing; there is nothing to draw on.</summary>
		public bool SetPass(int pass) { return true; }
	}

	/// <summary>Draws an object; material makes a per-renderer copy of the shared material on first use.</summary>
	public class Renderer : Component
	{
		public bool enabled = true;
		Material shared;
		[System.NonSerialized] bool ownsMaterial;

		public Material sharedMaterial
		{
			get { return shared; }
			set { shared = value; ownsMaterial = false; }
		}

		public Material material
		{
			get
			{
				if (!ownsMaterial && shared != null)
				{
					Material copy = new Material(shared);
					copy.name = shared.name + " (Instance)";
					shared = copy;
					ownsMaterial = true;
				}
				return shared;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	/// <summary>A texture of some size.</summary>
	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	/// <summary>A texture a camera renders into.</summary>
	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}

	/// <summary>A particle emitter: keeps its settings, emits nothing.</summary>
	public class ParticleEmitter : Component
	{
		public bool emit = true;
		public float minSize = 0.1f;
		public float maxSize = 0.1f;
		public Vector3 worldVelocity;
	}

	/// <summary>Immediate-mode drawing; keeps the matrices, draws nothing.</summary>
	public static class GL
	{
		public const int LINES = 1;
		public const int QUADS = 7;

		static readonly Stack<Matrix4x4[]> stack = new Stack<Matrix4x4[]>();
		static Matrix4x4 projection = Matrix4x4.identity;

		public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;

		public static void PushMatrix() { stack.Push(new Matrix4x4[] { projection, modelview }); }
		public static void PopMatrix()
		{
			Matrix4x4[] top = stack.Pop();
			projection = top[0];
			modelview = top[1];
		}
		public static void LoadProjectionMatrix(Matrix4x4 mat) { projection = mat; }
		public static void LoadOrtho() { projection = Matrix4x4.Ortho(0, 1, 0, 1, -1, 100); modelview = Matrix4x4.identity; }
		public static void LoadIdentity() { modelview = Matrix4x4.identity; }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Vertex(Vector3 v) { }
		public static void Vertex3(float x, float y, float z) { }
		public static void TexCoord2(float x, float y) { }
	}

	/// <summary>Editor gizmos; draw nothing.</summary>
	public static class Gizmos
	{
		public static Color color { set { } }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawIcon(Vector3 center, string name) { }
	}
}
