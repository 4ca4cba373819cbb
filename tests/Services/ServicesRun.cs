using System.Reflection;
using GameSparks.Core;
using TMPro;
using Tests.Support;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.Services
{
	static class ServicesRun
	{
		/// <summary>The game up to the lobby scene, its managers made (the login menu shows, no one signed in).</summary>
		public static GameRun Boot()
		{
			var run = GameRun.Start();
			Assert.True(run.Until(() => Singleton<ServiceManager>.Instance != null && Singleton<GameManager>.Instance.SceneController.IsInLobbyScene));
			return run;
		}

		/// <summary>The game up to the lobby with a signed-in guest whose sailing school is done (as the
		/// tutorial records it), so the lobby stays.</summary>
		public static GameRun Lobby(string dataFolder = null)
		{
			var run = GameRun.Start(dataFolder);
			PlayerPrefs.SetInt("OBRAREN_TutorialDone", 1);
			Assert.True(run.Until(() =>
			{
				if (Scenes.GuestButtonShown && !GS.Authenticated) Scenes.PressGuestButton();
				return Singleton<PlayerManager>.Instance != null && Singleton<PlayerManager>.Instance.IsLobbyLoaded;
			}, 60f), "The lobby did not load:\n" + string.Join("\n", run.Exceptions));
			return run;
		}

		/// <summary>A lobby screen, active, as the scene holds it: its scene references blank objects, its
		/// form fields (SetupInput, SetupError) with their input, label and animation.</summary>
		public static T Screen<T>(string name) where T : MonoBehaviour
		{
			T screen = Scenes.Blank<T>(name);
			foreach (var f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
			{
				if (f.FieldType == typeof(SetupInput))
					f.SetValue(screen, new SetupInput { Input = Child<TMP_InputField>(screen, f.Name) });
				else if (f.FieldType == typeof(SetupError))
				{
					var error = new SetupError();
					Scenes.Set(error, "m_anim", Child<MoveToBackAndForth>(screen, f.Name));
					Scenes.Set(error, "m_label", Child<TextMeshProUGUI>(screen, f.Name + "Label"));
					f.SetValue(screen, error);
				}
			}
			foreach (var button in screen.GetComponentsInChildren<Button>(true))
				button.image = button.GetComponent<Image>() ?? button.gameObject.AddComponent<Image>();
			if (typeof(T).GetField("m_isAutoInit", BindingFlags.Instance | BindingFlags.NonPublic) != null) Scenes.Set(screen, "m_isAutoInit", true);
			screen.gameObject.SetActive(true);
			return screen;
		}

		static T Child<T>(Component parent, string name) where T : Component
		{
			var go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent.transform, false);
			return go.AddComponent<T>();
		}
	}
}
