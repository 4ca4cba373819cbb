using System;
using System.Collections.Generic;
using UnityEngine;

// -> Usage
/*
 * Put this script on an object, i.e. root.
 * When it is enabled with ShouldPlayOnEnable, it will animate from orig using the set of SetupData.
 * Use StartTimeS to start the animation on each targets with delay.
 * Use DurationS to set the animation time to each tweens.
 * Use From to override initial values of animation otherwise it will use the Target's inital values.
 * Use To to set the target's destination.
 * Use TransitionType to choose the easing of the animation.
 * Use ShouldSetToOrigOnInit to reset the target to its orig values when playing.
 */

public class TweenAnimation : MonoBehaviour
{
	/// <summary>
	/// All tweens of this animation.
	/// </summary>
	[SerializeField] private SetupData[] m_setupData;

	/// <summary>
	/// true to play the animation when the object gets enabled.
	/// </summary>
	[SerializeField] private bool m_shouldPlayOnEnable;

	/// <summary>
	/// Whether the animation is playing.
	/// </summary>
	private bool m_isPlaying;

	/// <summary>
	/// Whether play was requested while disabled.
	/// </summary>
	private bool m_hasPushedPlay;

	private void Start()
	{
		_Setup();
	}

	private void OnEnable()
	{
		if(m_isPlaying) return;

		// A play request made while disabled is honoured on the next enable.
		if(m_shouldPlayOnEnable || m_hasPushedPlay) Play();
		else m_hasPushedPlay = false;
	}

	private void OnDisable()
	{
		Stop();
	}

	private void Update()
	{
		if(!m_isPlaying) return;

		// A null entry in the array is skipped here and in every other loop.
		int count = m_setupData != null ? m_setupData.Length : 0;
		for(int i=0; i<count; ++i)
		{
			SetupData data = m_setupData[i];
			if(data == null) continue;
			data.Update();
		}
	}

	/// <summary>
	/// Play all tweens.
	/// </summary>
	public bool Play()
	{
		int count = m_setupData != null ? m_setupData.Length : 0;
		for(int i=0; i<count; ++i)
		{
			SetupData data = m_setupData[i];
			if(data == null) continue;
			data.Play();
		}
		m_hasPushedPlay = false;
		m_isPlaying = true;
		return true;
	}

	/// <summary>
	/// Stop all tweens.
	/// </summary>
	public void Stop()
	{
		m_isPlaying = false;

		int count = m_setupData != null ? m_setupData.Length : 0;
		for(int i=0; i<count; ++i)
		{
			SetupData data = m_setupData[i];
			if(data == null) continue;
			data.Stop();
		}
	}

	/// <summary>
	/// Reset all tweens, returns true if at least one was reset.
	/// </summary>
	public bool Reset(bool isStop = false)
	{
		int count = m_setupData != null ? m_setupData.Length : 0;
		bool hasReset = false;
		for(int i=0; i<count; ++i)
		{
			SetupData data = m_setupData[i];
			if(data == null) continue;
			if(data.Reset(isStop)) hasReset = true;
		}
		return hasReset;
	}

	/// <summary>
	/// Group the tweens by type and target, then sort each group by time.
	/// </summary>
	private void _Setup()
	{
		int count = m_setupData != null ? m_setupData.Length : 0;
		if(count == 0) return;

		Dictionary<GameObject, List<SetupData>> positionData = new Dictionary<GameObject, List<SetupData>>();
		Dictionary<GameObject, List<SetupData>> rotationData = new Dictionary<GameObject, List<SetupData>>();
		Dictionary<GameObject, List<SetupData>> scaleData = new Dictionary<GameObject, List<SetupData>>();
		Dictionary<GameObject, List<SetupData>> alphaData = new Dictionary<GameObject, List<SetupData>>();
		Dictionary<GameObject, List<SetupData>> functionData = new Dictionary<GameObject, List<SetupData>>();

		for(int i=0; i<count; ++i)
		{
			SetupData data = m_setupData[i];
			if(data == null) continue;

			switch(data.Type)
			{
				case SetupData.AnimType.Alpha: _AddToGroup(alphaData, data); break;
				case SetupData.AnimType.Position: _AddToGroup(positionData, data); break;
				case SetupData.AnimType.RotationEuler: _AddToGroup(rotationData, data); break;
				case SetupData.AnimType.Scale: _AddToGroup(scaleData, data); break;
				case SetupData.AnimType.Function: _AddToGroup(functionData, data); break;
			}
		}

		_SortGroups(alphaData);
		_SortGroups(positionData);
		_SortGroups(rotationData);
		_SortGroups(scaleData);
		_SortGroups(functionData);
	}

