// Stand-in for Google Mobile Ads (GoogleMobileAds.Api.AdFailedToLoadEventArgs): why a load failed (the stand-in's loads never fail); not Google's code.
using System;

namespace GoogleMobileAds.Api {
	public class AdFailedToLoadEventArgs : EventArgs {
		public string Message { get; set; }
	}
}
