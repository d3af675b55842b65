using UnityEngine;

/// <summary>
/// Manually renders a background texture since Unity didn't want things be easy.
/// </summary>
[ExecuteInEditMode, AddComponentMenu("Camera/Background Renderer")]
public class BackgroundRenderer : MonoBehaviour
{
    public Material Background;

    public void OnPostRender()
    {
        // Draws a screen-filling quad in 0 to 1 orthographic space with this material, mapping
        // texture corners to screen corners.
        this.Background.SetPass(0);

        GL.PushMatrix();
        GL.LoadOrtho();
        GL.LoadIdentity();

        GL.Begin(GL.QUADS);

        GL.TexCoord2(0, 0); GL.Vertex3(0, 0, 0);
        GL.TexCoord2(0, 1); GL.Vertex3(0, 1, 0);
        GL.TexCoord2(1, 1); GL.Vertex3(1, 1, 0);
        GL.TexCoord2(1, 0); GL.Vertex3(1, 0, 0);

        GL.End();

        GL.PopMatrix();
    }
}
