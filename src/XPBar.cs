/*
 * Draws a level label and an XP bar whose width is the fraction of the current level's XP
 * threshold, and animates XP gains level by level. Thresholds come from the server settings and
 * are cached once found. Refresh sets the starting state and, for a gain, _Add splits it into
 * queued per-level targets. Update advances one tween at a time, dropping the finished target and
 * starting the next; once the queue is empty, _OnDone snaps the bar to the player's stored XP. On
 * enable with no tween running, _Init waits for player details and thresholds before that first
 * snap.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using TMPro;

public class XPBar : MonoBehaviour
{
	[SerializeField] private RectTransform			m_barTransform			= null;
	[SerializeField] private float					m_baseWidth				= 0f;
	[SerializeField] private TextMeshProUGUI		m_labelLevel			= null;

	private int										m_level					= 0;
	private int										m_xp					= 0;
	private float									m_percentage			= 0f;

	private List<int>								m_xpLevels				= null;

	private Tween									m_tween					= null;
	private List<AnimationTarget>					m_animationTargets		= new List<AnimationTarget>();
	/// <summary>
	/// One queued step within one level: XP moves from OrigXp to TargetXp against threshold MaxXp,
	/// and the level shown switches from OrigLevel to TargetLevel when the bar fills.
	/// </summary>
	[System.Serializable]
	private struct AnimationTarget
	{
		public int OrigXp;
		public int TargetXp;
		public int MaxXp;
		public int OrigLevel;
		public int TargetLevel;
	}

	private void			Awake()
	{
		// The bar's current rect width is used only when the inspector value is NaN; any other
		// value is kept as is.
		if (float.IsNaN(m_baseWidth))
		{
			m_baseWidth = m_barTransform.rect.width;
		}
	}

	private void			OnEnable()
	{
		if (m_tween == null)
		{
			StartCoroutine(_Init());
		}
	}

	private void			Update()
	{
		if (m_tween == null)
		{
			return;
		}

		// Anim update
		if (!m_tween.Update())
		{
			// Tween.Update returning false is treated as the current step being finished.
			m_animationTargets.RemoveAt(0);
			_AnimateNext();
		}
	}

	/// <summary>
	/// Returns null until the game manager, server settings and a non-empty level list exist; a
	/// found list is copied and then never reloaded.
	/// </summary>
	private List<int>		_XpLevels
	{
		get
		{
			if (m_xpLevels == null)
			{
				GameManager gameManager = GameManager.Instance;
				if (gameManager == null)
				{
					return null;
				}

				Services.GameSparks.ResponseServerSettings response = gameManager.ServerSettingsResponse;
				if (response == null)
				{
					return null;
				}

				SerializableServerSettings settings = response.serverSettings;
				if (settings == null)
				{
					return null;
				}

				SerializableServerSettings.XPSettings xpSettings = settings.xpSettings;
				if (xpSettings.xpLevels == null || xpSettings.xpLevels.Count == 0)
				{
					return null;
				}

				m_xpLevels = new List<int>(xpSettings.xpLevels);
			}

			return m_xpLevels;
		}
	}

	public bool				Refresh(int currentLevel, int currentXp, int xpToAdd = 0)
	{
		// Clearing the tween first stops Update from advancing an old animation.
		m_tween = null;

		if (!_Set(currentLevel, currentXp))
		{
			return false;
		}

		StopAllCoroutines();
		m_animationTargets.Clear();

		if (xpToAdd <= 0)
		{
			return true;
		}

		return _Add(xpToAdd);
	}

	private bool			_Add(int xpToAdd)
	{
		List<int> xpLevels = _XpLevels;
		if (xpLevels == null)
		{
			return false;
		}

		m_tween = null;

		{
			int animTargetCount = m_animationTargets.Count;

			// Queued targets are jumped to first; Refresh empties the queue, so a gain starts from
			// the state it was given.
			if (animTargetCount > 0)
			{
				{
					// Jump to last tween target
					AnimationTarget tmp = m_animationTargets[animTargetCount - 1];
					m_level = tmp.TargetLevel;
					m_xp = tmp.TargetXp;
					m_percentage = (float)tmp.TargetXp / tmp.MaxXp;
				}
				m_animationTargets.Clear();

				_RefreshDisplay();
			}
		}

		// At or beyond the last threshold there is no next level, so the bar is shown full.
		if (m_level >= xpLevels.Count)
		{
			m_xp = 0;
			m_percentage = 1f;

			_RefreshDisplay();

			return true;
		}

		int xp = m_xp;
		int lvl = m_level;
		int maxXp = xpLevels[lvl];
		// Each level crossed queues its own level-up. Example: levels [100, 200, 300], level 0 with
		// 80 XP, adding 250 gives 80→100 at level 0, 0→200 at level 1, then 0→30 at level 2.
		while (xpToAdd > maxXp - xp)
		{
			int toReachMax = maxXp - xp;
			m_animationTargets.Add(new AnimationTarget { OrigLevel = lvl, TargetLevel = ++lvl, OrigXp = xp, TargetXp = maxXp, MaxXp = maxXp });
			xpToAdd -= toReachMax;
			xp = 0;
			// At the last level the bar stays full and the rest of the XP is dropped.
			if (lvl >= xpLevels.Count)
			{
				_AnimateNext();
				return true;
			}
			maxXp = xpLevels[lvl];
		}

		m_animationTargets.Add(new AnimationTarget { OrigLevel = lvl, TargetLevel = lvl, OrigXp = xp, TargetXp = xp + xpToAdd, MaxXp = maxXp });
		_AnimateNext();

		return true;
	}

	private bool			_Set(int actualLevel, int actualXp)
	{
		List<int> xpLevels = _XpLevels;
		if (xpLevels == null)
		{
			return false;
		}

		if (actualLevel < 0)
		{
			actualLevel = 0;
		}

		if (actualXp < 0)
		{
			actualXp = 0;
		}

		// Levels past the list show a full bar with zero XP, and the level number is kept as
		// given.
		if (actualLevel >= xpLevels.Count)
		{
			m_level = actualLevel;
			m_xp = 0;
			m_percentage = 1f;
		}
		else
		{
			int xp = xpLevels[actualLevel];
			// Example: thresholds [100, 200], level 0 with 250 XP recurses to level 1 with 150 XP,
			// giving a 75% bar.
			if (actualXp >= xp)
			{
				return _Set(++actualLevel, actualXp - xp);
			}

			m_level = actualLevel;
			m_xp = actualXp;
			m_percentage = (float)actualXp / xp;
		}

		_RefreshDisplay();

		return true;
	}

	private void			_RefreshDisplay()
	{
		m_labelLevel.text = m_level.ToString();
		m_barTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_baseWidth * m_percentage);
	}

	private void			_AnimateNext(float timeS = 0.8f)
	{
		if (m_animationTargets.Count == 0)
		{
			_OnDone();
			return;
		}

		m_tween = new Tween(this);
		// Duration scales with the share of the bar crossed: going from 80 to 100 on a threshold
		// of 100 takes 0.2 × 0.8 s = 0.16 s.
		float animTimePercent = (float)(m_animationTargets[0].TargetXp - m_animationTargets[0].OrigXp) / m_animationTargets[0].MaxXp;
		m_tween.TweenFunctionFloat(_OnAnimation, m_animationTargets[0].OrigXp, m_animationTargets[0].TargetXp, Transitions.Type.easeOut, timeS * animTimePercent);
	}

	private void			_OnAnimation(float xp)
	{
		if (m_animationTargets.Count == 0)
		{
			return;
		}

		m_xp = Mathf.RoundToInt(xp);
		m_percentage = xp / m_animationTargets[0].MaxXp;

		// Within 1% of full, the bar counts as filled and shows the target level, so a level-up
		// appears as the bar completes.
		if (Mathf.Abs(1f - m_percentage) < 0.01f)
		{
			m_level = m_animationTargets[0].TargetLevel;
			m_xp = m_animationTargets[0].TargetXp;
			m_percentage = 1f;
		}
		else
		{
			m_level = m_animationTargets[0].OrigLevel;
		}

		_RefreshDisplay();
	}

	private void			_OnDone()
	{
		m_tween = null;
		GameSparksManager gsManager = GameSparksManager.Instance;
		PlayerDetails playerDetails = gsManager != null ? gsManager.playerDetails : null;
		if (playerDetails != null)
		{
			_Set(playerDetails.XP.level, (int)playerDetails.XP.points);
		}
	}

	private IEnumerator		_Init()
	{
		yield return new WaitUntil(() => GameSparksManager.Instance != null && GameSparksManager.Instance.playerDetails != null);
		yield return new WaitUntil(() => _XpLevels != null);
		_OnDone();
	}
}
