using UnityEngine;

using StateData = TutorialManager.StateData;
using ValidationType = TutorialManager.ValidationType;

/// <summary>
/// The steps of every tutorial, leg by leg: a step belongs to the course leg it is sailed on. The
/// game configs are XML files under StreamingAssets/Tutorial; the wind blows from the north (world
/// +z) and StartPosition (x, y) is the world position (x, 0, y).
/// </summary>
public static class TutorialLessons
{
	private const string TUTORIAL = "Tutorial/Tutorial.xml";

	// The race tutorial: start line, windward mark left to starboard, leeward mark to port, finish on
	// the start line.
	public static readonly StateData[][] Tutorial =
	{
		new[]
		{
			_Message("StateTutoWelcome", TUTORIAL, 380f, 100f, 45f, 6f),
			_Message("StateTutoWind", TUTORIAL, 380f, 100f, 45f, 10f),
			_Step("StateTutoTack", TUTORIAL, 380f, 100f, 45f),
			_StartLine("StateTutoStartLine", TUTORIAL, 380f, 100f, 45f),
			_Step("StateTutoBuoys", TUTORIAL, 433f, 250f, 45f),
		},
		new[]
		{
			_Step("StateTutoBuoys2", TUTORIAL, 425f, 405f, -160f),
		},
		new[]
		{
			_Step("StateTutoCamera", TUTORIAL, 400f, 290f, 146f, true),
			_Step("StateTutoZoom", TUTORIAL, 400f, 290f, 146f, true),
			_StartLine("StateTutoFinishLine", TUTORIAL, 400f, 290f, 146f, true),
			_End("StateTutoEnd", TUTORIAL, 433f, 220f, 180f, 5f, true),
		},
	};

	public static readonly StateData Sandbox = _End("StateTutoFree", TUTORIAL, 300f, 300f, 40f, 0f, true);

	public static readonly StateData[][] RaceCourseTest =
	{
		new[] { _Step("StateTutoTestRaceCourse", TUTORIAL, 0f, 0f, 30f, true) },
	};

