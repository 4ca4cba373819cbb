using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static Tests.Editor.EditorScene;
using Tests.Support;

namespace Tests.Editor
{
	public class CourseTests
	{
		/// <summary>World point on the water of a course point (course y runs from the basin's far edge).</summary>
		internal static Vector3 W(float x, float courseY) { return new Vector3(x, 0f, 1000f - courseY); }

		internal static void Frames(int n = 1) { for (int i = 0; i < n; i++) EngineLoop.Step(); }

		/// <summary>A press and release of the mouse on the water, one frame apart.</summary>
		internal static void Tap(EditorScene s, Vector3 world)
		{
			Input.SimulateMouse(0, true, s.Screen(world));
			Frames();
			Input.SimulateMouse(0, false, s.Screen(world));
			Frames();
		}

		/// <summary>Grabs a handle's icon and drags it with the mouse to a point on the water.</summary>
		internal static void Drag(EditorScene s, ButtonScaleOnMouse grip, Vector3 from, Vector3 to)
		{
			Input.SimulateMouse(0, true, s.Screen(from));
			Press(grip);
			Frames();
			for (int i = 1; i <= 5; i++)
			{
				Input.SimulateMouse(0, true, s.Screen(Vector3.Lerp(from, to, i / 5f)));
				Frames();
			}
			Release(grip);
			Input.SimulateMouse(0, false, s.Screen(to));
			Frames();
		}

		/// <summary>Types a gate's two ends into its fields and presses Enter.</summary>
		internal static void TypeEnds(RuntimeHandleWithRotation gate, Vector3 left, Vector3 right)
		{
			Frames();
			Ui.Get<TMP_InputField>(gate, "m_positionXInputFieldLeft").text = left.x.ToString("0.00");
			Ui.Get<TMP_InputField>(gate, "m_positionZInputFieldLeft").text = left.z.ToString("0.00");
			Ui.Get<TMP_InputField>(gate, "m_positionXInputFieldRight").text = right.x.ToString("0.00");
			Ui.Get<TMP_InputField>(gate, "m_positionZInputFieldRight").text = right.z.ToString("0.00");
			Input.SimulateKey(KeyCode.Return, true);
			Frames();
			Input.SimulateKey(KeyCode.Return, false);
			Frames();
		}

		/// <summary>Drags a free out point of one object onto the other's free in point and types the leg number
		/// on the new line.</summary>
		internal static RaceEditorLegLine Link(RuntimeHandle from, RuntimeHandle to, string number)
		{
			var outPoint = from.AvailableOutPoint;
			var grip = Ui.Get<ButtonScaleOnMouse>(outPoint, "m_selfHandle");
			Press(grip);
			Frames(2);
			var target = Ui.Get<ButtonScaleOnMouse>(to.AvailableInPoint, "m_selfHandle");
			Enter(target);
			Release(grip);
			Frames();
			Exit(target);
			var line = Object.FindObjectsOfType<RaceEditorLegLine>().Single(l => l.PointStart == outPoint || l.PointEnd == outPoint);
			if (number != null) Number(line, number);
			return line;
		}

		/// <summary>Types a leg number on a leg line.</summary>
		internal static void Number(RaceEditorLegLine line, string number)
		{
			Ui.Get<List<TMP_InputField>>(line, "m_fields").Last().text = number;
			Frames();
		}

		/// <summary>The player's course: a start line, a windward buoy and a leeward gate, linked into three legs.</summary>
		internal static (RuntimeHandleWithRotation startLine, RuntimeHandle buoy, RuntimeHandleWithRotation gate) BuildCourse(EditorScene s)
		{
			Ui.Click(s.AddStartLine);
			var startLine = (RuntimeHandleWithRotation)RaceEditor.AddButtons.StartLineGameObject.GetComponent<RuntimeHandle>();
			TypeEnds(startLine, W(450, 100), W(550, 100));

			Ui.Click(s.AddBuoy);
			var buoy = Object.FindObjectsOfType<RuntimeHandle>().Single(h => !(h is RuntimeHandleWithRotation));
			Frames();
			Drag(s, Ui.Get<ButtonScaleOnMouse>(buoy, "m_iconHandle"), buoy.WorldPosition, W(500, 800));

			Ui.Click(s.AddGate);
			var gate = Object.FindObjectsOfType<RuntimeHandleWithRotation>().Single(h => h != startLine);
			TypeEnds(gate, W(470, 300), W(530, 300));
			// a tap on the water deselects the gate, which shows the objects' link points again
			Tap(s, W(200, 500));

			Link(startLine, buoy, "1");
			Link(buoy, gate, "2");
			Link(gate, startLine, "3");
			return (startLine, buoy, gate);
		}

		[Fact]
		public void APlayerBuildsACourseWithTheAddButtonsAndLinksItsLegs()
		{
			using (var run = Open(out var s))
			{
				var (startLine, buoy, gate) = BuildCourse(s);
				Assert.False(s.AddStartLine.IsEnabled);
				Assert.False(gate.IsSelected);

				Ui.Click(s.AddStartPoint);
				var startPoint = Singleton<RaceEditorStartPoint>.Instance;
				Frames();
				Drag(s, Ui.Get<ButtonScaleOnMouse>(startPoint, "m_iconHandle"), startPoint.transform.position, W(500, 60));

				Assert.Equal(500f, buoy.WorldPosition.x, 1);
				Assert.Equal(200f, buoy.WorldPosition.z, 1);
				Assert.Equal(470f, gate.WorldPositionLeft.x, 2);
				Assert.Equal(700f, gate.WorldPositionLeft.z, 2);
				Assert.Equal(550f, startLine.WorldPositionRight.x, 2);
				Assert.Equal(900f, startLine.WorldPositionRight.z, 2);
				Assert.Equal(3, Object.FindObjectsOfType<RaceEditorLegLine>().Length);
				// 700 m up to the buoy, 500 m down to the gate, 200 m back to the line
				Assert.Equal("Race course total distance : 1400.0m", s.LengthLabel.text);
				var start = RaceEditorStartPoint.OverrideBoatStart;
				Assert.Equal(500f, start.Position.x, 0);
				Assert.Equal(940f, start.Position.y, 0);
				Assert.Empty(run.Exceptions);
			}
		}
	}
}
