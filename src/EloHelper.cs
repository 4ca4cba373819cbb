/*
 * Animates an Elo counter. Points arrive through the magnet, whose collision callback raises
 * targetElo. Update then walks displayedElo toward that target by one point per frame, redrawing
 * the text and pulsing its scale. Init sets both values at once, without animation.
 */
using UnityEngine;
using TMPro;

public class EloHelper : MonoBehaviour
{
  [SerializeField]
  private TextMeshProUGUI eloDisplay;

  private float moveSpeed = 1.0f;
  [Header("Animation")]
  [SerializeField]
  private Vector2 scaleBounds = new Vector2(.5f, 1.6f);
  private float scaleSpeed = 0.02f;

  [SerializeField]
  private MagnetHelper eloMagnet;

  private RectTransform eloTextTransform;

  private float targetElo, displayedElo;

  private void Awake()
  {
    if (eloMagnet != null)
    {
      eloMagnet.OnMagnetCollisionDone += OnMagnetCollisionDone;
    }
    if (eloDisplay != null)
    {
      eloTextTransform = eloDisplay.GetComponent<RectTransform>();
    }
  }

  public void Init(int currentElo)
  {
    this.targetElo = currentElo;
    this.displayedElo = currentElo;
    this.DisplayPoints();
  }

  private void DisplayPoints()
  {
    if (eloDisplay != null)
    {
      // The group format splits digits with a space, so 12345 shows as "12 345"; Trim drops the
      // leading space left for values under 1000.
      eloDisplay.text = string.Format("{0:### ###}", displayedElo).Trim();
    }
  }

  private void AdjustScale(float delta = 0f)
  {
    if (eloTextTransform != null)
    {
      if (delta != 0f)
      {
        // Any change snaps the scale to 1.6 on a gain or 0.5 on a loss; once the values match, the
        // scale steps back to 1 by 0.02 per frame.
        eloTextTransform.localScale = Vector3.one * (delta > 0 ? scaleBounds.y : scaleBounds.x);
      }
      else if (eloTextTransform.localScale != Vector3.one)
      {
        eloTextTransform.localScale = Vector3.MoveTowards(eloTextTransform.localScale, Vector3.one, scaleSpeed);
      }
    }
  }

  public void OnEloWon(int nb, MagnetableSource eloSource)
  {
    if (this.eloMagnet == null)
    {
      Debug.LogWarning("eloMagnet null");
      return;
    }
    this.eloMagnet.Activate(nb, 1f, eloSource);
  }

  public void Update()
  {
    float delta = 0;
    if (this.targetElo != this.displayedElo)
    {
      float ancient = displayedElo;
      // With moveSpeed 1, going from 1000 to 1005 takes five frames.
      this.displayedElo = Mathf.MoveTowards(displayedElo, this.targetElo, moveSpeed);
      DisplayPoints();
      delta = displayedElo - ancient;
    }

    AdjustScale(delta);
  }

  private void OnMagnetCollisionDone(MagnetableAttributes attributes)
  {
    // The weight is truncated to an integer before being added.
    this.targetElo += (int)attributes.weight;
  }

  // TESTS  METHODS to call in editor debug !
  public void TestRandomEloWon(int eloPoints)
  {
    try
    {
      // Sends the points through the first source on the "ELO" layer, so they travel the same
      // magnet path as in play; any exception is only logged.
      MagnetableSource[] scripts = FindObjectsOfType(typeof(MagnetableSource)) as MagnetableSource[];

      foreach (var script in scripts)
      {
        if (script.MagnetLayer == "ELO")
        {
          PlayerInfoHelper.OnEloPointsEarned(eloPoints, script);
          break;
        }
      }
    }
    catch (System.Exception e)
    {
      Debug.LogError("Exception: " + e.Message);
    }
  }
}
