/*
 * Loads the Startup scene additively in Start and manages one Google Mobile Ads interstitial and
 * one rewarded ad, each requested again after it closes. Other code reaches the instance through
 * the static Config property. While ads are disabled the ready properties report true and the show
 * methods do nothing, so a caller waiting for an ad is not held up.
 */
using GoogleMobileAds.Api;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Configuration : UnityEngine.MonoBehaviour
{
    public InterstitialAd InterstitialAD { get; private set; }
    public RewardedAd RewardAD { get; private set; }
    public bool IntersitialADReady
    {
        get
        {
            // Disabled ads count as ready so the flow waiting on them can continue.
            if (!_enableAD)
                return true;            
            return InterstitialAD == null ? false : InterstitialAD.IsLoaded();
        }
    }
    public bool RewardADReady
    {
        get
        {
            if (!_enableAD)
                return true;            
            return RewardAD == null ? false : RewardAD.IsLoaded();
        }
    }
    public bool EnableAD
    {
        get
        {
            return _enableAD;
        }
        set
        {
            // Enabling requests any ad not yet created; disabling leaves existing ads in place.
            if (value)            
            {
                if (InterstitialAD ==null)
                    RequestInterstitialAd();
                if (RewardAD == null)
                    RequestRewardedAD();
            }
            _enableAD = value;
        }
    }

    private bool _enableAD = true;
    // Interstitial    
    public void RequestInterstitialAd()
    {
        string adUnitId = "YOUR_INTERSTITIAL_AD_UNIT_ID";
        InterstitialAD = new InterstitialAd(adUnitId);
        AdRequest request = new AdRequest.Builder().Build();
        InterstitialAD.LoadAd(request);
        // The close handler is attached to each new instance, which is destroyed and replaced when
        // it closes.
        InterstitialAD.OnAdClosed += _interstitial_OnAdClosed;
    }

    private void _interstitial_OnAdClosed(object sender, EventArgs e)
    {
        // 重置
        InterstitialAD.Destroy();
        RequestInterstitialAd();
    }

    // Reward AD
    public void RequestRewardedAD()
    {
        string adUnitId = "YOUR_REWARDED_AD_UNIT_ID";
        RewardAD = new RewardedAd(adUnitId);
        AdRequest request = new AdRequest.Builder().Build();
        RewardAD.LoadAd(request);
        RewardAD.OnAdClosed += _rewardad_OnAdClosed;
        RewardAD.OnAdFailedToLoad += _rewardad_OnAdFailedToLoad;
    }

    private void _rewardad_OnAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
    {
        // Retries by method name after 10 seconds, repeating on every failed load.
        Invoke("RequestRewardedAD", 10f);
    }

    private void _rewardad_OnAdClosed(object sender, EventArgs e)
    {
        // 重置
        RequestRewardedAD();
    }

    public void ShowInterstitialAd()
    {
        if (_enableAD)
            InterstitialAD.Show();
    }

    public void ShowRewardAD()
    {
        if (_enableAD)
            RewardAD.Show();
        
    }

    private static Configuration _configuration;

    public static Configuration Config
    {
        get
        {
            // Cached after the first lookup; needs an active object named UnityAds that carries
            // this component.
            if (_configuration == null)
            {
                _configuration = UnityEngine.GameObject.Find("UnityAds").GetComponent<Configuration>();
            }
            return _configuration;
        }
    }

    void Start()
    {
        AsyncOperation ao = SceneManager.LoadSceneAsync("Startup", LoadSceneMode.Additive);
        ao.completed += Load_completed;
        // Ads are requested at start only while enabled; turning EnableAD on later requests them
        // then.
        if(_enableAD)
        {
            RequestInterstitialAd();
            RequestRewardedAD();
        }
    }

    private void Load_completed(AsyncOperation obj)
    {
    }

    void Update()
    {

    }

}
