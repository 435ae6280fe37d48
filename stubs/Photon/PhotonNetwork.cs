// Replacement for Photon Unity Networking (PUN classic): PhotonNetwork, PhotonPlayer and its properties, written from this project's callers.
using System.Collections.Generic;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace ExitGames.Client.Photon
{
	// A missing key reads as null.
	public class Hashtable : Dictionary<object, object>
	{
		public new object this[object key]
		{
			get
			{
				object value;
				TryGetValue(key, out value);
				return value;
			}
			set { base[key] = value; }
		}
	}
}

// There is no server: the room lives on this machine, with the local player and any remote players the host adds.
public static class PhotonNetwork
{
	private static List<PhotonPlayer> _Players;
	internal static PhotonPlayer Master;
	private static int _LastViewId;
	private static int _LastActorId;
	private static int _MasterRpcs;

	public static bool offlineMode { get; set; }
	public static IPunPrefabPool PrefabPool { get; set; }
	public static PhotonPlayer player { get; private set; }

	static PhotonNetwork()
	{
		Host.Resetting += Reset;
		Reset();
	}

	private static void Reset()
	{
		_Players = null;
		Master = null;
		_LastViewId = 0;
		_LastActorId = 1;
		_MasterRpcs = 0;
		offlineMode = false;
		PrefabPool = null;
		player = new PhotonPlayer(true, 1, "Player");
	}

	public static bool inRoom
	{
		get { return _Players != null; }
	}

	public static bool isMasterClient
	{
		get { return offlineMode || _MasterRpcs > 0 || (inRoom && Master == player); }
	}

	public static double time
	{
		get { return Time.time; }
	}

	public static int GetPing()
	{
		return 0;
	}

	public static bool CreateRoom(string roomName)
	{
		_Players = new List<PhotonPlayer> { player };
		Master = player;
		Host.Broadcast("OnJoinedRoom");
		return true;
	}

	public static void LeaveRoom()
	{
		_Players = null;
		Master = null;
		Host.Broadcast("OnLeftRoom");
	}

	public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
	{
		Master = masterClientPlayer;
		return true;
	}

	// Host side: another machine's player in the current room.
	public static PhotonPlayer AddRemotePlayer(string name)
	{
		var remote = new PhotonPlayer(false, ++_LastActorId, name);
		_Players.Add(remote);
		return remote;
	}

	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
	{
		return Spawn(player, player, prefabName, position, rotation);
	}

	// Owned by the room (its master): the view has no owner.
	public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
	{
		return Spawn(null, player, prefabName, position, rotation);
	}

	// Host side: the local copy of an object that another player instantiated.
	public static GameObject InstantiateAs(PhotonPlayer owner, string prefabName, Vector3 position, Quaternion rotation)
	{
		return Spawn(owner, owner, prefabName, position, rotation);
	}

	private static GameObject Spawn(PhotonPlayer owner, PhotonPlayer sender, string prefabName, Vector3 position, Quaternion rotation)
	{
		if (!inRoom)
		{
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room.");
			return null;
		}
		GameObject go;
		if (PrefabPool != null)
		{
			go = PrefabPool.Instantiate(prefabName, position, rotation);
		}
		else
		{
			go = (GameObject)Object.Instantiate(Resources.Load(prefabName, typeof(GameObject)), position, rotation);
		}
		var view = go.GetComponent<PhotonView>();
		view.viewID = ++_LastViewId;
		view.owner = owner;
		go.SetActive(true);
		go.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo(sender, time, view));
		return go;
	}

	public static void Destroy(PhotonView targetView)
	{
		Destroy(targetView.gameObject);
	}

	public static void Destroy(GameObject targetGo)
	{
		if (PrefabPool != null)
		{
			PrefabPool.Destroy(targetGo);
		}
		else
		{
			Object.Destroy(targetGo);
		}
	}

	// Runs an RPC meant for the master client, answering as the master would on its own machine.
	internal static void AsMaster(System.Action action)
	{
		_MasterRpcs++;
		try
		{
			action();
		}
		finally
		{
			_MasterRpcs--;
		}
	}
}

public class PhotonPlayer
{
	public readonly bool isLocal;
	public object TagObject;

	public PhotonPlayer(bool isLocal, int actorID, string name)
	{
		this.isLocal = isLocal;
		ID = actorID;
		this.name = name;
		customProperties = new Hashtable();
	}

	public int ID { get; private set; }
	public string name { get; set; }
	public Hashtable customProperties { get; private set; }

	// Merges the values (null removes a key) and tells every behaviour, as each machine hears it.
	public void SetCustomProperties(Hashtable propertiesToSet)
	{
		foreach (var pair in propertiesToSet)
		{
			if (pair.Value == null)
			{
				customProperties.Remove(pair.Key);
			}
			else
			{
				customProperties[pair.Key] = pair.Value;
			}
		}
		Host.Broadcast("OnPhotonPlayerPropertiesChanged", new object[] { this, propertiesToSet });
	}
}

// PUN's score extensions: the custom property "score".
public static class PunPlayerScores
{
	public static void SetScore(this PhotonPlayer player, int newScore)
	{
		player.SetCustomProperties(new Hashtable { { "score", newScore } });
	}

	public static void AddScore(this PhotonPlayer player, int scoreToAddToCurrent)
	{
		player.SetScore(player.GetScore() + scoreToAddToCurrent);
	}

	public static int GetScore(this PhotonPlayer player)
	{
		var score = player.customProperties["score"];
		return score is int ? (int)score : 0;
	}
}
