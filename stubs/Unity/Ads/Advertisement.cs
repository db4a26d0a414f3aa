// Stand-in for Unity Ads (the video ad service): a plain stand-in; ads are ready once initialized and every show finishes on the next frame.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        /// <summary>Stand-in switch: false makes every placement unavailable (set by tests).</summary>
        public static bool StandInReady = true;

        private static ShowOptions _pending;
        private static int _shownFrame;
        private static Pump _pump;

        public static bool isInitialized { get; private set; }
        // A show in progress ends with its pump (destroyed by a reset) as well as with its result.
        public static bool isShowing { get { return _pending != null && _pump; } }

        public static void Initialize(string gameId, bool testMode) { isInitialized = true; }

        public static bool IsReady(string placementId) { return isInitialized && StandInReady && !isShowing; }

        public static void Show(string placementId, ShowOptions options)
        {
            if (!_pump)
            {
                var go = new GameObject("StandInAds");
                Object.DontDestroyOnLoad(go);
                _pump = go.AddComponent<Pump>();
            }
            _pending = options ?? new ShowOptions();
            _shownFrame = Time.frameCount;
        }

        private class Pump : MonoBehaviour
        {
            private void Update()
            {
                if (_pending == null || Time.frameCount <= _shownFrame) return;
                ShowOptions o = _pending;
                _pending = null;
                if (o.resultCallback != null) o.resultCallback(ShowResult.Finished);
            }
        }
    }
}
