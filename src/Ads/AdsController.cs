/*
 * Wraps the Heyzap video ad calls in a scene component reached through a lazily found static
 * instance. Start initializes the SDK and prefetches a video; callers then use FetchVideoAds to
 * load another and ShowVideoAds to play one.
 */
using UnityEngine;
using Heyzap;

namespace Ads
{
    public class AdsController : MonoBehaviour
    {
        private static AdsController _instance;

        #region Public properties

        public static AdsController Instance
        {
            get
            {
                // The scene is searched only while no instance is cached, and the found object is
                // kept across scene loads.
                if (_instance == null)
                {
                    _instance =
                        FindObjectOfType(typeof(AdsController))
                        as AdsController;

                    if (_instance != null)
                    {
                        DontDestroyOnLoad(_instance.gameObject);
                    }
                }

                return _instance;
            }
        }

        #endregion Public properties

        // Use this for initialization
        private void Start()
        {
            HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", HeyzapAds.FLAG_NO_OPTIONS);
            HZVideoAd.Fetch();
        }

        public void FetchVideoAds()
        {
            HZVideoAd.Fetch();
        }
        public void ShowVideoAds()
        {
            // When no video is ready, nothing is shown and no new fetch is started.
            if (HZVideoAd.IsAvailable())
            {
                HZVideoAd.Show();
            }
        }
    }
}
