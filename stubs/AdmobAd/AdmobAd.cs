// Stand-in for the ad service (not the service itself): it shows no ad, it only counts and logs the
// interstitials the game asks for. It answers as for a player who has not paid to remove ads.
using UnityEngine;

public class AdmobAd
{
    static AdmobAd instance;

    /// <summary>How many interstitial ads the game has asked for.</summary>
    public int InterstitialRequests { get; private set; }

    public static AdmobAd Instance()
    {
        if (instance == null) instance = new AdmobAd();
        return instance;
    }

    public void ShowInterstitialAd()
    {
        InterstitialRequests++;
        Debug.Log("AdmobAd: interstitial requested (" + InterstitialRequests + ")");
    }
}
