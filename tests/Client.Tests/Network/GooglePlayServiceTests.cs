using Client.Network;
using Xunit;

namespace Client.Tests.Network {
	public class GooglePlayServiceTests {
		[Fact]
		public void SignsInSilentlyAndGivesAFreshAuthCodeEachTime() {
			var service = new GooglePlayService();
			Assert.True(service.IsLoggedIn);
			Assert.False(string.IsNullOrEmpty(service.UserId));

			string first = null, second = null;
			service.RequestAuthCode(code => first = code);
			service.RequestAuthCode(code => second = code);
			Assert.NotNull(first);
			Assert.NotEqual(first, second);

			service.Logout();
			Assert.False(service.IsLoggedIn);
			string none = "unset";
			service.RequestAuthCode(code => none = code);
			Assert.Null(none);

			bool? loggedIn = null;
			service.Login(ok => loggedIn = ok);
			Assert.True(loggedIn);
			Assert.True(service.IsLoggedIn);
		}
	}
}
