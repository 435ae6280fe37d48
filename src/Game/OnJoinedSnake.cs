/*
 * When the client joins a room, instantiates each listed prefab through Photon. Each one goes at a
 * free random point in the manager's Region, found with the same 100-try, 7.3-radius search as
 * GameManager.CreatePlayer. Each prefab's InterpolatedSpline is then given to the GUI controller.
 */
using UnityEngine;
using Gui;

namespace Game
{
	public class OnJoinedSnake : MonoBehaviour
	{
		[SerializeField]
		private GameGuiController _GuiController;
		[SerializeField]
		private GameManager _Manager;

		public Transform SpawnPosition;
		public float PositionOffset = 2f;
		public GameObject[] PrefabsToInstantiate;

		public void OnJoinedRoom()
		{
			if (PrefabsToInstantiate != null)
			{
				foreach (GameObject o in PrefabsToInstantiate)
				{
					Debug.Log("Instantiating: " + o.name);

					var rect = _Manager.Region;
					var position = new Vector3(0, 0, 0);

					//Find free position for player
					int maxLoops = 100;
					do {
						position = new Vector3(UnityEngine.Random.Range(rect.min.x, rect.max.x), UnityEngine.Random.Range(rect.min.y, rect.max.y), 0);
						--maxLoops;
					}
					while (Physics2D.OverlapCircle(position, 7.3f) != null && maxLoops > 0);


					// Photon resolves the prefab by o.name, so that name must be known to the pool
					// or to Resources. With several prefabs, the GUI keeps the last one's spline.
					var gameObject = PhotonNetwork.Instantiate(o.name, position, Quaternion.identity, 0);
					_GuiController.SnakeMover = gameObject.GetComponent<InterpolatedSpline>();
				}
			}
		}
	}
}
