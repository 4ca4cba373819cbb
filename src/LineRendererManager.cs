/// <summary>
/// Adds nothing of its own to the inherited OpenGlRenderer behaviour.
/// </summary>
public class LineRendererManager : OpenGlRenderer<LineRendererManager>
{
}
