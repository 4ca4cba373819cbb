/*
 * Makes every non-null shared material reassign its shader to the one found by that shader's own
 * name. The per-game-object entry point does this for each renderer beneath the object, including
 * inactive ones.
 */
using UnityEngine;

public static class ApplyShader
{

    /// <summary>
    /// Helper method: reload the original shader
    /// </summary>
    public static void ApplyOnRenderer(Renderer mr)
    {
        // All names are read before any shader is reassigned. A null slot keeps a null name and is
        // skipped again in the second loop.
        Material[] sharedMaterials = mr.sharedMaterials;
        string[] names = new string[sharedMaterials.Length];
        for (int i = 0; i < sharedMaterials.Length; i++)
        {
            names[i] = sharedMaterials[i] != null ? sharedMaterials[i].shader.name : null;
        }

        for (int i = 0; i < sharedMaterials.Length; i++)
        {
            if (sharedMaterials[i] != null) sharedMaterials[i].shader = Shader.Find(names[i]);
        }
    }

    public static void ApplyOnGameObject(GameObject go)
    {
        if (go == null) return;
        
        Renderer[] mrs = go.GetComponentsInChildren<Renderer>(true);
        if (mrs != null && mrs.Length > 0)
        {
            for (int i = 0; i < mrs.Length; i++)
            {
                ApplyOnRenderer(mrs[i]);
            }
        }
    }
}
