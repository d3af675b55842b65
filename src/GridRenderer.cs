using UnityEngine;


/// <summary>
/// Draws a grid of lines.  From
/// http://wiki.unity3d.com/index.php?title=DrawLinesFaster ,
/// with:
///     *  Conversion to C#, 
///     *  Special rendering of origin guides,
///     *  Color modulated with line width allowed,
///     *  Variable width allowed,
///     *  Dynamic resolution to maintain visible lines around the screen,
///     *  Smooth transition between resolution choices for zooming,
///     *  Clipping to world boundaries,
/// </summary>
[AddComponentMenu("Camera/Grid Renderer")]
public class GridRenderer : MonoBehaviour
{

	/// <summary>
	/// The material used to draw grid lines.
	/// </summary>
	public Material LineMaterial;

	/// <summary>
	/// The material used to draw the origin lines (the y and x axes).
	/// </summary>
	public Material OriginLineMaterial;

	/// <summary>
	/// The material used to draw the world border lines.
	/// </summary>
	public Material BorderLineMaterial;

	/// <summary>
	/// Approximately how many lines the grid should draw across the screen.
	/// Acutal number of lines varies with resolution and zoom levels.
	/// </summary>
	public int DesiredLinesAcross = 4;

	/// <summary>
	/// The percentage that the grid should increase/decrease its resolution
	/// at any time (raised once factor).
	/// </summary>
	public int ResolutionIncrementFactor = 2;

	/// <summary>
	/// The bottom left X value of the drawable borders of the world.
	/// The world extends infinitely beyond this point, but is not drawn
	/// further away.
	/// </summary>
	public float LeftBorder = -200.0f;

	/// <summary>
	/// The top right X value of the drawable borders of the world.
	/// The world extends infinitely beyond this point, but is not drawn
	/// further away.
	/// </summary>
	public float RightBorder = 200.0f;

	/// <summary>
	/// The top left Y value of the drawable borders of the world.
	/// The world extends infinitely beyond this point, but is not drawn
	/// further away.
	/// </summary>
	public float TopBorder = 200.0f;

	/// <summary>
	/// The bottom right Y value of the drawable borders of the world.
	/// The world extends infinitely beyond this point, but is not drawn
	/// further away.
	/// </summary>
	public float BottomBorder = -200.0f;

	/// <summary>
	/// Private variable, temporary material based on a branch from LineMaterial.
	/// We don't want to instantiate a material each render because that's a lot of
	/// memory allocations.  We want to instantiate a material just once.
	/// </summary>
	private Material _mat;

	/// <summary>
	/// Initializes this instance.
	/// </summary>
	public void Awake()
	{
		// One copy is made at start so the per-frame alpha changes do not edit the shared
		// LineMaterial asset.
		_mat = new Material(LineMaterial);
	}

	/// <summary>
	/// Called when this object is destroyed.
	/// Clean up temporary material.
	/// </summary>
	public void OnDestroy()
	{
		// Destroy is deferred and is meant for play mode; in the editor outside play mode
		// DestroyImmediate is used instead.
		if (Application.isPlaying)
		{
			Destroy(_mat);
		}
		else
		{
			DestroyImmediate(_mat);
		}
	}

	/// <summary>
	/// Called after the camera finishes rendering the scene.
	/// Draws the grid.
	/// </summary>
	public void OnPostRender()
	{
		// Number of units across the screen. The square root of 2 can be used if
		// line lengths should be based on the diagonal instead of the width or height.

		float unitsAcross = Camera.current.orthographicSize * 2.0f / DesiredLinesAcross;

		// Dynamic resolution increases if the camera moves zooms far away,
		// and decreases if the camera zooms closer in, using power of ResolutionIncrementFactor
		// to do so -- if factor is 5, resolution is 5, 25, 125, 625, etc.

		int resolution = 1;

		// Smallest power of ResolutionIncrementFactor at or above unitsAcross; a factor of 1 or
		// less never ends this loop.
		while (resolution < unitsAcross)
		{
			resolution *= ResolutionIncrementFactor;
		}

		float lowerResolution = (float)resolution / ResolutionIncrementFactor;
		float higherResolution = resolution;
		// Fades from the finer grid to the coarser one across the band: with factor 2, unitsAcross
		// 6 and resolution 8, alpha is 1 - (6-4)/(8-4) = 0.5.
		float alpha = Mathf.Lerp(1.0f, 0.0f, (unitsAcross - lowerResolution) / (higherResolution - lowerResolution));

		if (resolution == 1)
		{
			// At resolution 1 there is no finer grid to fade from, so one full-opacity pass is
			// drawn.
			RenderGrid(1, 1.0f);
		}
		else
		{
			// Two passes cross-fade, so lines do not pop when the resolution steps during a zoom.
			RenderGrid(resolution / ResolutionIncrementFactor, alpha);
			RenderGrid(resolution, 1.0f - alpha);
		}
	}

