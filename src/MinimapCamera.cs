using UnityEngine;


/// <summary>
/// Minimap camera: show the whole field, and a rectangle for the main camera's visibility.
/// </summary>
[AddComponentMenu("Camera/Minimap Camera")]
[RequireComponent(typeof(Camera))]
public class MinimapCamera : OrderedBehavior
{

	/// <summary>
	/// The material used to draw the lines detailing the main camera's position.
	/// </summary>
	public Material ViewRectMaterial;

	/// <summary>
	/// The width of the minimap texture.
	/// </summary>
	public int MinimapWidth = 256;

	/// <summary>
	/// The height of the minimap texture.
	/// </summary>
	public int MinimapHeight = 256;

	/// <summary>
	/// Initializes this instance.
	/// </summary>
	public void Awake0()
	{
		// The texture is sized once at start; changing MinimapWidth or MinimapHeight later has no
		// effect.
		camera.targetTexture = new RenderTexture(MinimapWidth, MinimapHeight, 0);
		// Matches the aspect to the texture so the minimap is not stretched.
		camera.aspect = (float)MinimapWidth / (float)MinimapHeight;
	}

	/// <summary>
	/// Called after the camera renders the scene.  Draw the camera rectangle (visibility) and stats.
	/// </summary>
	public void OnPostRender()
	{
		// Camera.current is the minimap camera here, while Camera.main gives the rectangle whose
		// outline is drawn.
		Camera camera = Camera.current;

		// Points of view-port area
		Vector2 point1 = Camera.main.ViewportToWorldPoint(new Vector3(0.0f, 0.0f));
		// Corners go in screen-rim order, so the pairs below trace a closed outline.
		Vector2 point2 = Camera.main.ViewportToWorldPoint(new Vector3(0.0f, 1.0f));
		Vector2 point3 = Camera.main.ViewportToWorldPoint(new Vector3(1.0f, 1.0f));
		Vector2 point4 = Camera.main.ViewportToWorldPoint(new Vector3(1.0f, 0.0f));

		// Begin drawing
		ViewRectMaterial.SetPass(0);

		// Create the projection matrix according to camera coord system
		GL.PushMatrix();
		GL.LoadProjectionMatrix(camera.projectionMatrix);
		// And the the modelview one
		GL.modelview = camera.worldToCameraMatrix;

		// Draw boundary lines
		GL.Begin(GL.LINES);

		// Boundary
		GL.Vertex(point1);
		GL.Vertex(point2);

		GL.Vertex(point2);
		GL.Vertex(point3);

		GL.Vertex(point3);
		GL.Vertex(point4);

		GL.Vertex(point4);
		GL.Vertex(point1);

		// Finish drawing
		GL.End();

		// Restore old matrixes

		GL.PopMatrix();
	}
}
