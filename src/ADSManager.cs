/*
 * Keeps one ad controller alive across scene loads. It loads an AdMob bottom banner and an
 * interstitial from a single shared request, and initializes Unity Ads for rewarded video.
 * Interstitials are rate-limited: a repeating timer re-arms the canShowAds flag, and each show
 * attempt that gets past the flag clears it again. Closing an interstitial disposes it and loads a
 * new one, and closing the banner reloads it. A finished rewarded video grants hints through
 * PlayerPrefs and opens a dialog.
 */
using GoogleMobileAds.Api;
using System;
using UnityEngine;
using UnityEngine.Advertisements;

public class ADSManager : MonoBehaviour
{

    /// <summary>
    /// The first instance claims this in Awake and survives scene loads; any later copy destroys
    /// its own GameObject.
    /// </summary>
    public static ADSManager instance = null;
    //Admob ADS
    private BannerView bannerView_admob; //Admob ADS
    private InterstitialAd interstitial_admob; //Admob ADS

    private AdRequest request_admob; //Admob ADS Request

    /// <summary>
    /// Starts false, so no interstitial can show until the first ResetAds tick, adsTimer seconds
    /// after Start.
    /// </summary>
    private bool canShowAds = false;

    private string AndroidBannerID_Admob = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX"; //Android Admob Banner ID
    private string AndroidInterstitialID_Admob = "ca-app-pub-XXXXXXXXXXXXXXXX/YYYYYYYYYY"; // Android Admob Interstitial ID
    private string AndroidUnityVideoID = "YOUR_UNITY_GAME_ID";

    /// <summary>
    /// Delay before the first ResetAds call and between later ones; at 180, interstitials show at
    /// most once per three minutes.
    /// </summary>
    float adsTimer = 180f;

    void Awake()
    {
        if (instance == null) //(DDOL) İleride banner veya IAP entegresi için kullanabiliriz cünkü bir sonraki scene de ADS'i başlatacak script yok                  
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    void ResetAds()
    {
        canShowAds = true;
    }

    // Use this for initialization
    void Start()
    {
        // The request is built once and reused by every banner and interstitial load, including
        // reloads after a close, so it must exist before RequestBanner and RequestInterstitial
        // run.
        request_admob = new AdRequest.Builder()/* Admob ADS Request*/
            .AddTestDevice("YOUR_TEST_DEVICE_ID_1") /* Admob Request Tanimlanmasi */
            .AddTestDevice("YOUR_TEST_DEVICE_ID_2")
            .AddTestDevice("YOUR_TEST_DEVICE_ID_3")
            .Build();/* Admob ADS Request Tanimlanmasi */

        RequestBanner();
        RequestInterstitial();
        Advertisement.Initialize(AndroidUnityVideoID);
        InvokeRepeating("ResetAds", adsTimer, adsTimer);
    }

    private void RequestInterstitial()
    {
        interstitial_admob = new InterstitialAd(AndroidInterstitialID_Admob);
        // Closing the ad leads to disposal and a fresh load, so another interstitial is requested
        // after each one is shown.
        interstitial_admob.OnAdClosed += (a, b) => { InterstitialOnClosed(); };
        interstitial_admob.LoadAd(request_admob);
    }

    public bool IsVideoReady()
    {
        // ShowRewardedAd does not call this, so readiness is checked only where callers call it
        // first.
        return Advertisement.isInitialized && Advertisement.IsReady();
    }

    public void ShowRewardedAd()
    {
        var options = new ShowOptions { resultCallback = HandleShowResult };
        Advertisement.Show("rewardedVideo", options);
    }

    private void InterstitialOnClosed()
    {
        try
        {
            // Exceptions from Destroy are swallowed so the reload below still runs.
            interstitial_admob.Destroy();
        }
        catch (Exception) { }
        RequestInterstitial();
    }

    private void HandleShowResult(ShowResult result)
    {
        // Only Finished grants the reward; Skipped and Failed are only logged.
        switch (result)
        {
            case ShowResult.Finished:
                RewardedVideoOnReward();

                break;
            case ShowResult.Skipped:
                Debug.Log("The ad was skipped before reaching the end.");
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                break;
        }
    }

    private void RewardedVideoOnReward()
    {
        // Adds three to the stored count, which defaults to 0; for example 2 hints become 5.
        // GameManager's Hint button spends from the same key.
        PlayerPrefs.SetInt("Hints", PlayerPrefs.GetInt("Hints", 0) + 3);
        GenericDialogSystem.instance.ShowDialog("CongratsDialog");
    }

    private void RequestBanner()
    {
        bannerView_admob = new BannerView(AndroidBannerID_Admob, AdSize.SmartBanner, AdPosition.Bottom);
        bannerView_admob.OnAdLoaded += BannerOnLoaded;
        bannerView_admob.OnAdClosed += BannerOnClosed;
        bannerView_admob.LoadAd(request_admob);
    }

    public void ShowInterstitialAds()
    {
        // Calls made before the timer re-arms the flag do nothing.
        if (!canShowAds)
            return;

        if (interstitial_admob != null)
            interstitial_admob.Show();
        else
            RequestInterstitial();

        // Cleared even when only a new load was started, so that call also uses up the current
        // window.
        canShowAds = false;
    }

    void BannerOnLoaded(object sender, EventArgs e)
    {

    }

    void BannerOnClosed(object sender, EventArgs e)
    {
        bannerView_admob.LoadAd(request_admob);
    }
    public void ShowBanner()
    {

        if (bannerView_admob != null)
            bannerView_admob.Show();
    }
    void HideBanner()
    {
        if (bannerView_admob != null)
        {
            bannerView_admob.Hide();
        }
    }
}
