// Stand-in for the app's AdMob wrapper: there is no ad service here, so an interstitial is only logged.
using UnityEngine;

public class MobileAdmobAds
{
	public static MobileAdmobAds Instance = new MobileAdmobAds();

	public void ShowInterstitial()
	{
		Debug.Log("AdMob: interstitial requested");
	}
}
