// Stand-in for Google Mobile Ads (GoogleMobileAds.Api.AdRequest and its Builder): an ad request; not Google's code.
namespace GoogleMobileAds.Api {
	public class AdRequest {
		private AdRequest() {
		}

		public class Builder {
			public AdRequest Build() {
				return new AdRequest();
			}
		}
	}
}
