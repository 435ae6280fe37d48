// Replacement for Photon Unity Networking (PUN classic): PhotonView, RPCs, streams and the transform position control, written from this project's callers.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public enum PhotonTargets
{
	All,
	Others,
	MasterClient,
	AllBuffered
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public interface IPunObservable
{
	void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

public interface IPunPrefabPool
{
	GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
	void Destroy(GameObject gameObject);
}

public struct PhotonMessageInfo
{
	public readonly PhotonPlayer sender;
	public readonly double timestamp;
	public readonly PhotonView photonView;

	public PhotonMessageInfo(PhotonPlayer player, double timestamp, PhotonView view)
	{
		sender = player;
		this.timestamp = timestamp;
		photonView = view;
	}
}

// The values one view sends; ToArray hands them to another view's reading stream, as the network would.
public class PhotonStream
{
	private readonly List<object> _Data;
	private int _Read;

	public PhotonStream(bool write, object[] incomingData)
	{
		isWriting = write;
		_Data = incomingData == null ? new List<object>() : new List<object>(incomingData);
	}

	public bool isWriting { get; private set; }

	public void SendNext(object obj)
	{
		_Data.Add(obj);
	}

	public object ReceiveNext()
	{
		return _Data[_Read++];
	}

	public object[] ToArray()
	{
		return _Data.ToArray();
	}
}

public class PhotonView : MonoBehaviour
{
	public int viewID { get; internal set; }
	public PhotonPlayer owner { get; internal set; }

	// A view without an owner belongs to the room, that is to its master.
	public bool isMine
	{
		get { return owner == null ? PhotonNetwork.isMasterClient : owner.isLocal; }
	}

	public static PhotonView Get(Component component)
	{
		return component.GetComponentInParent<PhotonView>();
	}

	// The master's copy and every copy are the local one here; others are on no machine.
	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		if (target == PhotonTargets.MasterClient)
		{
			PhotonNetwork.AsMaster(() => Execute(methodName, parameters));
		}
		else if (target == PhotonTargets.All || target == PhotonTargets.AllBuffered)
		{
			Execute(methodName, parameters);
		}
	}

	private void Execute(string methodName, object[] parameters)
	{
		bool found = false;
		foreach (var c in GetComponents<MonoBehaviour>())
		{
			for (var t = c.GetType(); t != null; t = t.BaseType)
			{
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == methodName && m.IsDefined(typeof(PunRPC), true))
					{
						found = true;
						try
						{
							m.Invoke(c, parameters);
						}
						catch (TargetInvocationException e)
						{
							ExceptionDispatchInfo.Capture(e.InnerException).Throw();
						}
					}
				}
			}
		}
		if (!found)
		{
			Debug.LogError("PhotonView with ID " + viewID + " has no method \"" + methodName + "\" marked with the [PunRPC] attribute.");
		}
	}
}

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
	}
}

[Serializable]
public class PhotonTransformViewPositionModel
{
	public bool SynchronizeEnabled = true;
}

public class PhotonTransformViewPositionControl
{
	private readonly PhotonTransformViewPositionModel _Model;
	private Vector3 _NetworkPosition;
	private bool _Received;

	public PhotonTransformViewPositionControl(PhotonTransformViewPositionModel model)
	{
		_Model = model;
	}

	// Moves toward the last position read; the current one until then.
	public Vector3 UpdatePosition(Vector3 currentPosition)
	{
		return _Received ? Vector3.Lerp(currentPosition, _NetworkPosition, Time.deltaTime * 10) : currentPosition;
	}

	public void OnPhotonSerializeView(Vector3 currentPosition, PhotonStream stream, PhotonMessageInfo info)
	{
		if (stream.isWriting)
		{
			if (_Model.SynchronizeEnabled)
			{
				stream.SendNext(currentPosition);
			}
		}
		else
		{
			_NetworkPosition = (Vector3)stream.ReceiveNext();
			_Received = true;
		}
	}
}
