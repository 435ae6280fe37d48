/*
 * A collectible pickup spawned through Photon. When _IsAnimate is set, it pulses its sprite in an
 * endless DOTween loop, and it can pick a random sprite. RemoveFromMap hides the item locally at
 * once, has the master destroy it over the network, and for small items requests a replacement so
 * the item count stays the same. _IsRemoved blocks double removal, and OnPhotonInstantiate clears
 * it because pooled objects are reused.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

namespace Game
{
	[RequireComponent(typeof(PhotonView))]
	public class MapItem : MonoBehaviour {
        public bool IsBig = false;

        [SerializeField]
		List<Sprite> _RandomSprites;
		[SerializeField]
		private SpriteRenderer _View;

		Sequence _LoopTween;

		[SerializeField]
		private bool _IsAnimate = true;

		private PhotonView _PhotonView;


		bool _IsRemoved;
		public bool IsRemoved {
			get { return _IsRemoved; }
		}

		void Awake()
		{
		}

		GameManager _Manager;

		// Use this for initialization
		void Start () {
			if (_IsAnimate)
			{
                // Big items are 1.9 times larger. With a base scale of 1, a big item pulses
                // between 0.95 and 1.9, and each half of the cycle lasts a random 0.5 to 1.5
                // seconds.
                float scale = IsBig ? 1.9f : 1;
				var localScale = _View.transform.localScale;
                _View.transform.localScale = localScale * scale;

				float time = UnityEngine.Random.Range(0.5f, 1.5f);
				_LoopTween = DOTween.Sequence();
				_LoopTween.Append(_View.transform.DOScale(localScale * 0.5f * scale, time));
				_LoopTween.Append(_View.transform.DOScale(localScale * 1f * scale, time));
				// A loop count of −1 repeats the sequence without end. OnEnable and OnDisable
				// resume and pause it.
				_LoopTween.SetLoops(-1);
				_LoopTween.Play();
			}

			_PhotonView = GetComponent<PhotonView>();

			_Manager = GameObject.FindObjectOfType<GameManager>();

			if(_View != null && _RandomSprites.Count > 0)
			{
				_View.sprite = _RandomSprites[UnityEngine.Random.Range(0, _RandomSprites.Count)];
			}
		}

		private void OnPhotonInstantiate(PhotonMessageInfo info)
		{
			_IsRemoved = false;
			gameObject.SetActive(true);
		}

		void OnEnable()
		{
			_LoopTween.Play();
		}

		void OnDisable()
		{
			_LoopTween.Pause();
		}

		[PunRPC]
		void DoRemove()
		{
			// Repeated RPCs, or a local removal already done, are ignored.
			if (_IsRemoved)
			{
				return;
			}

			_IsRemoved = true;

			if (PhotonNetwork.isMasterClient)
			{
				PhotonNetwork.Destroy(gameObject);
			}
		}

		public void RemoveFromMap()
		{
			if (_IsRemoved)
			{
				return;
			}

			_IsRemoved = true;

            // Only small items ask GameManager for a replacement. Big items and loot are not
            // replaced.
            if (!IsBig)
            {
                _Manager.GenerateItem(false);
            }

			if (PhotonNetwork.isMasterClient)
			{
				PhotonNetwork.Destroy(gameObject);
			}
			else
			{
				_PhotonView.RPC("DoRemove", PhotonTargets.MasterClient);
			}

			// Hidden at once, so it cannot be collected again locally before the master's network
			// destroy arrives.
			gameObject.SetActive(false);
		}
	}
}
