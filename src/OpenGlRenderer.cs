using UnityEngine;
using UnityEngine.Events;

public abstract class OpenGlRenderer<T> : Singleton<T> where T: OpenGlRenderer<T>
{
    public static Material LineMaterial { get; private set; }
    
    [SerializeField] private UnityEvent onRenderLines3D = new UnityEvent();
    [SerializeField] private UnityEvent onRenderLines2D = new UnityEvent();

    public event UnityAction OnRenderLines3D
    {
        add { this.onRenderLines3D.AddListener(value); }
        remove { this.onRenderLines3D.RemoveListener(value); }
    }

    public event UnityAction OnRenderLines2D
    {
        add { this.onRenderLines2D.AddListener(value); }
        remove { this.onRenderLines2D.RemoveListener(value); }
    }

    private static void CreateLineMaterial()
    {
        if (OpenGlRenderer<T>.LineMaterial == null)
        {
            // Unity has a built-in shader that is useful for drawing simple colored things.
            var shader = Shader.Find("Hidden/Internal-Colored");
            // The material is static per closed generic type, so each T derived from this class
            // builds and keeps its own line material.
            OpenGlRenderer<T>.LineMaterial = new Material(shader);
            // HideAndDontSave keeps the material out of the hierarchy and out of scene unloads, so
            // it lives until the process ends.
            OpenGlRenderer<T>.LineMaterial.hideFlags = HideFlags.HideAndDontSave;
            // Turn on alpha blending
            OpenGlRenderer<T>.LineMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            OpenGlRenderer<T>.LineMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            // Culling and depth writes are off so lines draw from either side and never hide later
            // geometry.
            OpenGlRenderer<T>.LineMaterial.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
            OpenGlRenderer<T>.LineMaterial.SetInt("_ZWrite", 0);
        }
    }
    

    protected OpenGlRenderer() { }
    
    /// <summary>
    /// Draws 3D lines in the current camera space first, then 2D lines in pixel space, each batch
    /// between its own push and pop.
    /// </summary>
    public void OnPostRenderGl()
    {
        OpenGlRenderer<T>.CreateLineMaterial();
        // SetPass must run before GL.Begin, or the immediate-mode lines draw with whatever shader
        // state is left over.
        OpenGlRenderer<T>.LineMaterial.SetPass(0);

        //  3D Lines
        GL.PushMatrix();
        GL.Begin(GL.LINES);
        if (onRenderLines3D != null) onRenderLines3D.Invoke();
        GL.End();
        GL.PopMatrix();

        //  2D Lines
        GL.PushMatrix();
        // The pixel matrix is loaded before GL.Begin, so 2D listeners pass screen pixel
        // coordinates with the origin at the bottom left.
        GL.LoadPixelMatrix();
        GL.Begin(GL.LINES);
        if (onRenderLines2D != null) onRenderLines2D.Invoke();
        GL.End();
        GL.PopMatrix();
    }
}
