using System;
using Client.Analytics;
using Xunit;

namespace Client.Tests.Analytics {
	public class AnalyticsDataTests {
		[Fact]
		public void ParamsChainOverwriteAndPrint() {
			var data = new AnalyticsData("LevelUp").AddParam("level", 2).AddParam("level", 3).AddParam("gold", 10);
			Assert.Equal(3, data.Params["level"]);
			Assert.Equal("EventName: LevelUp\nParamName: level, value: 3\nParamName: gold, value: 10", data.ToString());
		}
	}
}
