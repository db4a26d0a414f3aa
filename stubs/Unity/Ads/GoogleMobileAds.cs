// Stand-in for Google Mobile Ads (AdMob banners): a plain stand-in; banners load at once and only keep their shown state.
using System;

namespace GoogleMobileAds { }

namespace GoogleMobileAds.Api
{
    public enum AdPosition { Top }
    public enum Gender { Male }

    public class AdSize
    {
        public static AdSize Banner { get; } = new AdSize();
    }

    public class AdRequest
    {
        public class Builder
        {
            public Builder AddKeyword(string keyword) { return this; }
            public Builder SetGender(Gender g) { return this; }
            public Builder TagForChildDirectedTreatment(bool b) { return this; }
            public Builder AddExtra(string key, string value) { return this; }
            public AdRequest Build() { return new AdRequest(); }
        }
    }

    public class BannerView
    {
        public bool IsShown;
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<EventArgs> OnAdClosed;

        public BannerView(string adUnitId, AdSize size, AdPosition position) { }

        /// <summary>
        /// Loading finishes within this call and always raises OnAdLoaded, unlike Google Mobile
        /// Ads, which loads over the network and can fail.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            IsShown = true;
            if (OnAdLoaded != null) OnAdLoaded(this, EventArgs.Empty);
        }

        public void Show() { IsShown = true; }
        public void Hide() { IsShown = false; }
        public void Destroy() { IsShown = false; }
    }
}
