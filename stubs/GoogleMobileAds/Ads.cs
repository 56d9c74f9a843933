// Stand-in for the Google Mobile Ads service: ads load at once and show nothing. A loaded ad's
// Show raises its events (a rewarded ad's reward, then closed) and leaves it unloaded; Show on an
// ad that is not loaded raises OnAdFailedToShow.
using System;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class AdError
    {
        readonly string message;
        public AdError(string message) { this.message = message; }
        public string GetMessage() { return message; }
    }

    public class AdErrorEventArgs : EventArgs
    {
        public AdError AdError { get; set; }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public AdError LoadAdError { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public abstract class Ad
    {
        bool loaded;

        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<AdErrorEventArgs> OnAdFailedToShow;

        /// <summary>
        /// The ad unit ID is ignored in this stub; the real SDK uses it to choose which ad to
        /// request.
        /// </summary>
        protected Ad(string adUnitId) { }

        public void LoadAd(AdRequest request) { loaded = true; }

        public bool IsLoaded() { return loaded; }

        public void Show()
        {
            if (!loaded)
            {
                OnAdFailedToShow?.Invoke(this, new AdErrorEventArgs { AdError = new AdError("The ad is not loaded.") });
                return;
            }
            loaded = false;
            Shown();
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void Shown() { }

        public void Destroy() { loaded = false; }

    }

    public class InterstitialAd : Ad
    {
        public InterstitialAd(string adUnitId) : base(adUnitId) { }
    }

    public class RewardedAd : Ad
    {
        public event EventHandler<Reward> OnUserEarnedReward;

        public RewardedAd(string adUnitId) : base(adUnitId) { }

        /// <summary>
        /// The reward type and amount are fixed in this stub; the real SDK reports the reward set
        /// for the ad unit.
        /// </summary>
        protected override void Shown() { OnUserEarnedReward?.Invoke(this, new Reward { Type = "reward", Amount = 1 }); }
    }
}
