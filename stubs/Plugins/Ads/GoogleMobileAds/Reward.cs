// Stand-in for Google Mobile Ads (GoogleMobileAds.Api.Reward): the reward a finished video gives; not Google's code.
using System;

namespace GoogleMobileAds.Api {
	public class Reward : EventArgs {
	}
}
