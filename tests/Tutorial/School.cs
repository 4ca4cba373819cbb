using System;
using System.Collections.Generic;
using Tests.Support;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Tests.Tutorial
{
	/// <summary>What the school tests share: a lobby with a signed-in guest, the lobby's school buttons, and
	/// a helm that sails the local boat as a player does.</summary>
	public static class School
	{
		public static FSM Fsm { get { return TutorialManager.Instance.StateMachine; } }

		public static string Scene { get { return Singleton<GameManager>.Instance.SceneController.CurrentScene; } }

		/// <summary>Boots to the lobby; unless newGuest, the sailing school counts as begun, as the game records
		/// it, so the lobby does not send the player to lesson 1 by itself.</summary>
		public static GameRun ToLobby(string folder = null, bool newGuest = false)
		{
			var run = GameRun.Start(folder);
			if (!newGuest) PlayerPrefs.SetInt("OBRAREN_TutorialDone", 1);
			bool ok = run.Until(() =>
			{
				if (Scenes.GuestButtonShown && !GameSparks.Core.GS.Authenticated) Scenes.PressGuestButton();
				return Singleton<PlayerManager>.Instance != null && Singleton<PlayerManager>.Instance.IsLobbyLoaded;
			}, 60f);
			if (!ok) throw new TimeoutException("The lobby did not load:\n" + string.Join("\n", run.Exceptions));
			return run;
		}

		/// <summary>A lesson button of the lobby's school menu (or the replay-the-tutorial button), tapped.</summary>
		public static void PressMenuButton(int lesson)
		{
			MonoBehaviour button;
			if (lesson > 0)
			{
				var school = Scenes.Blank<TutorialSchoolButton>("SchoolButton" + lesson);
				Scenes.Set(school, "m_tutorialSchoolNum", lesson);
				button = school;
			}
			else button = Scenes.Blank<TutorialReplayButton>("TutorialReplayButton");
			var uiButton = (Button)button.GetType().GetField("m_button", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(button);
			uiButton.onClick.AddListener(() => button.SendMessage("OnClick"));
			button.gameObject.SetActive(true);
			ExecuteEvents.Execute(uiButton.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		}

		/// <summary>The lobby's sailing school screen (inactive until the player opens it): ten lesson rows,
		/// their pictures, the lesson card with its launch button, and the end-of-school reward window.</summary>
		public static LobbyMissionManager SchoolScreen()
		{
			var screen = Scenes.Blank<LobbyMissionManager>("SchoolMenu");
			var rows = new List<InfoMissionSelector>();
			var pictures = new List<Sprite>();
			for (int i = 1; i <= TutorialManager.SCHOOL_COUNT; i++)
			{
				var row = Scenes.Blank<InfoMissionSelector>("Lesson" + i, screen.transform);
				row.gameObject.AddComponent<CanvasGroup>();
				row.gameObject.SetActive(true);
				rows.Add(row);
				pictures.Add(Resources.Load<Sprite>("Lesson" + i));
			}
			Scenes.Set(screen, "ListOfInfoMission", rows);
			Scenes.Set(screen, "ListOfPicturesMission", pictures);
			var launch = new GameObject("LaunchButton", typeof(RectTransform), typeof(Image), typeof(Button));
			launch.transform.SetParent(screen.transform, false);
			launch.AddComponent<TutorialSchoolButton>();
			Scenes.Set(launch.GetComponent<TutorialSchoolButton>(), "m_button", launch.GetComponent<Button>());
			launch.GetComponent<Button>().onClick.AddListener(launch.GetComponent<TutorialSchoolButton>().OnClick);
			Scenes.Set(screen, "card_buttonLaunch", launch.GetComponent<TutorialSchoolButton>());
			foreach (string window in new[] { "WindowWhenLastMissionFinished", "ElementLootBoxes", "ElementClosePopup" })
				((GameObject)typeof(LobbyMissionManager).GetField(window, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(screen)).SetActive(false);
			return screen;
		}

		/// <summary>Runs frames, steering with the helm (if any), until the condition holds (true) or time is out.</summary>
		public static bool Sail(GameRun run, Helm helm, Func<bool> until, float seconds)
		{
			float end = Time.time + seconds;
			while (!until())
			{
				if (Time.time > end) { Helm.Hold(0); return false; }
				if (helm != null && Fsm.CurrentState is StateTutoBase && Singleton<UsersManager>.Instance.LocalUser != null) helm.Steer();
				EngineLoop.Step();
			}
			Helm.Hold(0);
			return true;
		}

		/// <summary>The names of the states entered from now on.</summary>
		public static List<string> Record()
		{
			var names = new List<string>();
			Fsm.SignalOnStateChanged += (prev, next) => names.Add(next.Name);
			return names;
		}
	}

	/// <summary>
	/// Sails the local boat as a player does: each frame it holds the left or right steering zone of the
	/// screen (the mouse on OnScreenInput) to bring the heading to the next waypoint (x east, z north);
	/// upwind it sails close-hauled on its tack and tacks on the layline.
	/// </summary>
	public sealed class Helm
	{
		readonly Queue<Vector2> m_waypoints = new Queue<Vector2>();

		public Helm(params Vector2[] waypoints) { foreach (var w in waypoints) m_waypoints.Enqueue(w); }

		public static AlvaRen.Common.BoatState Boat { get { return Singleton<UsersManager>.Instance.LocalUser.BoatData.DisplayedState; } }

		public static Vector2 Position { get { return Of(Boat); } }

		public static Vector2 Of(AlvaRen.Common.BoatState state) { var p = state.Advance.Position; return new Vector2(p.z, p.x); }

		public void Steer()
		{
			while (m_waypoints.Count > 0 && Vector2.Distance(Position, m_waypoints.Peek()) < 8f) m_waypoints.Dequeue();
			if (m_waypoints.Count == 0) { Hold(0); return; }
			Vector2 d = m_waypoints.Peek() - Position;
			float bearing = Mathf.Atan2(d.x, d.y) * Mathf.Rad2Deg, heading = Boat.Rotation.HeadingDegrees;
			float turn = Mathf.DeltaAngle(heading, Mathf.Abs(bearing) < 45f ? (heading >= 0f ? 45f : -45f) : bearing);
			Hold(turn < -3f ? -1 : turn > 3f ? 1 : 0);
		}

		/// <summary>Holds the left (-1) or right (1) steering zone, or neither (0).</summary>
		public static void Hold(int side)
		{
			Input.SimulateMouse(0, side != 0, new Vector3(side < 0 ? Screen.width / 6f : Screen.width * 5f / 6f, Screen.height / 2f, 0f));
		}
	}
}
