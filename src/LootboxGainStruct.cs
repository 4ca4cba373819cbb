/*
 * Serializable group of scene references and a currency type for one loot box gain row; gainNb is
 * hidden in the Inspector.
 */
using TMPro;
using UnityEngine;

[System.Serializable]
public class LootboxGainStruct
{
    public GameObject container;
    public TextMeshProUGUI numLabel;
    public Renderer modelRenderer;
    public RectTransform upAnchor;
    public AttractedObjectSpawner spawner;
    public VirtualGoodType type;
    [HideInInspector]
    public int gainNb;
}
