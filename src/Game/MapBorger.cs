/*
 * Builds the border of GameManager's Region once, at Start. It adds four trigger box colliders
 * along the edges and a line of randomly rotated stone prefabs, one every _StoneStep units along
 * each edge. All of these are parented under this object.
 */
using UnityEngine;

namespace Game
{
	public class MapBorger : MonoBehaviour
	{
		[SerializeField]
		private GameManager _Manager;
		[SerializeField]
		private GameObject _WallStonePref;
		[SerializeField]
		private float _Size = 0.3f;
		[SerializeField]
		private float _StoneStep = 1f;


		// Use this for initialization
		void Start ()
		{
			var region = _Manager.Region;

			var leftWall = CreateWall("LeftWall");
			// BoxCollider2D offsets are in this object's local space. For example, with Region x
			// −50..50 and y −30..30, the left wall is centred at (−50, 0) and is 60 units tall, so
			// it covers y −30..30.
			leftWall.offset = new Vector2(region.xMin, 0);
			leftWall.size = new Vector2(_Size, region.height);

			var rightWall = CreateWall("RightWall");
			rightWall.offset = new Vector2(region.xMax, 0);
			rightWall.size = new Vector2(_Size, region.height);

			var topWall = CreateWall("TopWall");
			topWall.offset = new Vector2(0, region.yMin);
			topWall.size = new Vector2(region.width, _Size);

			var bottomWall = CreateWall("BottomWall");
			bottomWall.offset = new Vector2(0, region.yMax);
			bottomWall.size = new Vector2(region.width, _Size);

			// _StoneStep must be positive, or these loops never end. The loop stops before xMax,
			// so step 1 across a width of 100 places 100 stones per horizontal edge, at x −50..49.
			for(float x = region.xMin; x < region.xMax; x += _StoneStep)
			{
				var go = Instantiate<GameObject>(_WallStonePref);
				go.transform.position = new Vector3(x, region.yMin, 0);
				go.transform.rotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), Vector3.forward);
				go.transform.SetParent(this.transform);

				go = Instantiate<GameObject>(_WallStonePref);
				go.transform.position = new Vector3(x, region.yMax, 0);
				go.transform.rotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), Vector3.forward);
				go.transform.SetParent(this.transform);
			}

			for (float y = region.yMin; y < region.yMax; y += _StoneStep)
			{
				var go = Instantiate<GameObject>(_WallStonePref);
				go.transform.position = new Vector3(region.xMin, y, 0);
				go.transform.rotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), Vector3.forward);
				go.transform.SetParent(this.transform);

				go = Instantiate<GameObject>(_WallStonePref);
				go.transform.position = new Vector3(region.xMax, y, 0);
				go.transform.rotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), Vector3.forward);
				go.transform.SetParent(this.transform);
			}
		}

		BoxCollider2D CreateWall(string name)
		{
			var go = new GameObject(name);
			go.layer = 10;
			go.transform.SetParent(transform);
			var collider = go.AddComponent<BoxCollider2D>();
			// A trigger reports overlaps through trigger callbacks and does not block movement.
			collider.isTrigger = true;

			return collider;
		}

	}
}