	/// <summary>
	/// Add the data to the list of its target.
	/// </summary>
	private void _AddToGroup(Dictionary<GameObject, List<SetupData>> groups, SetupData data)
	{
		List<SetupData> list;
		// The out value is unused; the list is fetched again through the indexer after a possible
		// Add.
		if(!groups.TryGetValue(data.Target, out list))
		{
			// A null Target would throw here, since a Dictionary key cannot be null.
			groups.Add(data.Target, new List<SetupData>());
		}
		groups[data.Target].Add(data);
	}

	/// <summary>
	/// Sort every list of the groups.
	/// </summary>
	private void _SortGroups(Dictionary<GameObject, List<SetupData>> groups)
	{
		foreach(List<SetupData> list in groups.Values)
		{
			list.Sort(_SortSetupData);
			_SetupSortedSetupData(list);
		}
	}

	/// <summary>
	/// Sort by start time, then by duration.
	/// </summary>
	private int _SortSetupData(SetupData data1, SetupData data2)
	{
		if(data1.StartTimeS == data2.StartTimeS)
		{
			if(data1.DurationS == data2.DurationS) return 0;
			// Equal start times put the shorter tween first.
			return data1.DurationS <= data2.DurationS ? -1 : 1;
		}
		return data1.StartTimeS < data2.StartTimeS ? -1 : 1;
	}

	/// <summary>
	/// Chain sorted tweens of the same target so that each one starts where the previous one stopped.
	/// </summary>
	private void _SetupSortedSetupData(List<SetupData> allSetupData)
	{
		int count = allSetupData != null ? allSetupData.Count : 0;
		for(int i=0; i<count - 1; ++i)
		{
			SetupData current = allSetupData[i];
			SetupData next = allSetupData[i + 1];

			// Only the first tween of a chain snaps the target to its origin; later ones continue
			// from where it is.
			current.ShouldSetToOrigOnInit = i == 0;
			next.ShouldSetToOrigOnInit = false;

			// When the next tween starts before this one ends, this one is cut where it would be
			// at that moment. Example: duration 2, gap 0.5, linear easing ends it a quarter of the
			// way to To after 0.5 s.
			if(current.StartTimeS < next.StartTimeS)
			{
				float gapS = next.StartTimeS - current.StartTimeS;
				float ratio = gapS / current.DurationS;
				if(ratio > 1f) ratio = 1f;

				Vector3 reached = Vector3.Lerp(current.From, current.To, Transitions.getTransition(current.TransitionType, ratio));
				current.To = reached;
				current.DurationS = Mathf.Min(gapS, current.DurationS);
				next.From = reached;
			}
			else
			{
				next.From = current.From;
				current.To = next.To;
				current.DurationS = Mathf.Max(current.DurationS, next.DurationS);
				next.DurationS = current.DurationS;
			}
		}
	}

	#region Nested class
	
	/// <summary>
	/// Tween Animation Info.
	/// </summary>
	[Serializable]
	public class SetupData
	{
		/// <summary>
		/// Animation Type.
		/// </summary>
		[Serializable]
		public enum AnimType
		{
			Position,       // this uses anchoredPos for UI, localPosition for others
			RotationEuler,
			Function,
			Scale,
			Alpha,          // this expects CanvasGroup, otherwise it sets the alpha of the renderers in children whose material has _Color and _Tint properties
		}

		/// <summary>
		/// GameObject : Target gameobject.
		/// </summary>
		public GameObject Target;

		/// <summary>
		/// Animation Type
		/// </summary>
		public AnimType Type;

		/// <summary>
		/// Seconds : Animation delay from play
		/// </summary>
		public float StartTimeS;

		/// <summary>
		/// Seconds : Animation duration to animate or fading back up
		/// </summary>
		public float DurationS = 1f;

		/// <summary>
		/// (x, y, z) : To value
		/// </summary>
		public Vector3 To = Vector3.zero;

		/// <summary>
		/// (x, y, z) : From value, overwrite setup value on start if x and y are not NaN.
		/// </summary>
		public Vector3 From = new Vector3(float.NaN, float.NaN, float.NaN);

		/// <summary>
		/// Transition Type : Animation's easing type
		/// </summary>
		public Transitions.Type TransitionType;

