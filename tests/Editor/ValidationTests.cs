/*
 * Tests the race course editor's validation, export, copy and load. Each test opens the editor
 * scene, builds the shared course (start line, buoy, gate), changes fields or legs, clicks
 * Validate and reads the log label. Faults are compared as arrays of lines after the red colour
 * tags are stripped. The tests cover saving to the Desktop under HOME and copying the same JSON;
 * each fault being reported once; the JSON being withheld after a failed validation until the
 * course validates again; LastValidJsonData surviving an invalid renumber; and server courses that
 * pass a buoy twice or list a missing picture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Editor.CourseTests;
using static Tests.Editor.EditorScene;
using Tests.Support;

namespace Tests.Editor
{
	public class ValidationTests
	{
		/// <summary>
		/// Only the red fault tag is removed. The green OK message keeps its tag, which is why the
		/// tests compare that text raw.
		/// </summary>
		static string[] Log(EditorScene s)
		{
			return s.LogLabel.text.Replace("<color=#e50000>", "").Replace("</color>", "").Split('\n');
		}

		static void Choose(Component row, string button)
		{
			Ui.Click(Ui.Get<Button>(row, button));
		}

		/// <summary>
		/// MiniJSON yields whole numbers as long and reals as double, hence the 7L and (double)
		/// casts in the checks.
		/// </summary>
		static Dictionary<string, object> Parse(string json) { return (Dictionary<string, object>)MiniJSON.Json.Deserialize(json); }

		static List<Dictionary<string, object>> Beacons(string json)
		{
			return ((List<object>)Parse(json)["beacon"]).Cast<Dictionary<string, object>>().ToList();
		}

		/// <summary>Opens the load popup and loads the server's course with this description.</summary>
		internal static void LoadCourse(EditorScene s, string description)
		{
			Ui.Click(s.LoadButton);
			var row = UnityEngine.Object.FindObjectsOfType<RaceEditorRaceCourseSelector>()
				.Single(r => Ui.Get<TMPro.TextMeshProUGUI>(r, "m_labelDesc").text == description);
			Choose(row, "m_buttonSelect");
			Ui.Click(s.PopupLoadButton);
			Frames(10);
		}

		[Fact]
		public void ASoundCourseValidatesAndIsSavedCopiedAndLoadedBack()
		{
			// A fresh temporary HOME with a Desktop folder; the save is then read back from there
			// as racecourse_<id>.json.
			string home = Path.Combine(Path.GetTempPath(), "editor-home-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(home, "Desktop"));
			string oldHome = Environment.GetEnvironmentVariable("HOME");
			var log = new List<string>();
			// Collects every log message, because the copy is only seen through the log.
			Application.LogCallback onLog = (condition, trace, type) => log.Add(condition);
			Environment.SetEnvironmentVariable("HOME", home);
			try
			{
				using (var run = Open(out var s))
				{
					Application.logMessageReceived += onLog;
					BuildCourse(s);
					s.Id.text = "7";
					// The quotes check that the description is escaped and read back intact.
					s.Desc.text = "Bay \"north\" start";
					s.BuoysRadius.text = "3";
					Ui.Click(s.Validate);
					Assert.Equal("<color=#01a815>> Race course OK</color>", s.LogLabel.text);
					Assert.True(s.PopupLog.activeSelf);
					Assert.True(s.Export.IsEnabled);
					Assert.True(s.TestButton.IsEnabled);

					Ui.Click(s.Export);
					Ui.Click(s.SaveButton);
					Assert.True(s.LogSave.activeSelf);
					string json = File.ReadAllText(Path.Combine(home, "Desktop", "racecourse_7.json")).Trim();
					var course = Parse(json);
					Assert.Equal(7L, course["_id"]);
					Assert.Equal("Bay \"north\" start", course["description"]);
					Assert.Equal(3, ((List<object>)course["leg"]).Count);
					// start line, buoy, gate: the finish reuses the start line's two beacons
					var beacons = Beacons(json);
					Assert.Equal(5, beacons.Count);
					// Beacons carrying an isComity key are left out of the radius check; every
					// other beacon must have radius 3.
					Assert.All(beacons.Where(b => !b.ContainsKey("isComity")), b => Assert.Equal(3.0, (double)b["radius"]));
					Assert.Equal(500.0, (double)((Dictionary<string, object>)beacons[2]["position"])["x"]);
					Assert.Equal(800.0, (double)((Dictionary<string, object>)beacons[2]["position"])["y"]);

					Ui.Click(s.CopyButton);
					Assert.True(s.LogCopy.activeSelf);
					// The copy logs the exact text of the saved file, so copy and save produce the
					// same JSON.
					Assert.Contains("Set Text At AndroidBoard: " + json, log);

					// the server's course list: the windward-leeward course replaces the player's
					LoadCourse(s, "Bay up and down");
					Assert.Equal("101", s.Id.text);
					Assert.Equal("1.50", s.Coefficient.text);
					Assert.Equal("6.00", s.Randomness.text);
					Assert.Equal("/race_course/lagoon.png", s.Pictures.options[s.Pictures.value].text);
					Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<RuntimeHandle>().Length);
					Assert.Equal("Race course total distance : 1400.0m", s.LengthLabel.text);
					Ui.Click(s.Validate);
					Assert.Equal("<color=#01a815>> Race course OK</color>", s.LogLabel.text);
					Assert.Contains("\"_id\":101", s.Data.JsonData);
					Assert.Empty(run.Exceptions);
				}
			}
			finally
			{
				// Unhooked in finally so the handler is not left on the static event for later
				// tests, whatever happens; HOME is restored the same way.
				Application.logMessageReceived -= onLog;
				Environment.SetEnvironmentVariable("HOME", oldHome);
			}
		}

		[Fact]
		public void ValidationReportsEachFaultOfTheCourseOnce()
		{
			using (var run = Open(out var s))
			{
				var (startLine, buoy, gate) = BuildCourse(s);
				var lines = UnityEngine.Object.FindObjectsOfType<RaceEditorLegLine>();

				// two new buoys left where they appear, outside the basin, and an id that is not a number
				Ui.Click(s.AddBuoy);
				Frames();
				Ui.Click(s.AddBuoy);
				Frames();
				s.Id.text = "abc";
				Ui.Click(s.Validate);
				// The two buoys left at the origin produce a single out-of-bounds line, and the
				// bad id comes first.
				Assert.Equal(new[] { "> Invalid race course id", "> Buoy out of bounds, position : {x : 0.0, z : 0.0}" }, Log(s));
				Assert.False(s.Export.IsEnabled);
				Assert.Null(s.Data.JsonData);
				// The added buoys are found by their z of 0. Each is selected, if it is not
				// already, before its delete button is clicked.
				foreach (var extra in UnityEngine.Object.FindObjectsOfType<RuntimeHandle>().Where(h => h.WorldPosition.z == 0f))
				{
					if (!extra.IsSelected) Ui.Click(Ui.Get<ButtonScaleOnMouse>(extra, "m_iconHandle"));
					Ui.Click(Ui.Get<Button>(extra, "m_deleteButton"));
				}

				s.Id.text = "7";
				// With the id fixed, a basin size of 0 is the only fault left.
				s.BasinSize.text = "0";
				Ui.Click(s.Validate);
				Assert.Equal(new[] { "> Invalid basin size (0m)" }, Log(s));
				s.BasinSize.text = "1000";

				// Giving this leg the number 2 duplicates leg 2; giving it 4 leaves a gap after 2.
				Number(lines[2], "2");
				Ui.Click(s.Validate);
				Assert.Equal(new[] { "> Duplicate found for leg 2" }, Log(s));
				Number(lines[2], "4");
				Ui.Click(s.Validate);
				Assert.Equal(new[] { "> No path found from leg 2" }, Log(s));
				Number(lines[2], "3");

				// a second line from the start line, not numbered yet
				Link(startLine, gate, null);
				Ui.Click(s.Validate);
				Assert.Equal(new[] { "> Unused leg(s) : ?" }, Log(s));

				// the player pulls the last leg off the start line, then the first one
				var gateOut = lines[2].PointStart;
				// The finish is broken first and then the start; each validation reports only the
				// fault present at that moment.
				Press(Ui.Get<ButtonScaleOnMouse>(gateOut, "m_selfHandle"));
				Frames();
				Release(Ui.Get<ButtonScaleOnMouse>(gateOut, "m_selfHandle"));
				Frames();
				Ui.Click(s.Validate);
				Assert.Equal(new[] { "> No proper finish line found" }, Log(s));
				var startOut = lines[0].PointStart;
				Press(Ui.Get<ButtonScaleOnMouse>(startOut, "m_selfHandle"));
				Frames();
				Release(Ui.Get<ButtonScaleOnMouse>(startOut, "m_selfHandle"));
				Frames();
				Ui.Click(s.Validate);
				Assert.Equal(new[] { "> No proper start line found" }, Log(s));
				Assert.False(s.TestButton.IsEnabled);
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void ACourseThatFailedValidationStaysRefusedUntilValidatedAgain()
		{
			using (var run = Open(out var s))
			{
				var (startLine, buoy, gate) = BuildCourse(s);
				s.Id.text = "7";
				Ui.Click(s.Validate);
				// Export runs once on a valid course before the id is spoiled, so the later nulls
				// come from the failed validation.
				Ui.Click(s.Export);
				s.Id.text = "0";
				Ui.Click(s.Validate);
				Assert.Equal(new[] { "> Invalid race course id" }, Log(s));

				// moving the buoy measures the course again, which does not make it valid
				Ui.Click(Ui.Get<ButtonScaleOnMouse>(buoy, "m_iconHandle"));
				Drag(s, Ui.Get<ButtonScaleOnMouse>(buoy, "m_iconHandle"), buoy.WorldPosition, W(500, 700));
				Assert.Equal("Race course total distance : 1200.0m", s.LengthLabel.text);
				// After a failed validation the JSON, the override data and LastValidJsonData are
				// all null, and moving a buoy does not restore them.
				Assert.Null(s.Data.JsonData);
				Assert.Null(s.Data.OverrideRaceCourseData);
				Assert.Null(RaceEditorDataManager.LastValidJsonData);
				// With no valid JSON, copy shows "Error generating the json" instead of the copied
				// notice.
				Ui.Click(s.CopyButton);
				Assert.False(s.LogCopy.activeSelf);
				Assert.True(s.LogError.gameObject.activeSelf);
				Assert.Equal("Error generating the json", s.LogError.text);

				s.Id.text = "8";
				Ui.Click(s.Validate);
				Assert.NotNull(RaceEditorDataManager.LastValidJsonData);
				Ui.Click(s.CopyButton);
				Assert.True(s.LogCopy.activeSelf);
				Assert.Empty(run.Exceptions);
			}
		}

		[Fact]
		public void ALegRenumberedOffThePathKeepsTheLastValidCourse()
		{
			using (var run = Open(out var s))
			{
				BuildCourse(s);
				s.Id.text = "7";
				Ui.Click(s.Validate);
				// A snapshot of the valid JSON, compared after the renumber.
				string valid = RaceEditorDataManager.LastValidJsonData;
				Assert.Contains("\"_id\":7", valid);

				// the last leg typed as 4: no path from leg 2, so the length shows a dash
				var last = UnityEngine.Object.FindObjectsOfType<RaceEditorLegLine>().Single(l => l.Numbers.Contains(3));
				Number(last, "4");
				Assert.Equal("Race course total distance : -", s.LengthLabel.text);
				Assert.Equal(valid, RaceEditorDataManager.LastValidJsonData);
				Assert.Empty(run.Exceptions);
			}
		}

		/// <summary>
		/// Copies a folder tree recursively. File.Copy throws if a target exists, so the
		/// destination must be new.
		/// </summary>
		static void Copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			foreach (var dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
		}

		[Fact]
		public void ACourseLoadedFromTheServerReusesTheBuoysItPassesTwice()
		{
			// the picture host has lost one of the listed pictures
			string web = Path.Combine(Path.GetTempPath(), "editor-web-" + Guid.NewGuid().ToString("N"));
			Copy(Path.Combine(AppContext.BaseDirectory, "web"), web);
			// Removes one listed picture from the copied web folder before the editor opens.
			File.Delete(Path.Combine(web, "static.example", "inshore", "images", "race_course", "lagoon.png"));
			using (var run = Open(out var s, web))
			{
				Assert.Equal(new[] { "/race_course/bay.png", "/race_course/lagoon.png" }, s.Pictures.options.Select(o => o.text));
				// Both pictures stay listed, but the missing one gets a 32-wide image instead of
				// 64.
				Assert.Equal(64f, s.Pictures.options[0].image.rect.width);
				Assert.Equal(32f, s.Pictures.options[1].image.rect.width);

				LoadCourse(s, "Bay two laps");
				var handles = UnityEngine.Object.FindObjectsOfType<RuntimeHandle>();
				// One plain handle for the buoy and two non-start rotation handles for the gates.
				// The five leg numbers on the lines show the course passes these handles more than
				// once.
				Assert.Single(handles, h => !(h is RuntimeHandleWithRotation));
				Assert.Equal(2, handles.Count(h => h is RuntimeHandleWithRotation && h.tag != RaceEditor.AddButtons.TagStartLine));
				Assert.Equal(5, UnityEngine.Object.FindObjectsOfType<RaceEditorLegLine>().Sum(l => l.Numbers.Count));

				s.BuoysRadius.text = "2";
				Ui.Click(s.Validate);
				Assert.Equal("<color=#01a815>> Race course OK</color>", s.LogLabel.text);
				// 700 up, 500 down to the first gate, 500 up again, 250 down to the second gate, 450 home
				Assert.Equal("Race course total distance : 2400.0m", s.LengthLabel.text);
				var beacons = Beacons(s.Data.JsonData);
				// Seven beacons, from the same reused handles.
				Assert.Equal(7, beacons.Count);
				Assert.All(beacons.Where(b => !b.ContainsKey("isComity")), b => Assert.Equal(2.0, (double)b["radius"]));
				Assert.Empty(run.Exceptions);
			}
		}
	}
}
