/*
 * Drives the EnergySlider prefab frame by frame through EngineHost. The host is reset before and
 * after each test, so objects from one test do not remain for the next.
 */
using System;
using Client.MainMenu.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Client.Tests.Engine {
	public class MenuBehaviourTests : IDisposable {
		public MenuBehaviourTests() {
			EngineHost.Reset();
		}

		public void Dispose() {
			EngineHost.Reset();
		}

		[Fact]
		public void EnergySliderFillsOnTheFirstFrameAndStopsOnceCharged() {
			var slider = UnityEngine.Object.Instantiate(Resources.Load<EnergySlider>("Prefabs/UI/EnergySlider"));
			int changes = 0;
			slider.OnEnergyChanged += () => changes++;

			// A charge time one second in the past makes the slider full (100) on the first frame
			// with one change event; no more fire in the following 90 frames.
			slider.Set(10, DateTime.UtcNow.AddSeconds(-1));
			EngineHost.RunFrame();
			Assert.Equal(100, slider.CurrentEnergy);
			Assert.Equal(1, changes);

			EngineHost.RunFrames(90);
			Assert.Equal(1, changes);
		}

		[Fact]
		public void EnergySliderTicksOncePerSecondOfFrames() {
			var slider = UnityEngine.Object.Instantiate(Resources.Load<EnergySlider>("Prefabs/UI/EnergySlider"));
			var bar = slider.GetComponentInChildren<Slider>(true);
			slider.Set(0, DateTime.UtcNow.AddHours(1));
			EngineHost.RunFrame();
			bar.value = 50;

			// With the charge an hour away, a value set by hand holds for 25 frames and has been
			// replaced after 10 more.
			EngineHost.RunFrames(25);
			Assert.Equal(50f, bar.value);
			EngineHost.RunFrames(10);
			Assert.True(bar.value < 1f);
		}
	}
}