		/// <summary>
		/// Is Init Called, for Update to check if need to init.
		/// </summary>
		private bool m_isInit;

		/// <summary>
		/// Whether the animation is playing.
		/// </summary>
		private bool m_isPlaying;

		/// <summary>
		/// Remaining delay time.
		/// </summary>
		private float m_remainingDelayTimeS;

		/// <summary>
		/// true to set the target to orig on init.
		/// </summary>
		public bool ShouldSetToOrigOnInit = true;

		/// <summary>
		/// Get Target CanvasGroup automatically if possible.
		/// </summary>
		private CanvasGroup _CanvasGroup
		{
			// Only UI targets, those with a RectTransform, get a CanvasGroup, and one is added if
			// missing.
			get
			{
				if(_RectTransform == null) return null;
				if(m_canvasGroup == null) m_canvasGroup = Target.GetOrAddComponent<CanvasGroup>();
				return m_canvasGroup;
			}
		}

		/// <summary>
		/// Get Target Transform if possible.
		/// </summary>
		private Transform _Transform
		{
			get { if(m_transform == null) m_transform = Target.transform; return m_transform; }
		}

		/// <summary>
		/// Get Target RectTransform if possible.
		/// </summary>
		private RectTransform _RectTransform
		{
			get { if(m_rectTransform == null) m_rectTransform = Target.GetComponent<RectTransform>(); return m_rectTransform; }
		}

		/// <summary>
		/// Get Target CanvasGroup automatically if possible.
		/// </summary>
		[SerializeField] private CanvasGroup m_canvasGroup;

		/// <summary>
		/// Function for UI animation
		/// </summary>
		private Action<float> m_function;

		/// <summary>
		/// tween motion object
		/// </summary>
		private Tween m_tween;

		/// <summary>
		/// Target RectTransform
		/// </summary>
		private RectTransform m_rectTransform;

		/// <summary>
		/// Target Transform
		/// </summary>
		private Transform m_transform;

		/// <summary>
		/// Target's init position
		/// </summary>
		private Vector3 m_origPosition;

		/// <summary>
		/// Target's init angle
		/// </summary>
		private Vector3 m_origEuler;

		/// <summary>
		/// Target's init scale
		/// </summary>
		private Vector3 m_origScale;

		/// <summary>
		/// Target's init alpha (if Type is Alpha)
		/// </summary>
		private float m_origAlpha;

		/// <summary>
		/// Target's init function value (if Type is Function)
		/// m_origFunctionValue = m_origAlpha for Type = Alpha without CanvasGroup
		/// </summary>
		private float m_origFunctionValue = float.NaN;

		/// <summary>
		/// Init this instance.
		/// </summary>
		public void Init(Action<float> forcedFunction = null, float origFunctionValue = 0f)
		{
			// Initialize orig values
			m_origAlpha = _CanvasGroup != null ? _CanvasGroup.alpha : 1f;
			m_origEuler = _Transform.localEulerAngles;
			m_origPosition = _RectTransform != null ? (Vector3)_RectTransform.anchoredPosition : _Transform.localPosition;
			m_origScale = _Transform.localScale;
			m_tween = new Tween(Target);

			// Override function
			m_function = null;
			// Init clears any earlier function each call, so a forced function must be passed
			// again on every Init.
			m_origFunctionValue = float.NaN;
			if(forcedFunction != null)
			{
				if(Type != AnimType.Function) Type = AnimType.Function;

				m_function = forcedFunction;
				m_origFunctionValue = origFunctionValue;
			}
			else if(Type == AnimType.Function)
			{
				// A Function tween without a function never sets m_isInit, so Reset returns false
				// and Play or Update stops it.
				return;
			}

			// Override From
			if(!float.IsNaN(From.x) && !float.IsNaN(From.y))
			{
				switch(Type)
				{
					case AnimType.Position:
						if(_RectTransform != null) // UI
						{
							m_origPosition = From;
							if(ShouldSetToOrigOnInit) _RectTransform.anchoredPosition = m_origPosition;
						}
						else
						{
							m_origPosition = From;
							if(ShouldSetToOrigOnInit) _Transform.localPosition = m_origPosition;
						}
						break;
					case AnimType.Function: if(!float.IsNaN(m_origFunctionValue) && ShouldSetToOrigOnInit) m_function(m_origFunctionValue); break;
					case AnimType.RotationEuler: m_origEuler = From; if(ShouldSetToOrigOnInit) _Transform.localEulerAngles = m_origEuler; break;
					case AnimType.Scale: m_origScale = From; if(ShouldSetToOrigOnInit) _Transform.localScale = m_origScale; break;
					case AnimType.Alpha:
						// CanvasGroup has alpha, otherwise use Function to animate
						if(_CanvasGroup != null) m_origAlpha = From.x;
						else m_origFunctionValue = m_origAlpha = From.x;
						if(ShouldSetToOrigOnInit) _SetAlpha(m_origAlpha);
						break;
				}
			}

			// Initialized
			m_isInit = true;
		}

