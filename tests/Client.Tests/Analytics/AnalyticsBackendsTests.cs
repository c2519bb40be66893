using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Client.Analytics;
using UnityEngine;
using Xunit;
using DevToDevEvents = DevToDev.Analytics;
using FirebaseEvents = Firebase.Analytics.FirebaseAnalytics;

namespace Client.Tests.Analytics {
	public class AnalyticsBackendsTests {
		static ClientAnalytics DevToDevOnly() {
			DevToDevEvents.Events.Clear();
			var analytics = new ClientAnalytics();
			analytics.AddClientAnalytics(new DevToDevAnalytics("app", "secret"));
			return analytics;
		}

		[Fact]
		public void TutorialEventsReachDevToDevAsCustomEventsAndSteps() {
			var analytics = DevToDevOnly();
			analytics.SendEvent(new AnalyticsData("TutorialWeaponPickup").AddParam("time", 1.5f));
			analytics.SendEvent(new AnalyticsData("ShopOpened"));

			// A tutorial-named event gives a custom event followed by a Tutorial step entry, here
			// step 5. An ordinary event gives only the custom event, with an empty parameter list.
			Assert.Equal(new[] {
				"Initialize(app)",
				"CustomEvent(TutorialWeaponPickup: time=1.5)",
				"Tutorial(5)",
				"CustomEvent(ShopOpened: )"
			}, DevToDevEvents.Events);
		}

		[Fact]
		public void AnUnfinishedProgressionIsClosedAsFailedBeforeTheNextStarts() {
			var analytics = DevToDevOnly();
			analytics.StartProgression(ProgressionLocation.Tutorial, new ProgressionEventParams().SetDifficulty(2));
			analytics.StartProgression(ProgressionLocation.Game, new ProgressionEventParams());

			// Skip(1) drops the Initialize entry. Starting Game while Tutorial is open logs an
			// error event and closes Tutorial as failed, reporting difficulty 0 rather than the 2
			// it started with.
			var events = DevToDevEvents.Events.Skip(1).ToList();
			Assert.StartsWith("StartProgressionEvent(Tutorial: difficulty=2", events[0]);
			Assert.StartsWith("CustomEvent(ProgressionError: Reason=Start progression called", events[1]);
			Assert.StartsWith("EndProgressionEvent(Tutorial: difficulty=0, success=False", events[2]);
			Assert.StartsWith("StartProgressionEvent(Game:", events[3]);
			Assert.Equal(ProgressionLocation.Game, analytics.CurProgressionLocation);

			// Ending with the wrong location still ends the current Game progression, as failed,
			// even though success was asked for.
			analytics.EndProgression(ProgressionLocation.Tutorial, new ProgressionEventParams().SetSuccessfulCompletion(true));
			Assert.StartsWith("EndProgressionEvent(Game: difficulty=0, success=False", DevToDevEvents.Events.Last());
			Assert.False(analytics.ProgressionStarted);

			analytics.EndProgression(ProgressionLocation.Game, new ProgressionEventParams());
			Assert.StartsWith("CustomEvent(ProgressionError: Reason=End progression called but it wasn't started.", DevToDevEvents.Events.Last());
		}

		[Fact]
		public void AccrualsLevelUpsAndTheStoredLevel() {
			var analytics = DevToDevOnly();
			// The negative accrual records nothing, so only Initialize and the paid accrual are
			// logged; the true flag shows as PAYMENT.
			analytics.ResourceAccrual(-5, "Gold", false);
			analytics.ResourceAccrual(7, "Gold", true);
			Assert.Equal("CurrencyAccrual(7 Gold, PAYMENT)", DevToDevEvents.Events.Last());
			Assert.Equal(2, DevToDevEvents.Events.Count);

			PlayerPrefs.DeleteAll();
			// With nothing stored, the last level-up reads -1. After LevelUp it reads 4, and
			// wiping PlayerPrefs clears it again, hence the wipes around this part.
			Assert.Equal(-1, analytics.GetLastLevelUp());
			analytics.LevelUp(4, new Dictionary<string, int> { { "Silver", 30 } });
			Assert.Equal("LevelUp(4: Silver=30)", DevToDevEvents.Events.Last());
			Assert.Equal(4, analytics.GetLastLevelUp());
			PlayerPrefs.DeleteAll();
		}

		[Fact]
		public void FirebaseLogsQueuedEventsOnceItsDependenciesAreAvailable() {
			FirebaseEvents.Events.Clear();
			var firebase = new FirebaseAnalytics();
			// Waits after construction before sending, so the asserted order is that of a backend
			// that has started. Events[0] is then the custom event and Events[1] its
			// tutorial_begin mapping. A non-purchase accrual is logged as earn_virtual_currency
			// with IsInAppPurchase=0.
			Thread.Sleep(200);
			firebase.OnEvent(new AnalyticsData("TutorialStart").AddParam("step", 1));
			firebase.ResourceAccrual(3, "Silver", false);

			Assert.Equal("tutorial_begin", FirebaseEvents.Events[1].Split('(')[0]);
			Assert.StartsWith("TutorialStart(", FirebaseEvents.Events[0]);
			Assert.StartsWith("earn_virtual_currency(", FirebaseEvents.Events[2]);
			Assert.Contains("IsInAppPurchase=0", FirebaseEvents.Events[2]);
		}
	}
}
