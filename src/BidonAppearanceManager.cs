/*
 * Applies a material chosen by a type string to the direct children of a container, then on
 * request sets halo visibility, sizes, tint and particle emission for that same type. The
 * constructor stores the type, and SetEffectDisplay switches on it later. "magic", "win3", "win2"
 * and "win1" each have a set look, and any other type gets win1's sizes with the special halo
 * hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class BidonAppearanceManager
{
    string type;

    public BidonAppearanceManager(string _bidonType,Transform container)
    {
        type = _bidonType;
        // Resources.Load returns null when no material exists at that path, so an unknown type
        // falls back to the win1 material.
        Material mat = Resources.Load<Material>("Materials/Bidon/" + type);
        if(!mat)
            mat = Resources.Load<Material>("Materials/Bidon/win1");

        MeshRenderer m;
        // Enumerating a Transform yields only its direct children, not deeper descendants;
        // children without a MeshRenderer are skipped.
        foreach (var obj in container)
        {
            m= ((Transform)obj).GetComponent<MeshRenderer>();
            if (m)
                m.material = mat;
        }
    }

    public void SetEffectDisplay(
        bool isReady,
        GameObject haloSpe,
        RectTransform rayonBack, RectTransform halo, GameObject haloMagic,
        ParticleSystem particle)
    {
        // The emission module is a handle onto the live particle system, so setting fields on this
        // local copy changes the system itself.
        var emission = particle.emission;
        // When not ready, only haloSpe and emission are switched off; halo sizes, haloMagic and
        // the emission rate keep whatever an earlier ready call set.
        if (!isReady)
        {
            haloSpe.SetActive(false);
            emission.enabled = false;
        }
        else
        {
            emission.enabled = true;
            if (type == "magic")
            {
                haloSpe.SetActive(true);
                haloSpe.GetComponent<Image>().color = Color.white;
                rayonBack.sizeDelta = new Vector2(500, 500);
                halo.sizeDelta = new Vector2(400, 400);

                haloMagic.SetActive(true);

                emission.rateOverTime = 10;
            }
            else if(type == "win3")
            {
                haloSpe.SetActive(true);
                haloSpe.GetComponent<Image>().color = new Color(1, 0.95f, 0.7f);
                rayonBack.sizeDelta = new Vector2(450, 450);
                halo.sizeDelta = new Vector2(350, 350);

                haloMagic.SetActive(false);

                emission.rateOverTime = 5;
            }
            else if (type == "win2")
            {
                haloSpe.SetActive(true);
                // win2 tints the special halo white at 25% alpha, unlike win3's opaque warm tint.
                haloSpe.GetComponent<Image>().color = new Color(1, 1, 1, 0.25f);
                rayonBack.sizeDelta = new Vector2(425, 425);
                halo.sizeDelta = new Vector2(325, 325);

                haloMagic.SetActive(false);

                emission.rateOverTime = 0;
            }
            else if (type == "win1")
            {
                haloSpe.SetActive(false);
                rayonBack.sizeDelta = new Vector2(400, 400);
                halo.sizeDelta = new Vector2(300, 300);

                haloMagic.SetActive(false);

                emission.rateOverTime = 0;
            }
            else
            {
                haloSpe.SetActive(false);

                rayonBack.sizeDelta = new Vector2(400, 400);
                halo.sizeDelta = new Vector2(300, 300);

                haloMagic.SetActive(false);

                emission.rateOverTime = 0;
            }
        }
    }
}
