/*
 * Checks that a drag area raises its click event for a quick tap but not for a touch held half a
 * second. The lobby popups it may look up are present but hidden.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Tests.Editor
{
	public class DragAreaTests : IDisposable
	{
		public void Dispose() { EngineLoop.Reset(); EngineSettings.FrameTime = 1f / 30f; }

		[Fact]
		public void AQuickTapClicksButAShortHoldWithinOneSecondDoesNot()
		{
			EngineLoop.Reset();
			// At 60 frames a second, two frames of touch last 1/60 s and thirty frames last half a
			// second.
			EngineSettings.FrameTime = 1f / 60f;
			foreach (var popup in new Type[] { typeof(DsqPopUpDialog), typeof(LeaveRegattaPopup), typeof(LoggedTwicePopupDialog), typeof(SimpleTextFieldPopupDialog), typeof(SimpleTextPopupDialog) })
			{
				// Scenes.Blank is generic, so it is called through reflection with each popup
				// type, the type's name and no parent.
				var c = (Component)typeof(Scenes).GetMethod("Blank").MakeGenericMethod(popup).Invoke(null, new object[] { popup.Name, null });
				Scenes.Set(c, "m_isAutoInit", true);
				c.gameObject.SetActive(true);
				c.transform.Find("rootObject")?.gameObject.SetActive(false); // the popup is hidden
			}
			var drag = Scenes.Blank<DragArea>("DragArea");
			int clicks = 0;
			var onClick = new UnityEvent();
			onClick.AddListener(() => clicks++);
			Scenes.Set(drag, "m_onClickEvent", onClick);
			drag.gameObject.SetActive(true);

			Touch(new Vector2(500f, 500f), 2);   // press and one more frame: 1/60 s apart
			EngineLoop.Step();                   // released
			Assert.Equal(1, clicks);

			Touch(new Vector2(500f, 500f), 30);  // held half a second without moving
			EngineLoop.Step();
			Assert.Equal(1, clicks);
		}

		static void Touch(Vector2 at, int frames)
		{
			Input.SimulateTouch(new Touch { fingerId = 1, position = at, phase = TouchPhase.Stationary });
			for (int i = 0; i < frames; i++) EngineLoop.Step();
			// With no touch given, the next step sees the finger lifted.
			Input.SimulateTouch();
		}
	}
}
