/*
 * Tints a decor hierarchy's sprites and mesh materials toward a colour, and undoes it on disable.
 * _Init caches the child renderers and the original sprite colours once. ApplyColor blends sprites
 * from those cached colours and writes a whitened lerp into each mesh's shared `_Tint` or
 * `_Color`; OnDisable restores the sprite colours and sets those material properties back to
 * white. A static cache of instances, refreshed on every enable and disable, lets ApplyColorToAll
 * push one colour to all of them.
 */
using UnityEngine;
using AlvaRen.Common.Config;

[ExecuteInEditMode]
public class DecorColorization : MonoBehaviour
{

    #region Static

    /// <summary>
    /// Filled lazily by Collection and replaced whenever any instance is enabled or disabled.
    /// </summary>
    private static DecorColorization[] _Collection = null;

    public static DecorColorization[] Collection {
        get {
            if (_Collection == null) {
                _Collection = Resources.FindObjectsOfTypeAll<DecorColorization>();
            }

            return _Collection;
        }
    }

    /// <summary>
    /// The default strength here is 0.45, below ApplyColor's own default of 0.5. Entries are
    /// null-checked because a cached instance may have been destroyed since the last refresh.
    /// </summary>
    public static void ApplyColorToAll(Color color, float strength = 0.45f)
    {
        var items = Collection;
        foreach (var item in items) {
            if (item != null)
                item.ApplyColor (color, strength);
        }
    }

    #endregion

    private SpriteRenderer[] m_spriteRenderers;
    private MeshRenderer[]   m_meshRenderers;
    private Color[]          m_startColorsSpriterRenderers;
    private bool             m_isInit;

    /// <summary>
    /// These remember the last applied pair; null and NaN mean nothing is applied yet, so the next
    /// ApplyColor runs in full.
    /// </summary>
    private Color? m_currentTint;
    private float m_currentStrength = float.NaN;

    #region Unity API

    private void Awake()
    {
        _Init ();
    }

    void OnEnable()
    {
        _Init ();
        _Collection = Resources.FindObjectsOfTypeAll<DecorColorization>();
    }

    void OnDisable()
    {
        _Init ();

        var count = m_spriteRenderers.Length;
        for (var i = 0; i < count; i++) {
            var spriteRenderer = m_spriteRenderers [i];
            if (spriteRenderer == null)
                continue;

            spriteRenderer.color = m_startColorsSpriterRenderers [i];
        }

        count = m_meshRenderers != null ? m_meshRenderers.Length : 0;
        for (var i = 0; i < count; i++) {
            var meshRenderer = m_meshRenderers [i];
            if (meshRenderer == null)
                continue;

            // Reset on current shared material that shouldn't be instanciation
            var sharedMaterial = meshRenderer.sharedMaterial;
            if (sharedMaterial == null)
                continue;

            // Resets every mesh's shared material to white, including lit-shader materials that
            // ApplyColor skips; because the material is shared, other renderers using it are reset
            // too.
            if (sharedMaterial.HasProperty ("_Tint"))
                sharedMaterial.SetColor ("_Tint", Color.white);
            else if (sharedMaterial.HasProperty ("_Color"))
                sharedMaterial.SetColor ("_Color", Color.white);
            else
                // No property tint found to be changed
                continue;
        }

        // Clearing the remembered tint makes the first ApplyColor after re-enabling write colours
        // again instead of returning early.
        m_currentStrength = float.NaN;
        m_currentTint = null;
        _Collection = Resources.FindObjectsOfTypeAll<DecorColorization>();
    }

    #endregion

    public void ApplyColor(Color color, float strength = 0.5f)
    {
        strength = Mathf.Clamp01 (strength);

        // The comparison happens after clamping, so ApplyColor(c, 1.5f) followed by ApplyColor(c,
        // 1f) skips the second call.
        if (m_currentTint.HasValue && m_currentTint.Value == color && !float.IsNaN(m_currentStrength)
            && m_currentStrength == strength)
            return;

        m_currentTint = color;
        m_currentStrength = strength;

        _Init ();

        var count = m_spriteRenderers.Length;
        for (var i = 0; i < count; i++) {
            var spriteRenderer = m_spriteRenderers [i];
            if (spriteRenderer == null)
                continue;

            // Blends from the original colour toward original times tint: white start, red tint
            // and strength 0.5 give (1, 0.5, 0.5). Starting from the cached colour keeps repeated
            // calls from compounding.
            spriteRenderer.color = Color.Lerp (m_startColorsSpriterRenderers [i], m_startColorsSpriterRenderers [i] * color, strength);
        }

        count = m_meshRenderers != null ? m_meshRenderers.Length : 0;
        for (var i = 0; i < count; i++) {
            var meshRenderer = m_meshRenderers [i];
            if (meshRenderer == null)
                continue;

            // Reset on current shared material that shouldn't be instanciation
            var sharedMaterial = meshRenderer.sharedMaterial;
            if (sharedMaterial == null)
                continue;

            // Ignore lit shader
            var shaderName = sharedMaterial.shader != null ? sharedMaterial.shader.name : null;
            if (!string.IsNullOrEmpty (shaderName) && shaderName.Contains ("/Lit/"))
                continue;

            // Meshes get Color.Lerp(white, color, strength) rather than a multiply of their old
            // value; a material with both properties only gets _Tint.
            if (sharedMaterial.HasProperty ("_Tint"))
                sharedMaterial.SetColor ("_Tint", Color.Lerp(Color.white, color, strength));
            else if (sharedMaterial.HasProperty ("_Color"))
                sharedMaterial.SetColor ("_Color", Color.Lerp(Color.white, color, strength));
            else
                // No property tint found to be changed
                continue;
        }
    }

    void _Init()
    {
        if (m_isInit)
            return;

        // Captured once, since m_isInit is never reset: children added later and sprite colours
        // changed afterwards are not picked up. This overload excludes inactive children.
        m_spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
        m_meshRenderers = GetComponentsInChildren<MeshRenderer> ();

        var count = m_spriteRenderers.Length;
        m_startColorsSpriterRenderers = new Color[count];

        for (var i = 0; i < count; i++) {
            var spriteRenderer = m_spriteRenderers [i];
            if (spriteRenderer == null) {
                m_startColorsSpriterRenderers [i] = Color.white;
                continue;
            }

            m_startColorsSpriterRenderers [i] = spriteRenderer.color;
        }

        m_isInit = true;
    }
}
