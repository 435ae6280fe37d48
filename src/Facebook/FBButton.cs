/*
 * Drives a single Share button from FBController. It hides itself when no controller exists;
 * otherwise a click logs in first, or shares when already logged in. It subscribes to the
 * controller's LoginHandler and drops that subscription after the first login or when destroyed.
 */
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace Facebook
{
    public class FBButton : MonoBehaviour
    {
        [SerializeField]
        private Button _LoginButton;
        [SerializeField]
        private Text _LoginText;

        // Use this for initialization
        void Start()
        {
            if (FBController.Instance == null)
            {
                this.gameObject.SetActive(false);
                return;
            }

            UpdateText();
            _LoginText.text = "Share";
            // A successful login raises this and also opens a share from the controller, so the
            // first click both logs in and shares.
            FBController.Instance.LoginHandler += OnLoginComplete;
            _LoginButton.onClick.AddListener(this.OnLoginClick);
        }

        private void UpdateText()
        {
        }

        private void OnLoginClick()
        {
            if (FBController.Instance == null)
            {
                return;
            }

            if (!FBController.Instance.IsLoggedIn)
            {
                FBController.Instance.FBLogin();
            }
            else
            {
                FBController.Instance.Share();   
            }

        }

        void OnLoginComplete()
        {
            if (FBController.Instance != null)
                FBController.Instance.LoginHandler -= OnLoginComplete;

            UpdateText();
        }

        private void OnDestroy()
        {
            if (FBController.Instance != null)
                FBController.Instance.LoginHandler -= OnLoginComplete;
        }
    }
}