	public static readonly StateData[][][] Schools =
	{
		// 1. The wind drives the boat: a beam reach eastwards through two gates.
		new[]
		{
			new[]
			{
				_Message("StateTutoMessageSchool1_1", "Tutorial/School1.xml", 120f, 400f, 90f, 6f),
				_Message("StateTutoMessageSchool1_2", "Tutorial/School1.xml", 120f, 400f, 90f, 8f),
				_StartLine("StateTutoStartLineSchool1", "Tutorial/School1.xml", 150f, 400f, 90f),
				_Step("StateTutoBuoysSchool1_1", "Tutorial/School1.xml", 212f, 400f, 90f),
			},
			new[]
			{
				_Step("StateTutoBuoysSchool1_2", "Tutorial/School1.xml", 292f, 400f, 90f),
				_End("StateTutoEndSchool1", "Tutorial/School1.xml", 372f, 400f, 90f),
			},
		},
		// 2. Points of sail: bear away, luff up, then reach and run through five gates.
		new[]
		{
			new[]
			{
				_Message("StateTutoMessageSchool2_1", "Tutorial/School2.xml", 600f, 300f, -55f, 6f),
				_StartLine("StateTutoStartLineSchool2", "Tutorial/School2.xml", 600f, 300f, -55f),
				_Step("StateTutoTackSchool1", "Tutorial/School2.xml", 557.4f, 329.8f, -55f),
				_Step("StateTutoBuoysSchool2_1", "Tutorial/School2.xml", 518.1f, 357.3f, -125f),
			},
			new[]
			{
				_Step("StateTutoTackSchool2", "Tutorial/School2.xml", 442.7f, 304.6f, -125f),
				_Step("StateTutoBuoysSchool2_2", "Tutorial/School2.xml", 428f, 294.2f, -55f),
			},
			new[]
			{
				_Message("StateTutoMessageSchool2_4", "Tutorial/School2.xml", 342.3f, 345.9f, -90f, 4f),
				_Step("StateTutoBuoysSchool2_3", "Tutorial/School2.xml", 342.3f, 345.9f, -90f),
			},
			new[]
			{
				_Message("StateTutoMessageSchool2_2", "Tutorial/School2.xml", 268.3f, 335.5f, -150f, 6f),
				_Step("StateTutoBuoysSchool2_4", "Tutorial/School2.xml", 268.3f, 335.5f, -150f),
			},
			new[]
			{
				_Step("StateTutoBuoysSchool2_5", "Tutorial/School2.xml", 222.3f, 276.6f, -90f),
				_End("StateTutoEndSchool2", "Tutorial/School2.xml", 142.3f, 276.6f, -90f),
			},
		},
		// 3. Sailing upwind: close-hauled on both tacks, then two windward gates.
		new[]
		{
			new[]
			{
				_Message("StateTutoMessageSchool3_1", "Tutorial/School3.xml", 400f, 150f, 40f, 6f),
				_StartLine("StateTutoStartLineSchool3", "Tutorial/School3.xml", 400f, 150f, 40f),
				_Step("StateTutoTackHeadWind3_1", "Tutorial/School3.xml", 433.4f, 189.8f, 0f),
				_Step("StateTutoTackHeadWind3_2", "Tutorial/School3.xml", 433.4f, 189.8f, 40f),
				_Step("StateTutoBuoysHidden3_1", "Tutorial/School3.xml", 433.4f, 189.8f, -40f),
				_Step("StateTutoBuoysHidden3_2", "Tutorial/School3.xml", 433.4f, 189.8f, 40f),
				_Step("StateTutoBuoysSchool3_1", "Tutorial/School3.xml", 433.4f, 189.8f, 40f),
			},
			new[]
			{
				_Step("StateTutoBuoysSchool3_2", "Tutorial/School3.xml", 418f, 373.7f, -40f),
				_End("StateTutoEndSchool3", "Tutorial/School3.xml", 425.7f, 560.3f, 0f),
			},
		},
		// 4. Choosing the sail: gennaker up on the runs, jib back on the reach.
		new[]
		{
			new[]
			{
				_StartLine("StateTutoStartLineSchool4", "Tutorial/School4.xml", 150f, 500f, 90f),
				_Step("StateTutoBuoysSchool4_1", "Tutorial/School4.xml", 202f, 500f, 90f),
			},
			new[]
			{
				_Step("StateTutoSpiOutSchool1", "Tutorial/School4.xml", 270f, 488f, 180f),
				_Step("StateTutoBuoysSchool4_2", "Tutorial/School4.xml", 270f, 488f, 180f),
			},
			new[]
			{
				_Message("StateTutoMessageSchool2_3", "Tutorial/School4.xml", 282f, 400f, 90f, 6f),
				_Step("StateTutoSpiInSchool1", "Tutorial/School4.xml", 282f, 400f, 90f),
				_Step("StateTutoBuoysSchool4_3", "Tutorial/School4.xml", 282f, 400f, 90f),
			},
			new[]
			{
				_Step("StateTutoSpiOutSchool2", "Tutorial/School4.xml", 372.4f, 430.4f, 180f),
				_Step("StateTutoBuoysSchool4_4", "Tutorial/School4.xml", 372.4f, 430.4f, 180f),
				_End("StateTutoEndSchool4", "Tutorial/School4.xml", 372.4f, 330.4f, 180f),
			},
		},
		// 5. Steering like a champion: best VMG upwind and downwind, then a loop of gates.
		new[]
		{
			new[]
			{
				_StartLine("StateTutoStartLineSchool5", "Tutorial/School5.xml", 400f, 150f, 40f),
				_Step("StateTutoVMGSchool1", "Tutorial/School5.xml", 433.4f, 189.8f, 40f),
				_Step("StateTutoBuoysSchool5_1", "Tutorial/School5.xml", 433.4f, 189.8f, -40f),
			},
			new[]
			{
				_Step("StateTutoVMGSchool2", "Tutorial/School5.xml", 425.7f, 352.5f, 180f),
				_Step("StateTutoBuoysSchool5_2", "Tutorial/School5.xml", 425.7f, 352.5f, 180f),
			},
			new[]
			{
				_Step("StateTutoTackSchool5_1", "Tutorial/School5.xml", 434.9f, 206.8f, 180f),
				_Step("StateTutoBuoysSchool5_3", "Tutorial/School5.xml", 434.9f, 206.8f, 130f),
			},
			new[]
			{
				_Step("StateTutoBuoysSchool5_4", "Tutorial/School5.xml", 510.8f, 158.7f, 45f),
			},
			new[]
			{
				_Step("StateTutoBuoysSchool5_5", "Tutorial/School5.xml", 550.4f, 215.3f, -45f),
			},
			new[]
			{
				_Step("StateTutoBuoysSchool5_6", "Tutorial/School5.xml", 493.8f, 254.9f, -135f),
				_End("StateTutoEndSchool5", "Tutorial/School5.xml", 437.3f, 198.3f, -135f),
			},
		},
		// 6. The race tutorial's course: windward mark left to starboard, leeward mark to port, finish
		// on the start line.
		new[]
		{
			new[]
			{
				_Step("StateTutoCameraSchool", "Tutorial/School6.xml", 380f, 100f, 45f, true, false),
				_Step("StateTutoZoomSchool", "Tutorial/School6.xml", 380f, 100f, 45f, true, false),
				_StartLine("StateTutoStartLineSchool6", "Tutorial/School6.xml", 380f, 100f, 45f, true),
				_Step("StateTutoBuoys", "Tutorial/School6.xml", 433f, 250f, 45f, true),
			},
			new[]
			{
				_Step("StateTutoBuoys2", "Tutorial/School6.xml", 425f, 405f, -160f, true),
			},
			new[]
			{
				_StartLine("StateTutoFinishLine", "Tutorial/School6.xml", 400f, 290f, 146f, true),
				_End("StateTutoEndSchool6", "Tutorial/School6.xml", 433f, 220f, 180f, 0f, true),
			},
		},
		// 7. Keeping clear of the slow boat ahead (it starts past the start line, at half speed).
		new[]
		{
			new[]
			{
				_StartLine("StateTutoStartLineSchool7", "Tutorial/School7.xml", 560f, 310f, -90f),
				_Step("StateTutoGoAroundBoat", "Tutorial/School7.xml", 520f, 310f, -90f),
				_Step("StateTutoGoAroundBoatBackUpwind", "Tutorial/School7.xml", 520f, 310f, -90f),
			},
			new[]
			{
				_End("StateTutoEndSchool7", "Tutorial/School7.xml", 400f, 340f, -45f),
			},
		},
		// 8. Port gives way to starboard: reach the hidden gate upwind, then downwind under gennaker
		// (step 4), without crossing the other boat's course.
		new[]
		{
			new[]
			{
				_StartLine("StateTutoStartLineSchool8", "Tutorial/School8.xml", 400f, 200f, 40f),
				_Skip("StateTutoSkipLoadSchool", "Tutorial/School8.xml", 375f, 270f, 40f),
				_Step("StateTutoGoAroundBoatFrontUpwind", "Tutorial/School8.xml", 375f, 270f, 40f),
				_Skip("StateTutoSkipLoadSchool1", "Tutorial/School8.xml", 450f, 330f, -140f),
				_Step("StateTutoGoAroundBoatFrontDownwind", "Tutorial/School8.xml", 450f, 330f, -140f),
				_End("StateTutoEndSchool8", "Tutorial/School8.xml", 450f, 330f, -140f),
			},
		},
		// 9. Windward boat keeps clear: upwind on both tacks, then downwind (step 4), up to the
		// hidden lines.
		new[]
		{
			new[]
			{
				_Step("StateTutoPrioUnderWindUpwindLeft", "Tutorial/School9.xml", 400f, 300f, -39f),
				_Skip("StateTutoSkipLoadSchool", "Tutorial/School9.xml", 400f, 270f, 39f),
				_Step("StateTutoPrioUnderWindUpwindRight", "Tutorial/School9.xml", 400f, 270f, 39f),
				_Skip("StateTutoSkipLoadSchool1", "Tutorial/School9.xml", 450f, 360f, -132f),
				_Step("StateTutoPrioUnderWindDownwindLeft", "Tutorial/School9.xml", 450f, 360f, -132f),
				_Step("StateTutoPrioUnderWindDownwindRight", "Tutorial/School9.xml", 450f, 360f, -132f),
				_End("StateTutoEndSchool9", "Tutorial/School9.xml", 450f, 360f, -132f),
			},
		},
		// 10. Room at the mark: the other boat turns inside the three-length zone.
		new[]
		{
			new[]
			{
				_StartLine("StateTutoStartLineSchool10", "Tutorial/School10.xml", 500f, 200f, -41f),
				_Step("StateTutoThreeLenghPrio", "Tutorial/School10.xml", 465.9f, 239.2f, -41f),
				_End("StateTutoEndSchool10", "Tutorial/School10.xml", 465.9f, 239.2f, -41f),
			},
		},
	};

