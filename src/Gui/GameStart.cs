using UnityEngine;

namespace Gui
{
	/// <summary>
	/// The start, as the menu's Play button: an offline game in a room of its own.
	/// </summary>
	public class GameStart : MonoBehaviour
	{
		public void Play()
		{
			PhotonNetwork.offlineMode = true;
			PhotonNetwork.CreateRoom(null);
		}
	}
}
