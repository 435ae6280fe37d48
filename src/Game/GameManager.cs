/*
 * Runs a networked round over Photon. On joining a room, every client spawns its own snake at a
 * random free spot inside Region. Only the master client fills the map with items, stones, NPC
 * snakes and bug spawners, using scene objects that belong to the room. Generate calls made on
 * other clients go to the master as RPCs, so one client creates all shared content. Start must run
 * before any of these RPCs, since it sets _PhotonView and installs NetworkPool as Photon's prefab
 * pool. While in a room, the master checks every few seconds that the bug count is still at
 * _BugsCount.
 */
using UnityEngine;
using System.Collections.Generic;
using Gui;
using UnityEngine.UI;
using System;
using Ads;
using Facebook;
using Sounds;

namespace Game
{
	public class GameManager : Photon.MonoBehaviour
	{
		[SerializeField]
		private GameGuiController _GuiController;
		[SerializeField]
		private Transform _GameContainer;
		[SerializeField]
		private Text _LogLabel;

		/// <summary>
		/// The play area in world units. Every random spawn point is drawn uniformly between its
		/// min and max corners, and MapBorger and MobController read it as the map bounds.
		/// </summary>
		public Rect Region;
		[SerializeField]
		private List<string> _MapItemsNames;
		[SerializeField]
		private int _ItemsCount;
		[SerializeField]
		private int _StonesCount;
		[SerializeField]
		private int _BugsCount;
		[SerializeField]
		private int _NpsCount;
		[SerializeField]
		private int _OfflineNpsCount;
		/// <summary>
		/// Seconds between the master's bug checks. _CheckBugsTime counts down from this value.
		/// </summary>
		private float _CheckBugsInterval = 5f;

		/// <summary>
		/// True from OnJoinedRoom until OnLeftRoom. It gates the Escape key and the periodic bug
		/// check.
		/// </summary>
		private bool _IsInRoom;

		private PhotonView _PhotonView;

		// Use this for initialization
		void Start ()
		{
			SoundManager.PlayMusic("main");

			_PhotonView = PhotonView.Get(this);

			// From here on, PhotonNetwork.Instantiate and Destroy go through NetworkPool's Spawn
			// and Recycle instead of creating and destroying objects.
			PhotonNetwork.PrefabPool = GetComponent<NetworkPool>();

			// The first bug check runs one full interval after Start.
			_CheckBugsTime = _CheckBugsInterval;
		}

		public void Log(string msg)
		{
			_LogLabel.text = msg;
		}

		private void OnJoinedRoom()
		{
			AdsController.Instance.FetchVideoAds();
			_IsInRoom = true;
			// Each client creates its own player. World content is generated only below, on the
			// master, so it is not made once per client.
			CreatePlayer();

			//Generating items and obstacles
			if (PhotonNetwork.isMasterClient)
			{
				for (int i = 0; i < _ItemsCount; ++i)
				{
					GenerateItem(false);
				}

				for (int i = 0; i < _StonesCount; ++i)
				{
					GenerateStone();
				}


				// Offline play uses its own NPC count. For example, with _OfflineNpsCount 3 and
				// _NpsCount 0, NPCs appear only offline.
				int npcs = PhotonNetwork.offlineMode ? _OfflineNpsCount : _NpsCount;
				for (int i = 0; i < npcs; ++i)
				{
					GenerateNPC();
				}

				for (int i = 0; i < _BugsCount; ++i)
				{
					GenerateBugResp();
				}
			}

		}

		void CreatePlayer()
		{
			var rect = Region;
			var position = new Vector3(0, 0, 0);

			//Find free position for player
			int maxLoops = 100;
			// Draws random points until none has a collider within 7.3 units, trying at most 100
			// times. If every try overlaps, the last point is used anyway.
			do
			{
				position = new Vector3(UnityEngine.Random.Range(rect.min.x, rect.max.x), UnityEngine.Random.Range(rect.min.y, rect.max.y), 0);
				--maxLoops;
			}
			while (Physics2D.OverlapCircle(position, 7.3f) != null && maxLoops > 0);


			// Unlike the InstantiateSceneObject calls below, this object is owned by the local
			// client.
			var gameObject = PhotonNetwork.Instantiate("SnakeSpline", position, Quaternion.identity, 0);
			_GuiController.SnakeMover = gameObject.GetComponent<InterpolatedSpline>();
			gameObject.transform.SetParent(_GameContainer);

		}

