using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Editor.EditorScene;
using Tests.Support;

namespace Tests.Editor
{
	public class WindTests
	{
		static float ProbeMatchesWind(EditorScene s)
		{
			var key = s.Probe.probeSpeedTimeline.keys.Last();
			Assert.Equal(Singleton<WindManager>.Instance.Wind.Run(s.Probe.probeTransform.position, key.time).Speed, key.value, 3);
			return key.time;
		}

		[Fact]
		public void AServerWindIsEditedPreviewedExportedAndApplied()
		{
			using (var run = Open(out var s))
			{
				Ui.Click(s.WindButton);
				Assert.True(s.PopupWind.gameObject.activeSelf);
				var breeze = Object.FindObjectsOfType<RaceEditorWindSelector>().Single(r => r.WindConfig.description == "Sea breeze");
				Ui.Click(Ui.Get<Button>(breeze, "m_buttonSelect"));
				Ui.Click(s.PopupWindLoadButton);
				Assert.False(s.PopupWind.gameObject.activeSelf);
				Assert.True(s.WindEdition.gameObject.activeSelf);
				Assert.True(s.WindTime.gameObject.activeSelf);
				Assert.Equal("Sea breeze", s.WindName.text);
				Assert.Equal(20f, s.AmpTws.value);
				Assert.Equal(4f, s.AmpDTws.value);
				Assert.Equal(120f, s.MeanPeriodMin.value);
				Assert.Equal("time x1", s.TimeMultiplierText.text);

				// the simulator samples the wind on its grid, and its probe records the wind where it stands
				run.Run(3f);
				ProbeMatchesWind(s);

				s.AmpDTws.value = 6f;
				s.MeanPeriodMin.value = 150f;
				s.WindName.text = "Sea breeze, long period";
				s.Timeline.value = 45f;
				Ui.Click(s.TimeUp);
				Ui.Click(s.TimeUp);
				Assert.Equal("time x3", s.TimeMultiplierText.text);
				Assert.Equal("02:15", s.TimelineLabel.text);
				Assert.Equal(45f, s.WindSim.roomTime);

				Ui.Click(s.ExportWindButton);
				var exported = JsonUtility.FromJson<GSWindConfig>(s.ExportText.text);
				Assert.Equal("Sea breeze, long period", exported.description);
				Assert.Equal(6f, exported.wind_amplitude_vs_tws[1].dTws);
				Assert.Equal(150, exported.sinusoid.mean[0].periodMin);
				// exporting leaves the wind in use, and the server's entry, as they were
				Assert.Equal(4f, s.WindSim.CurrentWindConfig.wind_amplitude_vs_tws[1].dTws);
				Assert.Equal(4f, breeze.WindConfig.wind_amplitude_vs_tws[1].dTws);

				Ui.Get<RaceEditorPopupWindEdition.WindEditable>(s.WindEdition, "windEditable").twd.slider.value = 90f;
				Ui.Click(s.ApplyButton);
				var inputs = Singleton<WindManager>.Instance.Wind.Inputs;
				Assert.Equal(90f, inputs.WindDirectionMean);
				Assert.Equal(6f, inputs.InterpolatedDeltaWindSpeed);
				Assert.Equal(150f, inputs.MeanWindOscillations[0].PeriodMin);
				Assert.Equal(4f, breeze.WindConfig.wind_amplitude_vs_tws[1].dTws);
				// the grid's passes are spread over about a hundred frames each: the pass under way ends
				// with the wind it started with, the next one samples the applied wind
				float applied = Time.timeSinceLevelLoad;
				run.Run(8f);
				Assert.True(ProbeMatchesWind(s) > applied + 3.3f);
				Assert.Empty(run.Exceptions);
			}
		}
	}
}
