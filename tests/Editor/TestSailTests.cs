/*
 * Drives the race editor end to end: it builds a course, places and turns the start point with
 * simulated mouse input, validates the course, and starts a test sail with the Star boat. It then
 * checks the level config the sail received, that the boat moves on the start heading, and that
 * quitting returns to the editor. Each phase waits on frames or on run.Until before it asserts.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Editor.CourseTests;
using static Tests.Editor.EditorScene;
using Tests.Support;

namespace Tests.Editor
{
	public class TestSailTests
	{
		[Fact]
		public void TheValidatedCourseIsSailedLocallyWithTheChosenBoat()
		{
			using (var run = Open(out var s))
			{
				BuildCourse(s);
				// the boat starts south of the line, heading north-east
				Ui.Click(s.AddStartPoint);
				Frames();
				var startPoint = Singleton<RaceEditorStartPoint>.Instance;
				Drag(s, Ui.Get<ButtonScaleOnMouse>(startPoint, "m_iconHandle"), startPoint.transform.position, W(500, 60));
				var turn = Ui.Get<ButtonScaleOnMouse>(startPoint, "m_rotationHandle");
				// Press, move and release each get their own Frames() so that every mouse state is
				// seen in a separate frame. The heading is compared to zero decimal places.
				Input.SimulateMouse(0, true, s.Screen(W(600, 60)));
				Press(turn);
				Frames();
				Input.SimulateMouse(0, true, s.Screen(W(600, 160)));
				Frames();
				Release(turn);
				Input.SimulateMouse(0, false, s.Screen(W(600, 160)));
				Frames();
				Assert.Equal(45f, RaceEditorStartPoint.OverrideBoatStart.Heading, 0);

				s.Id.text = "7";
				s.Coefficient.text = "1.60";
				s.Randomness.text = "5";
				// When left empty, the buoy radius ends up as 1.0 on every beacon of the sailed
				// course, as asserted below.
				s.BuoysRadius.text = "";
				Ui.Click(s.Validate);
				Assert.Equal("<color=#01a815>> Race course OK</color>", s.LogLabel.text);

				Ui.Click(s.TestButton);
				var star = Object.FindObjectsOfType<RaceEditorBoatSelector>().Single(b => b.BoatConfig.General.Name == "Star");
				Ui.Click(Ui.Get<Button>(star, "m_buttonSelect"));
				Ui.Click(s.PopupTestButton);

				var tutorial = Singleton<TutorialManager>.Instance;
				// The sail counts as loaded once the tutorial state machine reaches the
				// test-course state, within 30 seconds.
				Assert.True(run.Until(() => tutorial.StateMachine.CurrentState is StateTutoTestRaceCourse, 30f));
				var course = Singleton<GameplayManager>.Instance.LevelConfig.Course;
				Assert.Equal(1000, course.Size);
				Assert.Equal(5, course.Beacons.Count);
				Assert.Equal(3, course.Legs.Count);
				Assert.All(course.Beacons, b => Assert.Equal(1.0, b.Radius));
				Assert.Equal(1.6f, course.BoatLengthToStartLineLengthCoefficient);
				Assert.Equal(5f, course.BeaconPositionRandomnessRadiusMeters);
				Assert.Equal("Star", tutorial.CurrentGameConfig.Boat.General.Name);

				// the boat sails from the start point on its own heading
				var boat = Singleton<UsersManager>.Instance.LocalUser.BoatData;
				// After five seconds of play, the heading must still be the 45 set in the editor
				// and the position must be past both bounds. The position text is the failure
				// message.
				run.Run(5f);
				var position = boat.BoatObject.transform.position;
				Assert.Equal(45f, boat.DisplayedState.Rotation.HeadingDegrees, 0);
				Assert.True(boat.DisplayedState.Advance.SpeedKnots > 1f);
				Assert.True(position.x > 500f && position.z > 940f, position.ToString());

				// quitting the test brings the player back to the editor and the course
				tutorial.Quit();
				// Three RuntimeHandle objects back in the editor scene are taken as the course
				// being restored.
				Assert.True(run.Until(() => Singleton<GameManager>.Instance.SceneController.IsInRaceEditorScene && Object.FindObjectsOfType<RuntimeHandle>().Length == 3, 30f));
				Assert.Empty(run.Exceptions);
			}
		}
	}
}