	/// <summary>
	/// Renders the grid with a given resolution and opacity.
	/// </summary>
	/// <param name='resolution'>The Resolution (longitudinal spacing between lines) to use.</param>
	/// <param name='alpha'>The Opacity (alpha) to draw the lines with.</param>
	private void RenderGrid(int resolution, float alpha)
	{
		// Camera.current is used because this runs in OnPostRender for whichever camera is
		// rendering.
		Camera camera = Camera.current;

		// Determine what we should be rendering - clip to the screen.
		Rect acrossScreen = new Rect(
							camera.transform.position.x - camera.orthographicSize * camera.aspect,
							camera.transform.position.y - camera.orthographicSize,
							camera.orthographicSize * 2.0f * camera.aspect,
							camera.orthographicSize * 2.0f
							);

		// Clip as well to the limits specified

		if (acrossScreen.xMin < LeftBorder)
		{
			acrossScreen.xMin = LeftBorder;
		}

		if (acrossScreen.xMax > RightBorder)
		{
			acrossScreen.xMax = RightBorder;
		}

		if (acrossScreen.yMin < BottomBorder)
		{
			acrossScreen.yMin = BottomBorder;
		}

		if (acrossScreen.yMax > TopBorder)
		{
			acrossScreen.yMax = TopBorder;
		}

		// Set color
		Color color = LineMaterial.color;
		// Alpha multiplies the base colour's alpha, so a half-transparent LineMaterial stays at
		// most half visible.
		color.a *= alpha;

		_mat.color = color;

		// Begin drawing
		_mat.SetPass(0);

		// Create the projection matrix according to camera coord system
		GL.PushMatrix();
		// GL draws in world coordinates with the same projection as the camera, so lines line up
		// with scene objects.
		GL.LoadProjectionMatrix(camera.projectionMatrix);
		// And the the modelview one
		GL.modelview = camera.worldToCameraMatrix;

		// Draw particular grid lines the current resolution would touch on
		GL.Begin(GL.LINES);

		// Casting to int truncates toward zero, so for negative yMin the first line may fall just
		// below the clipped edge; e.g. yMin -7, resolution 4 starts at -4.
		for (int y = (int)(acrossScreen.yMin / resolution) * resolution;
			y < acrossScreen.yMax;
			y += resolution)
		{
			GL.Vertex3(acrossScreen.xMin, y, 0.0f);
			GL.Vertex3(acrossScreen.xMax, y, 0.0f);
		}

		for (int x = (int)(acrossScreen.xMin / resolution) * resolution;
			x < acrossScreen.xMax;
			x += resolution)
		{
			GL.Vertex3(x, acrossScreen.yMin, 0.0f);
			GL.Vertex3(x, acrossScreen.yMax, 0.0f);
		}

		// Finish drawing
		GL.End();

		// Draw origin lines
		if (OriginLineMaterial != null)
		{
			OriginLineMaterial.SetPass(0);

			GL.Begin(GL.LINES);

			// Origin lines span only the clipped view, so they stop at the world border.
			GL.Vertex3(acrossScreen.xMin, 0, 0.0f);
			GL.Vertex3(acrossScreen.xMax, 0, 0.0f);

			GL.Vertex3(0, acrossScreen.yMin, 0.0f);
			GL.Vertex3(0, acrossScreen.yMax, 0.0f);

			GL.End();
		}

		// Draw border lines
		if (BorderLineMaterial != null)
		{
			BorderLineMaterial.SetPass(0);

			GL.Begin(GL.LINES);

			// Left
			GL.Vertex3(LeftBorder, BottomBorder, 0.0f);
			GL.Vertex3(LeftBorder, TopBorder, 0.0f);

			// Top
			GL.Vertex3(LeftBorder, TopBorder, 0.0f);
			GL.Vertex3(RightBorder, TopBorder, 0.0f);

			// Right
			GL.Vertex3(RightBorder, TopBorder, 0.0f);
			GL.Vertex3(RightBorder, BottomBorder, 0.0f);

			// Bottom
			GL.Vertex3(RightBorder, BottomBorder, 0.0f);
			GL.Vertex3(LeftBorder, BottomBorder, 0.0f);

			GL.End();
		}

		// Restore old matrixes

		GL.PopMatrix();
	}
}
