/*
 * Wraps the Facebook SDK in one persistent scene object that initializes the SDK in Awake, logs in
 * with publish permission, shares a store link and downloads profile pictures. SDK callbacks raise
 * the public InitHandler, LoginHandler and ProfileImageLoaded actions and set ProfileImage or
 * IsShared. After init, the profile picture is fetched at once if a session exists; otherwise a
 * coroutine polls until login. Other users' avatars are cached by user id as sprites.
 */
using Facebook.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook
{
    public class FBController : MonoBehaviour
    {
        public Action InitHandler;
        public Action LoginHandler;
        public Action ProfileImageLoaded;
        public Texture2D ProfileImage;

        /// <summary>
        /// Avatar sprites keyed by user id; filled only by successful downloads in OnLoadImage and
        /// never cleared.
        /// </summary>
        private Dictionary<string, Sprite> _CachedAvas = new Dictionary<string, Sprite>();
        /// <summary>
        /// Set only by a share that was neither cancelled nor failed; stays true until ResetShared.
        /// </summary>
        private bool _IsShared;

        public bool IsShared { get { return _IsShared; } }

        public void ResetShared()
        {
            _IsShared = false;
        }

        private static FBController _instance;

        #region Public properties

        public static FBController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance =
                        FindObjectOfType(typeof(FBController))
                        as FBController;

                    if (_instance != null)
                    {
                        DontDestroyOnLoad(_instance.gameObject);
                    }
                }

                return _instance;
            }
        }

        private void Awake()
        {
            // The first instance to wake becomes the singleton; any later one destroys its own
            // GameObject.
            if (_instance == null)
            {
                //If I am the first instance, make me the Singleton
                _instance = this;
                DontDestroyOnLoad(this);
            }
            else
            {
                //If a Singleton already exists and you find
                //another reference in scene, destroy it!
                if (this != _instance)
                    Destroy(this.gameObject);
            }

            FB.Init(OnInitComplete, OnHideUnity);
        }
        #endregion Public properties

        // Use this for initialization
        private void Start()
        {
        }

        public bool IsLoggedIn
        {
            // The && short-circuits, so the login flag is read only once the SDK is initialized.
            get { return FB.IsInitialized && FB.IsLoggedIn; }
        }

        private void OnInitComplete()
        {
            Debug.LogFormat("FB: OnInitComplete {0} {1}", FB.IsInitialized, FB.IsLoggedIn);

            if (InitHandler != null)
                InitHandler();

            if (FB.IsLoggedIn)
            {
                UpdateProfile();
            }
            else
            {
                // Without a session, CheckFbInit waits for a login made elsewhere.
                StartCoroutine(CheckFbInit());
            }
        }

        private IEnumerator CheckFbInit()
        {
            // Rechecks every 3 seconds with no upper limit, then fetches the profile picture once
            // logged in.
            while (!FB.IsLoggedIn)
            {
                yield return new WaitForSeconds(3);
                Debug.Log("FB: Check Login");
            }

            UpdateProfile();
        }

        public void FBLogin()
        {
            // Connect Extended Permissions
            List<string> permissions = new List<string>();
            permissions.Add("publish_actions");
            // OnLoginResult runs on completion and acts only if a session now exists.
            FB.LogInWithPublishPermissions(permissions, OnLoginResult);
        }

        public void Share()
        {
            FB.ShareLink(
                new System.Uri("https://play.google.com/store/apps/details?id=com.seltatro.snakes"),
                "Join our game!",
                "Let's play together! Grow your snake!",
                null,
                ShareCallback);
        }

        private void ShareCallback(IShareResult result)
        {
            // Cancelled or failed shares leave IsShared unchanged.
            if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
            {
                return;
            }
            _IsShared = true;
        }

        private void OnHideUnity(bool isGameShown)
        {
        }

        protected void OnLoginResult(IResult result)
        {
            Debug.Log("FB: OnLoginResult");
            if (FB.IsLoggedIn)
            {
                // On success, listeners are told first, then the profile picture is requested and
                // a share dialog is opened.
                if (LoginHandler != null)
                    LoginHandler();

                Debug.Log("FB: OnLoginComplete");
                UpdateProfile();
                Share();
            }
        }

        public static string GetUserId()
        {
            // Returns an empty string when there is no access token.
            if (AccessToken.CurrentAccessToken == null)
                return string.Empty;

            return AccessToken.CurrentAccessToken.UserId;
        }

        private void UpdateProfile()
        {
            Debug.Log("FB: UpdateProfile");
            // redirect=false makes the Graph API return JSON whose data.url holds the picture
            // address instead of redirecting to the image.
            FB.API("/me/picture?redirect=false", HttpMethod.GET, ProfilePhotoCallback);
        }

        void ProfilePhotoCallback(IGraphResult result)
        {
            if (string.IsNullOrEmpty(result.Error) && !result.Cancelled)
            {
                // Reads data.url from the redirect=false response; failed or cancelled requests
                // are dropped without notice.
                IDictionary dict = result.ResultDictionary["data"] as IDictionary;
                var picUrl = dict["url"] as string;
                StartCoroutine(FetchProfileImage(picUrl));
            }
        }

        private void FBAPICallback(IGraphResult result)
        {
            Debug.Log("FB: FBAPICallback");
            if (!string.IsNullOrEmpty(result.Error) || result.Cancelled)
            {
                // Error;
                return;
            }
            Debug.Log(result.RawResult);
        }

        IEnumerator FetchProfileImage(string url)
        {
            var webUrl = new WWW(url);
            yield return webUrl;

            // Export
            ProfileImage = webUrl.texture;
            webUrl.Dispose();

            // Notify
            if (ProfileImageLoaded != null)
                ProfileImageLoaded();
        }

        public void LoadImage(string userId, Action<Sprite> callback)
        {
            Sprite ava;
            // A cached sprite is passed to the callback at once, within this call, without
            // starting a coroutine.
            if (_CachedAvas.TryGetValue(userId, out ava))
            {
                if (callback != null)
                {
                    callback(ava);
                }
                return;
            }
            // Two requests for the same uncached id both download, and the later result overwrites
            // the cache entry.
            StartCoroutine(OnLoadImage(userId, callback));
        }

        private IEnumerator OnLoadImage(string userId, Action<Sprite> callback)
        {
            var url = Uri.EscapeUriString("https://graph.facebook.com/" + userId + "/picture?width=50&height=50");
            var webUrl = new WWW(url);
            yield return webUrl;
            // On a download error no sprite is made, nothing is cached and the callback is never
            // called.
            var icon = string.IsNullOrEmpty(webUrl.error) ? webUrl.texture : null;
            webUrl.Dispose();
            if (icon != null)
            {
                // Uses the whole texture with a centered pivot; 50x50 is the size requested in the
                // URL.
                var ava = Sprite.Create(icon, new Rect(0, 0, icon.width, icon.height), new Vector2(0.5f, 0.5f));
                _CachedAvas[userId] = ava;
                if (callback != null) callback(ava);
            }
        }
    }
}