	/// <summary>
	/// A step that ends on success (after the validation delay) or on failure, with no time limit.
	/// </summary>
	private static StateData _Step(string name, string config, float x, float y, float heading, bool canChangeCamera = false, bool shouldHideStartLine = true)
	{
		return new StateData
		{
			Name = name,
			StreamingAssetsGameConfigFileName = config,
			StartPosition = new Vector2(x, y),
			StartHeading = heading,
			DurationS = -1f,
			ValidationDelayS = 1.5f,
			ValidationType = ValidationType.SucceedAndNoFail,
			CanChangeCamera = canChangeCamera,
			ShouldHideStartLineByDefault = shouldHideStartLine,
		};
	}

	private static StateData _StartLine(string name, string config, float x, float y, float heading, bool canChangeCamera = false)
	{
		StateData data = _Step(name, config, x, y, heading, canChangeCamera, false);
		data.ShouldHightLightStartLineByDefault = true;
		return data;
	}

	/// <summary>
	/// A panel step that moves on after durationS.
	/// </summary>
	private static StateData _Message(string name, string config, float x, float y, float heading, float durationS)
	{
		StateData data = _Step(name, config, x, y, heading, false, false);
		data.ValidationType = ValidationType.Timout;
		data.DurationS = durationS;
		data.ValidationDelayS = 0f;
		return data;
	}

	/// <summary>
	/// The last step: it waits for the player to quit, replay or skip.
	/// </summary>
	private static StateData _End(string name, string config, float x, float y, float heading, float validationDelayS = 0f, bool canChangeCamera = false)
	{
		StateData data = _Step(name, config, x, y, heading, canChangeCamera);
		data.ValidationType = ValidationType.None;
		data.ValidationDelayS = validationDelayS;
		return data;
	}

	/// <summary>
	/// A step that skips itself at once, so the next step starts from a reloaded scene.
	/// </summary>
	private static StateData _Skip(string name, string config, float x, float y, float heading)
	{
		return _End(name, config, x, y, heading);
	}
}