		/// <summary>
		/// Reset this instance.
		/// </summary>
		/// <param name="isStop">true -> will not reset to orig even if the ShouldSetToOrigOnInit's true.</param>
		public bool Reset(bool isStop)
		{
			if(!m_isInit) return false;

			// Get value from initial value
			bool shouldSetToOrigOnInit = isStop ? false : ShouldSetToOrigOnInit;
			switch(Type)
			{
				case SetupData.AnimType.Position:
					m_tween.TweenPos(To, TransitionType, DurationS, 0f, _RectTransform != null);
					if(shouldSetToOrigOnInit)
					{
						if(_RectTransform != null) _RectTransform.anchoredPosition = m_origPosition;
						else _Transform.localPosition = m_origPosition;
					}
					break;
				case SetupData.AnimType.Function:
					m_tween.TweenFunctionFloat(m_function, m_origFunctionValue, To.x, TransitionType, DurationS, 0f);
					if(shouldSetToOrigOnInit && m_function != null) m_function(m_origFunctionValue);
					break;
				case SetupData.AnimType.RotationEuler:
					m_tween.TweenRotation(To, TransitionType, DurationS, 0f, _RectTransform != null, true);
					if(shouldSetToOrigOnInit) _Transform.localEulerAngles = m_origEuler;
					break;
				case SetupData.AnimType.Scale:
					m_tween.TweenScale(To, TransitionType, DurationS, 0f, _RectTransform != null);
					if(shouldSetToOrigOnInit) _Transform.localScale = m_origScale;
					break;
				case SetupData.AnimType.Alpha:
					m_tween.TweenAlpha(To.x, TransitionType.ToString(), DurationS, 0f);
					if(shouldSetToOrigOnInit) _SetAlpha(m_origAlpha);
					break;
				default: return false;
			}
			return true;
		}

		/// <summary>
		/// Start to update animation.
		/// </summary>
		public bool Play()
		{
			if(m_isPlaying) return false;

			// The delay is re-armed on every Play, so replays wait StartTimeS again.
			m_remainingDelayTimeS = StartTimeS;
			if(ShouldSetToOrigOnInit)
			{
				Init(m_function, m_origFunctionValue);
				if(!Reset(false)) return false;
			}
			m_isPlaying = true;
			return true;
		}

		/// <summary>
		/// Stop animation.
		/// </summary>
		public void Stop()
		{
			m_isPlaying = false;
		}

		/// <summary>
		/// Update animation.
		/// </summary>
		public void Update()
		{
			if(!m_isPlaying) return;

			// The delay
			if(m_remainingDelayTimeS >= 0f)
			{
				m_remainingDelayTimeS = m_remainingDelayTimeS - Time.deltaTime;
				if(m_remainingDelayTimeS > 0f) return;

				if(!m_isInit) Init();
				if(!Reset(false))
				{
					m_isPlaying = false;
					return;
				}
			}

			// The tween reports false when finished, which ends this tween; the parent flag stays
			// set.
			if(!m_tween.Update())
			{
				m_isPlaying = false;
			}
		}

		/// <summary>
		/// Overwrite alpha value on the CanvasGroup, or on the renderers in children otherwise.
		/// </summary>
		private void _SetAlpha(float value)
		{
			CanvasGroup canvasGroup = _CanvasGroup;
			if(canvasGroup != null) 
			{
				canvasGroup.alpha = value;
				return;
			}

			Renderer[] renderList = Target.GetComponentsInChildren<Renderer>();
			int count = renderList != null ? renderList.Length : 0;
			for(int i=0; i<count; ++i)
			{
				Renderer render = renderList[i];
				if(render == null) continue;
				// Renderers need a _Color property; others are left untouched.
				if(render.material == null || !render.material.HasProperty("_Color")) continue;

				Color col = render.material.color;
				// Applies the stored origin alpha, not the value argument, for renderer targets.
				col.a = m_origAlpha;
				render.material.color = col;
			}
		}
	}
	#endregion
}