		void OnLeftRoom()
		{
			_IsInRoom = false;

			if (PhotonNetwork.offlineMode)
			{
				ClearGame();
			}

			FBController.Instance.ResetShared();

			AdsController.Instance.ShowVideoAds();
		}

		void CheckBugs()
		{
			var bugs = FindObjectsOfType<MobController>();

			// Spawns only the shortfall. For example, with _BugsCount 10 and 7 MobControllers
			// found, it spawns 3. If 12 are found, the loop does not run.
			for (int i = _BugsCount - bugs.Length; i > 0; --i)
			{
				GenerateBug();
			}
		}

		public void GenerateNPC()
		{
			var position = new Vector3(UnityEngine.Random.Range(Region.min.x, Region.max.x), UnityEngine.Random.Range(Region.min.y, Region.max.y), 0);

			var gameObject = PhotonNetwork.InstantiateSceneObject("SnakeNPCSpline", position, Quaternion.identity, 0, null);
			gameObject.transform.SetParent(_GameContainer);
		}

		void GenerateStone()
		{
			var position = new Vector3(UnityEngine.Random.Range(Region.min.x, Region.max.x), UnityEngine.Random.Range(Region.min.y, Region.max.y), 0);
			// The integer Range returns 0..99, so values 51..99 (49 of 100) choose Stone_1_Pref
			// and 0..50 (51 of 100) choose Stone_2_Pref.
			var name = UnityEngine.Random.Range(0, 100) > 50 ? "Stone_1_Pref" : "Stone_2_Pref";

			var gameObject = PhotonNetwork.InstantiateSceneObject(name, position, Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), Vector3.forward), 0, null);
			gameObject.transform.SetParent(_GameContainer);
		}

		void GenerateBugResp()
		{

			var position = new Vector3(UnityEngine.Random.Range(Region.min.x, Region.max.x), UnityEngine.Random.Range(Region.min.y, Region.max.y), 0);

			// Places a respawn marker and one bug on the same spot. OnGenerateBug later uses
			// objects tagged BugResp as spawn points.
			var gameObject = PhotonNetwork.InstantiateSceneObject("EnemyRespawnPref", position, Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), Vector3.forward), 0, null);
			gameObject.transform.SetParent(_GameContainer);

			gameObject = PhotonNetwork.InstantiateSceneObject("EnemyPref", position, Quaternion.identity, 0, null);
			gameObject.transform.SetParent(_GameContainer);
		}

		/// <summary>
		/// RPC target for GenerateBug. It acts only if the receiver is the master at the moment it
		/// runs.
		/// </summary>
		[PunRPC]
		void DoGenerateBug()
		{
			if (PhotonNetwork.isMasterClient)
			{
				OnGenerateBug();
			}
		}

		void OnGenerateBug()
		{
			// New bugs appear at a random BugResp object. If none exists, they appear at a random
			// point in Region.
			var respawns = GameObject.FindGameObjectsWithTag("BugResp");
			Vector3 position;
			if (respawns.Length == 0)
			{
				position = new Vector3(UnityEngine.Random.Range(Region.min.x, Region.max.x), UnityEngine.Random.Range(Region.min.y, Region.max.y), 0);
			}
			else
			{
				position = respawns[UnityEngine.Random.Range(0, respawns.Length)].transform.position;
			}

			var gameObject = PhotonNetwork.InstantiateSceneObject("EnemyPref", position, Quaternion.identity, 0, null);
			gameObject.transform.SetParent(_GameContainer);
		}

		/// <summary>
		/// The master spawns the bug directly. Any other client sends an RPC, and the master then
		/// runs OnGenerateBug. GenerateItem and GenerateLoot follow the same pattern.
		/// </summary>
		public void GenerateBug()
		{
			if (PhotonNetwork.isMasterClient)
			{
				OnGenerateBug();
			}
			else
			{
				_PhotonView.RPC("DoGenerateBug", PhotonTargets.MasterClient);
			}
		}

		[PunRPC]
		void DoGenerateItem(bool big)
		{
			if (PhotonNetwork.isMasterClient)
			{
				OnGenerateItem(big);
			}
		}

		void OnGenerateItem(bool big)
		{
			var position = new Vector3(UnityEngine.Random.Range(Region.min.x, Region.max.x), UnityEngine.Random.Range(Region.min.y, Region.max.y), 0);
			var name = big ? "BigMapItemPref" : "MapItemPref";


			var gameObject = PhotonNetwork.InstantiateSceneObject(name, position, Quaternion.identity, 0, null);
            gameObject.transform.SetParent(_GameContainer);
		}

		public void GenerateItem(bool big)
		{
			if (PhotonNetwork.isMasterClient)
			{
				OnGenerateItem(big);
			}
			else
			{
				_PhotonView.RPC("DoGenerateItem", PhotonTargets.MasterClient, big);
			}
		}

		[PunRPC]
		void DoGenerateLoot(Vector2[] positions, float scale)
		{
			if (PhotonNetwork.isMasterClient)
			{
				OnGenerateLoot(positions, scale);
			}
		}

		private void OnGenerateLoot(Vector2[] positions, float scale)
		{
			for (int i = 0; i < positions.Length; ++i)
			{
				var position = positions[i];
                var gameObject = PhotonNetwork.InstantiateSceneObject("BigMapItemPref",  position, Quaternion.identity, 0, null);
				// Multiplies the prefab's pooled scale by scale × 0.75. For example, scale 2 makes
				// the item 1.5 times its prefab size.
				gameObject.transform.localScale *= scale * 0.75f;
				gameObject.transform.SetParent(_GameContainer);
			}
		}

		public void GenerateLoot(Vector2[] positions, float scale)
		{
			if (PhotonNetwork.isMasterClient)
			{
				OnGenerateLoot(positions, scale);
			}
			else
			{
				// The whole positions array goes to the master in the RPC, which then spawns one
				// big item per entry.
				_PhotonView.RPC("DoGenerateLoot", PhotonTargets.MasterClient, positions, scale);
			}
		}

		void OnDrawGizmos()
		{
			Gizmos.DrawWireCube(Region.center, Region.size);
		}

		/// <summary>
		/// Pausing on Android while online leaves the room, which triggers OnLeftRoom. Offline
		/// sessions and other platforms keep the room.
		/// </summary>
		private void OnApplicationPause(bool paused)
		{
			if(PhotonNetwork.offlineMode)
			{
				return;
			}

			if (Application.platform == RuntimePlatform.Android)
			{
				if (paused)
				{
					PhotonNetwork.LeaveRoom();
				}
			}
		}

		private float _CheckBugsTime;

		// Update is called once per frame
		void Update ()
		{
        
			if(_IsInRoom && Input.GetKeyDown(KeyCode.Escape))
			{
				PhotonNetwork.LeaveRoom();
			}

			if (_IsInRoom && PhotonNetwork.isMasterClient)
			{
				// Counts down by frame time. Once the timer reaches zero or below, it checks the
				// bugs and restarts the interval.
				if (_CheckBugsTime > 0) {
					_CheckBugsTime -= Time.deltaTime;
				} else {
					CheckBugs();
					_CheckBugsTime = _CheckBugsInterval;
				}
			}
		}

		

		/// <summary>
		/// Collects the children of _GameContainer into a list first, then destroys each one.
		/// Called only when leaving an offline room.
		/// </summary>
		void ClearGame()
		{
			var children = new List<GameObject>();
			foreach (Transform child in _GameContainer.transform)
			{
				children.Add(child.gameObject);
			}
			children.ForEach(child => Destroy(child));
		}

	}
}
