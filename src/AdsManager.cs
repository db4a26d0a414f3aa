/*
 * Wraps Unity Ads for videos and Google Mobile Ads for a top banner. The video SDK is initialized
 * in the constructor. The banner is created on the first ShowBanner call, and its loaded handler
 * applies the most recently requested visibility. Rewarded and plain videos share one completion
 * callback field. _adVisible is true from Show until the result arrives.
 */
using System;
using UnityEngine;
using GoogleMobileAds;
using GoogleMobileAds.Api;
using UnityEngine.Advertisements;

public class AdsManager {
  private BannerView _banner;
  /// <summary>
  /// The wanted visibility is kept so that a show or hide requested before loading takes effect in
  /// HandleBannerLoaded.
  /// </summary>
  private bool _showBanner;
  private bool _bannerReady;
  private SSTools.Callback _onCompleted;
  private string _userid;
  private bool _adVisible;

  public AdsManager() {
    InitializeVideo("UNITY_ADS_GAME_ID", CTSGlobals.Beta);
  }

  public void SetUser(string id) {
    _userid = id;
  }

  private void InitializeVideo(string gameid, bool dev) {
    if (!Advertisement.isInitialized) {
      Advertisement.Initialize(gameid, dev);
    }
  }

  private void InitializeBanner(string adUnitId, bool dev) {
    _banner = new BannerView(adUnitId, AdSize.Banner, AdPosition.Top);
    _banner.OnAdLoaded += HandleBannerLoaded;
    _banner.OnAdClosed += HandleBannerClosed;

    // Load banner
    _banner.LoadAd(createAdRequest());
  }

  public bool IsRewardedVideoReady() {
    return Advertisement.IsReady("rewardedVideoZone");
  }

  public bool IsVideoReady() {
    return Advertisement.IsReady("defaultZone");
  }

  public bool IsAdVisible() {
    return _adVisible;
  }

  public void ShowBanner(bool show) {
    _showBanner = show;

    // The first call only creates and loads the banner; visibility is applied when it loads.
    if (_banner == null) {
      InitializeBanner("ADMOB_BANNER_UNIT_ID", CTSGlobals.Beta);
    } else if (_bannerReady) {
      if (show) {
        _banner.Show();
      } else {
        _banner.Hide();
      }
    }
  }

  public void UnloadBanner() {
    if (_bannerReady) {
      _banner.Hide();
    }

    // Requires an existing banner, so ShowBanner must have been called first.
    _banner.Destroy();
    _banner = null;
  }

  public void ShowRewardedVideo(SSTools.Callback onCompleted) {
    // While an ad is showing, the new request is ignored and its callback never runs.
    if (Advertisement.isShowing) {
      return;
    }

    _onCompleted = onCompleted;
    var options = new ShowOptions { resultCallback = VideoCallback };
    Advertisement.Show("rewardedVideoZone", options);
    _adVisible = true;
  }

  public void ShowVideo(SSTools.Callback done=null) {
    if (Advertisement.isShowing) {
      return;
    }

    _onCompleted = done;
    var options = new ShowOptions { resultCallback = ReadyCallback };
    Advertisement.Show("defaultZone", options);
    _adVisible = true;
  }

  public void OnPause(bool pauseStatus) {
  }

  private void VideoCallback(ShowResult res) {
    _adVisible = false;
    // The rewarded callback runs only on Finished; a skipped or failed video gives no reward.
    if (res == ShowResult.Finished && _onCompleted != null) {
      _onCompleted();
    }
  }

  private void ReadyCallback(ShowResult res) {
    _adVisible = false;
    // A plain video calls back whatever the result.
    if (_onCompleted != null) {
      _onCompleted();
    }
  }

  public void HandleBannerLoaded(object sender, EventArgs args) {
    _bannerReady = true;
    if (_showBanner) {
      _banner.Show();
    } else {
      _banner.Hide();
    }
  }

  public void HandleBannerClosed(object sender, EventArgs args) {
  }
    
  // Returns an ad request with custom ad targeting.
  private static AdRequest createAdRequest() {
    return new AdRequest.Builder().
      AddKeyword("game").
      AddKeyword("racing").
      AddKeyword("simulation").
      SetGender(Gender.Male).
      TagForChildDirectedTreatment(false).
      AddExtra("color_bg", "000000").
      Build();
  }
}
