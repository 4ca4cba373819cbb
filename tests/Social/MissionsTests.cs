/*
 * Exercises two lobby screens built from blank scene objects: the sailing-school list, whose rows,
 * card and launch button follow the school level stored on the account, and the challenge history,
 * which groups rows under date headers and filters them. Each test wires the references the scene
 * would hold while the screen is inactive, activates it, then reads back texts, icons and alpha
 * values.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Tests.Support;

namespace Tests.Social
{
	public class MissionsTests
	{
		[Fact]
		public void TheLessonListShowsWhatTheSchoolLevelUnlockedAndTheCardOfTheSelectedLesson()
		{
			// The account is changed to school level 3 on the server and the game signed in again,
			// so the list is built from that stored value.
			using (var run = Social.Lobby(account => account["schoolLevel"] = 3))
			{
				// Made inactive so every reference below is in place before the screen first runs.
				var missions = Social.Make<LobbyMissionManager>("SchoolCanvas", null, false);
				var lessons = Enumerable.Range(1, 10).Select(i =>
				{
					var lesson = Social.Make<InfoMissionSelector>("Lesson" + i, missions.transform);
					lesson.gameObject.AddComponent<CanvasGroup>();
					Ui.Get<TextMeshProUGUI>(lesson, "TitleLesson").text = "Lesson " + i;
					return lesson;
				}).ToList();
				// Scenes.Set fills the screen's fields by name: ten lesson rows and ten 2x2
				// sprites, one picture per row.
				Scenes.Set(missions, "ListOfInfoMission", lessons);
				Scenes.Set(missions, "ListOfPicturesMission", Enumerable.Range(1, 10).Select(i => Sprite.Create(new Texture2D(2, 2), new Rect(0f, 0f, 2f, 2f), Vector2.zero)).ToList());
				Scenes.Set(missions, "lobbyMenuScreen", Social.Make<LobbyMenuScreen>("LobbyMenuScreen", null, false));
				Ui.Get<TutorialSchoolButton>(missions, "card_buttonLaunch").gameObject.AddComponent<Button>();
				missions.gameObject.SetActive(true);

				// three lessons done, the fourth unlocked and selected
				Assert.Equal(new[] { true, true, true, false, false }, lessons.Take(5).Select(l => Ui.Get<Image>(l, "IconAccomplished").gameObject.activeSelf));
				Assert.Equal(new[] { 1f, 1f, 1f, 1f, 0.5f }, lessons.Take(5).Select(l => l.GetComponent<CanvasGroup>().alpha));
				Assert.Equal("Lesson 4", Social.Text(missions, "card_title"));
				var launch = Ui.Get<TutorialSchoolButton>(missions, "card_buttonLaunch").GetComponent<Button>();
				Assert.True(launch.interactable);

				// Lesson 6 lies past the unlocked one: its card is still shown but launch is
				// disabled.
				lessons[5].OnClick();
				Assert.Equal("Lesson 6", Social.Text(missions, "card_title"));
				Assert.False(launch.interactable);

				// finishing a lesson unlocks the next ones: the list follows
				TutorialManager.Instance.unlocked_mission = 6;
				run.Run(0.1f);
				Assert.Equal(1f, lessons[5].GetComponent<CanvasGroup>().alpha);
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void HistoryListsChallengesUnderMonthHeadersAndFiltersTheChampionship()
		{
			using (var run = Social.Lobby())
			{
				var history = Social.Make<ChallengesHistory>("ChallengeHistoryCanvas", null, false);
				// Row and header prefabs are bare objects whose component fields Scenes.Wire
				// fills, standing in for the scene's prefabs.
				var row = EngineLoop.NewPrefab("ChallengeItem", typeof(RectTransform), typeof(challengeItemManager));
				Scenes.Wire(row.GetComponent<challengeItemManager>(), 0);
				var header = EngineLoop.NewPrefab("DateItem", typeof(RectTransform), typeof(dateItemManager));
				Scenes.Wire(header.GetComponent<dateItemManager>(), 0);
				Scenes.Set(history, "challengePrefab", row);
				Scenes.Set(history, "datePrefab", header);
				var list = Ui.Get<Transform>(history, "scrollListRoot");
				Ui.Get<Transform>(history, "pageSwitchContainer").SetParent(list, false);

				history.gameObject.SetActive(true);
				// The server's data gives three challenges under three headers; the championship
				// leg shows rank "-" and is the only row with the icon, and a single page leaves
				// the next-page button disabled.
				Social.Wait(run, () => list.GetComponentsInChildren<challengeItemManager>().Length == 3);
				var rows = list.GetComponentsInChildren<challengeItemManager>();
				Assert.Equal(3, list.GetComponentsInChildren<dateItemManager>().Length);
				Assert.Equal(new[] { "Daily Regatta", "Championship leg 1", "Autumn Cup" }, rows.Select(r => Social.Text(r, "title")));
				Assert.Equal(new[] { "7", "-", "3" }, rows.Select(r => Social.Text(r, "rank")));
				Assert.Equal("5 / 3", Social.Text(rows[0], "races"));
				Assert.Equal("1", Social.Text(rows[0], "day"));
				Assert.Equal(new[] { false, true, false }, rows.Select(r => Ui.Get<GameObject>(r, "talririxIcon").activeSelf));
				Assert.False(Ui.Get<SpriteSwapButton>(history, "pageNext").IsEnabled);

				// SwitchFilter keeps only the championship: one row under a single header.
				history.SwitchFilter();
				Social.Wait(run, () => list.GetComponentsInChildren<challengeItemManager>().Length == 1);
				Assert.Equal("Championship leg 1", Social.Text(list.GetComponentInChildren<challengeItemManager>(), "title"));
				Assert.Single(list.GetComponentsInChildren<dateItemManager>());
				Assert.Empty(run.Exceptions);
			}
		}
	}
}
