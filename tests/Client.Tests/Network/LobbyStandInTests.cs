using System;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Parsers;
using GameSparks.Api.Requests;
using GameSparks.Backend;
using GameSparks.Api.Responses;
using GameSparks.Core;
using UnityEngine;
using Xunit;

namespace Client.Tests.Network {
	public class LobbyStandInTests : IDisposable {
		public LobbyStandInTests() {
			EngineHost.Reset();
			LobbyBackend.Reset();
		}

		public void Dispose() {
			EngineHost.Reset();
			LobbyBackend.Reset();
		}

		static T Await<T>(Action<Action<T>> send) where T : class {
			T result = null;
			send(r => result = r);
			for (int i = 0; i < 300 && result == null; i++)
				EngineHost.RunFrame();
			Assert.NotNull(result);
			return result;
		}

		[Fact]
		public void SignedInProfileIsReadByTheGamesParsers() {
			var auth = Await<AuthenticationResponse>(new DeviceAuthenticationRequest().Send);
			Assert.False(auth.HasErrors);
			var details = Await<AccountDetailsResponse>(new AccountDetailsRequest().Send);
			Assert.False(details.HasErrors);

			var currencies = new CurrenciesParserGS(details.ScriptData);
			Assert.Equal(20, currencies.GoldAmount);
			Assert.Equal(1000, currencies.SilverAmount);
			var level = new LevelInfoParserGS().GetProfileLevelInfo(details.ScriptData);
			Assert.Equal(1, level.level);
			Assert.Empty(level.availableLevelRewards);
			var recipes = new CraftSystemParserGS().ParseRecipes(details.ScriptData);
			Assert.NotEmpty(recipes.GetRecipes());
			Assert.True(recipes.SpeedUpPerMinuteCostGold >= 0);
		}

		[Fact]
		public void ParsersFallBackWhenFieldsAreMissing() {
			var empty = new GSData();
			Assert.Equal(0, new CurrenciesParserGS(empty).GoldAmount);
			var level = new LevelInfoParserGS().GetProfileLevelInfo(empty);
			Assert.Equal(1, level.level);
			Assert.Empty(level.availableLevelRewards);
			Assert.Empty(new CraftSystemParserGS().ParseRecipes(empty).GetRecipes());
			Assert.Empty(new CraftSystemParserGS().ParseRecipes(null).GetRecipes());
			var craft = new CraftSystemParserGS().ParsePlayerData(empty);
			Assert.Equal(0, craft.Version);
		}
	}
}
