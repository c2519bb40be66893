/*
 * Checks the lobby store models. The virtual goods catalogue stores goods by name, keeps a version
 * and filters by tags. The chest slot queue picks its active and last slots and prices the
 * remaining wait. The VIP item list is sorted, and the profile's VIP end date is saved to
 * PlayerPrefs and read back.
 */
using System;
using System.Linq;
using Client.Lobby;
using UnityEngine;
using Xunit;

namespace Client.Tests.Lobby {
	public class StoreAndChestTests {
		[Fact]
		public void VirtualGoodsAreKeptByNameAndFilteredByEveryTag() {
			var goods = new VirtualGoodsInfo();
			goods.AddVGood(new VirtualGoodInfo { name = "Drink", tags = new[] { "EnergyDrink", "AdsReward" }, initialized = true });
			goods.AddVGood(new VirtualGoodInfo { name = "Chest", tags = new[] { "AdsReward" }, initialized = true });
			// Plain has no tags and stays uninitialized, yet it still counts when no tag filter is
			// given.
			goods.AddVGood(new VirtualGoodInfo { name = "Plain" });
			int version = goods.Version;

			// Adding a name twice throws, whereas SetVGood overwrites the entry and raises Version
			// by exactly one.
			Assert.Throws<ArgumentException>(() => goods.AddVGood(new VirtualGoodInfo { name = "Drink" }));
			goods.SetVGood(new VirtualGoodInfo { name = "Drink", possessionAmount = 2, tags = new[] { "EnergyDrink", "AdsReward" } });
			Assert.Equal(version + 1, goods.Version);
			Assert.Equal(2, goods.GetVirtualGoodInfo("Drink").possessionAmount);
			// An unknown name is expected to give an uninitialized record rather than null.
			Assert.False(goods.GetVirtualGoodInfo("Missing").initialized);
			// A good must carry every requested tag, so only Drink matches here. The empty tag is
			// expected not to narrow the AdsReward match, and a null filter returns all three
			// goods.
			Assert.Equal(new[] { "Drink" }, goods.GetVirtualGoods(VirtualGoodInfo.Tags.energyDrink, VirtualGoodInfo.Tags.adsReward).Select(g => g.name));
			Assert.Equal(2, goods.GetVirtualGoods("AdsReward", "").Count());
			Assert.Equal(3, goods.GetVirtualGoods(null).Count());
			Assert.True(goods.GetVirtualGoodInfo("Chest").GetHasTag("AdsReward"));
		}

		/// <summary>
		/// The end time is the given number of minutes from now. The cracking time defaults to
		/// 3600.
		/// </summary>
		static ChestSlotInfo Slot(string chest, double minutesLeft, float crackingTime = 3600) {
			return new ChestSlotInfo { chest = new ChestInfo { name = chest, crackingTime = crackingTime }, endTime = DateTime.UtcNow.AddMinutes(minutesLeft) };
		}

		[Fact]
		public void ChestSlotsPickTheFirstAndLastToOpenAndPriceTheWait() {
			var slots = new ChestSlotsInfo();
			// Empty slots are skipped: the earliest end time is active and the latest is the last
			// one involved.
			slots.Slots = new[] { new ChestSlotInfo(), Slot("late", 50), Slot("soon", 10), new ChestSlotInfo() };
			Assert.Equal("soon", slots.GetActive().chest.name);
			Assert.Equal("late", slots.GetLastOneInvolved().chest.name);
			Assert.True(new ChestSlotsInfo().GetActive().IsEmpty);

			// The expected prices are 0 for four minutes left, 5 for 30.5 minutes against a
			// cracking time of 1800, and 1 for 600 minutes against a cracking time of 300.
			Assert.Equal(0, Slot("a", 4).GetCrackingCost());
			Assert.Equal(5, Slot("a", 30.5, 1800).GetCrackingCost());
			Assert.Equal(1, Slot("a", 600, 300).GetCrackingCost());
			// An end time already passed gives zero time left, never a negative value.
			Assert.Equal(0f, Slot("a", -5).GetTimeLeft());
		}

		[Fact]
		public void VipStatusItemsSortByDurationAndTheLocalEndDateIsKept() {
			// The items are supplied longest first, but lookups expect them sorted by duration.
			// Out-of-range and null lookups return uninitialized items.
			VIPStatusInfo.Initialize(1.5f, 2f, new[] { new VIPStatusItem("week", 7 * 24 * 60), new VIPStatusItem("day", 24 * 60) });
			Assert.Equal("day", VIPStatusInfo.GetVIPItem(0).Name);
			Assert.Equal(TimeSpan.FromDays(7), VIPStatusInfo.GetVIPItem("week").Time);
			Assert.False(VIPStatusInfo.GetVIPItem(2).Initialized);
			Assert.False(VIPStatusInfo.GetVIPItem(null).Initialized);

			// Clearing PlayerPrefs before and after keeps the stored end date from leaking between
			// tests. A new instance built the same way is expected to reload the saved date, about
			// two hours ahead.
			PlayerPrefs.DeleteAll();
			Assert.False(new ProfileVIPStatusInfo(true).IsVIPStatusActive);
			new ProfileVIPStatusInfo(true).Initialize(DateTime.UtcNow.AddHours(2));
			var reloaded = new ProfileVIPStatusInfo(true);
			Assert.True(reloaded.IsVIPStatusActive);
			Assert.InRange(reloaded.GetTimeLeft().TotalMinutes, 118, 120);
			PlayerPrefs.DeleteAll();
		}
	}
}
