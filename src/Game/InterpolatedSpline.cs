/*
 * Drives a segmented snake body along a Catmull-Rom spline and keeps it in step across the network
 * with Photon. Points is a chain of nodes with the head first. The owning client turns and moves
 * the head node. It then shifts a node from the tail to the head each time the head gets far
 * enough ahead. RecalculateSpline samples the curve between nodes and sums its length. UpdateItems
 * then places the visible items at distances along those samples, using GetPoint. Rewards, damage
 * and nitro change the target item count and the scale, and CheckLength resizes the node chain to
 * match. The owner streams its state and node positions to other clients, which extrapolate the
 * head; death hides the body and lets the owner drop loot and remove the snake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Facebook;
using Sounds;

namespace Game
{
	public class InterpolatedSpline : MonoBehaviour, IPunObservable
	{
		[SerializeField]
		private PhotonTransformViewPositionModel _PositionModel = new PhotonTransformViewPositionModel();

		/// <summary>
		/// Spline control nodes with the head first; each node carries a SubPoints list that
		/// RecalculateSpline fills and GetPoint searches.
		/// </summary>
		[SerializeField]
		private List<InterpolatedSplineNode> Points = new List<InterpolatedSplineNode>();

		/// <summary>
		/// Caps the samples per node segment at _Slices + 1, giving at most _Slices + 2 sub-points
		/// per node.
		/// </summary>
		[SerializeField]
		private int _Slices = 10;

		/// <summary>
		/// Distance at which Move starts a new head node, and the step AddNode uses to extend the
		/// tail; CheckLength divides by it.
		/// </summary>
		[SerializeField]
		private float _NodesStep = 1;

		[SerializeField]
		private bool _IsNPC;

		[SerializeField]
		private TextMesh _NickLabel;

		[SerializeField]
		private SpriteRenderer _Icon;

		private PhotonTransformViewPositionControl _PositionControl;

		private List<InterpolateSplineItem> _Items = new List<InterpolateSplineItem>();

		[SerializeField]
		private float _ItemsStep = 0.12f;

		/// <summary>
		/// Floor for _ItemsCount in RemoveItem, and the size that StartNitro must exceed and
		/// OnStartNitro drains back to.
		/// </summary>
		[SerializeField]
		private int _InitItemsCount = 15;

		/// <summary>
		/// Cap applied in AddItem and to the item count received from the network; it also sizes
		/// GetMaxNodesCount.
		/// </summary>
		[SerializeField]
		private int _MaxItemsCount = 150;

		/// <summary>
		/// Target item count; CheckItems spawns or recycles entries of _Items until the list
		/// matches it.
		/// </summary>
		private int _ItemsCount = 15;

		[SerializeField]
		private float _ScaleMultipler = 1.05f;

		[SerializeField]
		private int _RewardsToSegment = 3;

		[SerializeField]
		private int _SegmentToScale = 5;

		private float _CurrScale = 1;

		[SerializeField]
		private float _RotateSpeed = 5;

		/// <summary>
		/// Heading requested by SetDirection; UpdateDirection turns _Direction toward it, and Move
		/// and the head rotation use _Direction.
		/// </summary>
		private Vector3 _TargetDirection = Vector3.up;

		private Vector3 _Direction = Vector3.up;

		[SerializeField]
		private Transform _Target;

		[SerializeField]
		private Transform _NodesContainer;

		[SerializeField]
		private Transform _ItemsContainer;

		[SerializeField]
		private InterpolatedSplineNode _NodePref;

		[SerializeField]
		private InterpolateSplineItem _ItemPref;

		[SerializeField]
		private InterpolateSplineItem _HeadPref;

		private PhotonView _PhotonView;

		private float _CurrentSpeed;

		[SerializeField]
		private float _MoveSpeed = 0.75f;

		[SerializeField]
		private float _MaxScale = 3.1f;

		[SerializeField]
		private float _MoveSpeedMultipler = 2;

		/// <summary>
		/// Spline length summed in RecalculateSpline; GetPoint treats any larger distance as the
		/// tail end.
		/// </summary>
		private float _Lenght;

		[SerializeField]
		private float _InterpolateSpeed = 1.0f;

		[SerializeField]
		private float _ExtrapolateSpeed = 1.0f;

		[SerializeField]
		private bool ExtrapolateIncludingRoundTripTime = true;

		/// <summary>
		/// Set by Death and cleared in OnPhotonInstantiate; while it is set, Update, rewards, Move
		/// and OnPhotonSerializeView all return early.
		/// </summary>
		private bool _IsDead;

		private int _LeftRewardsToSegment = 3;

		private int _LeftSegmentToScale = 3;

		private double _LastSerializeTime;

		/// <summary>
		/// False until a received head position has been applied; while false, DeserializePoints
		/// snaps the head instead of blending it, and Update does not interpolate it.
		/// </summary>
		private bool _IsSerialized;

		private Vector3 _ExtraPosition = Vector3.zero;

		public bool IsMove = true;

		[SerializeField]
		private float _NitroTime = 3;

		/// <summary>
		/// Distance along the spline covered by the items at the last UpdateItems; CheckLength
		/// reads it to size the node list.
		/// </summary>
		private float _ItemsLength;

		private int _ColorIndex = 0;
		private int _SkinIndex = 0;

		/// <summary>
		/// One sample of a node's curve segment; RecalculateSpline writes only Position into the
		/// samples it creates.
		/// </summary>
		public struct SubNode
		{
			public Vector3 Position;
			public Vector3 Tangent;
			public float DistanceFromStart;
		}

		private PhotonPlayer _Player;

		private GameManager _Manager;

		private bool _IsNitroStarted = false;
		private Coroutine _NitroCoroutine;

		private float _NitroLeftTime = 0;

		private int _Score;

		private string _Name = string.Empty;

		private string[] _RandomNames = new string[]
		{
			"Jacob",
			"Emily",
			"Michael",
			"Emma",
			"Joshua",
			"Madison",
			"Matthew",
			"Olivia",
			"Ethan",
			"Hannah",
			"Andrew",
			"Abigail",
			"Daniel",
			"Isabella",
			"William",
			"Ashley",
			"Joseph",
			"Samantha",
			"Christopher",
			"Elizabeth",
			"Anthony"
		};

		private string _UserId;

		private bool _AvaLoaded = false;
		private HeadController _HeadController;

		private bool _HasSkin = false;

		void Start()
		{
			_ItemsCount = _InitItemsCount;
			_Manager = FindObjectOfType<GameManager>();
			// Integer Random.Range excludes its upper bound, so the color index is 0 to 6 and the
			// skin index is 0 to 3.
			_ColorIndex = Random.Range(0, 7);
			_SkinIndex = Random.Range(0, 4);
			_CurrentSpeed = _MoveSpeed;
			_LeftRewardsToSegment = _RewardsToSegment;
			_LeftSegmentToScale = _SegmentToScale;

			_PositionControl = new PhotonTransformViewPositionControl(_PositionModel);
			ObjectPool.CreatePool<InterpolatedSplineNode>(_NodePref, 10);
			ObjectPool.CreatePool<InterpolateSplineItem>(_ItemPref, 25);

			_PhotonView = this.GetComponent<PhotonView>();
			if(_PhotonView.isMine)
			{
				
			}

			if(_IsNPC)
			{
				_Name = _RandomNames[Random.Range(0, _RandomNames.Length)];
				if(_NickLabel != null)
				{
					_NickLabel.text = _Name;
				}

				if(PhotonNetwork.offlineMode)
				{
					// Offline NPCs start at a random size with a matching score. With defaults,
					// Random.Range(15, 45) gives 15 to 44. For 30 items the score is 3 × (30 − 15)
					// = 45, and the scale exponent is 30 / 5 = 6 by integer division, so the scale
					// is 1.05^6 ≈ 1.34.
					int previousItemsCount = _ItemsCount;
					_ItemsCount = Random.Range(_ItemsCount, _ItemsCount * 3);
					_Score = _RewardsToSegment * (_ItemsCount - previousItemsCount);

					if(_ItemsCount > _SegmentToScale)
					{
						_CurrScale = Mathf.Pow(_ScaleMultipler, _ItemsCount / _SegmentToScale);
					}
					else
					{
						_CurrScale = 1;
					}
				}
			}

			// CheckLength runs before CheckItems so the nodes exist before the items are placed
			// along them.
			CheckLength();
			CheckItems();
		}

		public int GetScore()
		{
			return _Score;
		}

		public string GetName()
		{
			// Networked players report their Photon name; NPCs report the generated _Name.
			return _Player != null ? _Player.name : _Name;
		}

		public bool IsPlayer()
		{
			return _Player != null;
		}

		public bool IsLocal()
		{
			return (_Player != null && _Player.isLocal);
		}

		/// <summary>
		/// Photon calls this when the object is instantiated over the network. It resets the death
		/// and score state and binds non-NPC snakes to the sending player. It also starts loading
		/// the avatar and picks the skin.
		/// </summary>
		private void OnPhotonInstantiate(PhotonMessageInfo info)
		{
			_IsSerialized = false;
			_IsDead = false;

			_Score = 0;
			if(_NickLabel != null)
			{
				_NickLabel.gameObject.SetActive(true);
			}

			if(!_IsNPC)
			{
				// TagObject lets other code find this snake from the Photon player.
				info.sender.TagObject = this;
				if(_NickLabel != null)
				{
					_NickLabel.text = info.sender.name;
				}

				_Player = info.sender;
			}

			var view = PhotonView.Get(this);
			if(!_IsNPC && _Icon != null)
			{
				if(view.isMine)
				{
					// The owner publishes its user id as a player property so other clients can
					// load the same avatar. Remote copies read it here or, if it arrives later, in
					// OnPhotonPlayerPropertiesChanged.
					_UserId = FBController.GetUserId();
					if(!string.IsNullOrEmpty(_UserId))
					{
						view.owner.SetStringProperty("userId", _UserId);
						FBController.Instance.LoadImage(_UserId, OnLoadAva);
					}
				}
				else
				{
					var uid = view.owner.GetStringProperty("userId");
					if(!string.IsNullOrEmpty(uid))
					{
						FBController.Instance.LoadImage(uid, OnLoadAva);
					}
				}
			}

			if(!_IsNPC)
			{
				if(view.isMine)
				{
					_HasSkin = FBController.Instance.IsShared;
				}
			}
			else
			{
				if(PhotonNetwork.offlineMode)
				{
					// The range is 0 to 99, so 30 of 100 outcomes give an offline NPC a skin.
					_HasSkin = Random.Range(0, 100) < 30;
				}
			}

			// Reapplies the skin to items that already exist; items spawned later get their look
			// through UpdateColor.
			UpdateSkin();
		}

		private void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
		{
			// Start may not have run yet when properties change, so the view is fetched directly
			// while _PhotonView is still null.
			var photonView = _PhotonView != null ? _PhotonView : PhotonView.Get(this);

			if(!photonView.isMine && !_IsNPC && _Icon != null)
			{
				_UserId = photonView.owner.GetStringProperty("userId");
				if(!string.IsNullOrEmpty(_UserId))
				{
					FBController.Instance.LoadImage(_UserId, OnLoadAva);
				}
			}
		}

		void UpdateAvatar()
		{
		}

		[PunRPC]
		void DoSendUserId(string userId)
		{
			FBController.Instance.LoadImage(userId, OnLoadAva);
		}

		void OnLoadAva(Sprite ava)
		{
			_Icon.gameObject.SetActive(true);
			_Icon.sprite = ava;
		}

		void UpdateIcon()
		{
			// Unsubscribes itself first, so one subscription leads to one icon update.
			FBController.Instance.ProfileImageLoaded -= UpdateIcon;
			var profileImage = FBController.Instance.ProfileImage;

			_Icon.gameObject.SetActive(true);
			_Icon.sprite = Sprite.Create(profileImage, new Rect(0, 0, profileImage.width, profileImage.height), new Vector2(0.5f, 0.5f));
		}

		public int GetColorIndex()
		{
			return _ColorIndex;
		}

		IEnumerator OnAddItem()
		{
			while(true)
			{
				yield return new WaitForSeconds(0.75f);
				AddItem();
			}
		}

		/// <summary>
		/// Worth three score points: OnAddSegments adds three items 0.03 s apart, then applies one
		/// scale step.
		/// </summary>
		public void AddBugReward()
		{
			// The sound plays only for the local human player, not for NPCs or remote copies.
			if(_PhotonView.isMine && !_IsNPC)
			{
				SoundManager.PlaySound("beatle");
			}

			if(_HeadController != null)
			{
				_HeadController.ShowTongue();
			}

			_Score += 3;
			StartCoroutine(OnAddSegments(3));
		}

		private IEnumerator OnAddSegments(int cnt)
		{
			for(var i = 0; i < cnt; i++)
			{
				AddItem();
				yield return new WaitForSeconds(0.03f);
			}

			AddScale();
		}

		public void AddReward(int cnt = 1)
		{
			if(_IsDead)
			{
				return;
			}

			_Score += cnt;
			if(_PhotonView.isMine && !_IsNPC)
			{
				SoundManager.PlaySound("collect");
			}

			// While the counter stays positive, rewards count down. Once it reaches zero or below,
			// the next reward adds a segment instead of counting and the counter starts again from
			// what is left, and every _SegmentToScale + 1 such segments the scale grows once.
			if(_LeftRewardsToSegment > 0)
			{
				// With defaults and cnt 1, the counter goes 3, 2, 1, 0 over three rewards. The
				// fourth reward adds a segment and resets the counter to 3, so each segment costs
				// four rewards. A cnt of 5 with the counter at 3 drops it to −2, and the next
				// reward only raises it to 1.
				_LeftRewardsToSegment -= cnt;
			}
			else
			{
				_LeftRewardsToSegment += _RewardsToSegment;
				AddItem();
				if(_LeftSegmentToScale > 0)
				{
					_LeftSegmentToScale--;
				}
				else
				{
					_LeftSegmentToScale = _SegmentToScale;
					AddScale();
				}
			}
		}

		public void RemoveReward()
		{
			if(_IsDead)
			{
				return;
			}

			// Shrinks by one scale step and one item; RemoveItem stops at _InitItemsCount and
			// RemoveScale stops at 1.
			RemoveScale();
			RemoveItem();
		}

		void AddItem()
		{
			_ItemsCount++;
			if(_ItemsCount > _MaxItemsCount)
			{
				_ItemsCount = _MaxItemsCount;
			}

			CheckLength();
			CheckItems();
		}

		void RemoveItem()
		{
			_ItemsCount--;
			if(_ItemsCount < _InitItemsCount)
			{
				_ItemsCount = _InitItemsCount;
			}

			CheckLength();
			CheckItems();
		}

		void ClearItems()
		{
			for(int i = 0; i < _Items.Count; i++)
			{
				_Items[i].Recycle();
			}
			_Items.Clear();
		}

		/// <summary>
		/// Scale is multiplicative and capped at _MaxScale.
		/// </summary>
		void AddScale()
		{
			// From 1 with the default 1.05, 23 steps reach about 3.07; the 24th would give 3.23
			// and is capped to 3.1.
			_CurrScale *= _ScaleMultipler;
			if(_CurrScale >= _MaxScale)
			{
				_CurrScale = _MaxScale;
			}
			UpdateScale();
		}

		/// <summary>
		/// Division by the multiplier stops at 1.
		/// </summary>
		void RemoveScale()
		{
			// After a cap the steps do not retrace exactly: 3.1 / 1.05 ≈ 2.95, not the 3.07
			// reached on the way up.
			_CurrScale /= _ScaleMultipler;
			if(_CurrScale <= 1)
			{
				_CurrScale = 1;
			}
			UpdateScale();
		}

		void Update_()
		{
			if(Points.Count > 0)
			{
				var pos = _Target.position;
				var head = Points[0];
				head.transform.position = pos;

				if(Points.Count > 1)
				{
					var dist = Vector3.Distance(Points[0].transform.position, Points[1].transform.position);
					if(dist > _NodesStep)
					{
						var node = _NodePref.Spawn(_ItemsContainer);
						node.transform.position = pos;

						Points.Insert(0, node);
						Points[Points.Count - 1].Recycle();
						Points.RemoveAt(Points.Count - 1);
					}
				}
			}

			RecalculateSpline();
			UpdateItems();
		}

		void Update()
		{
			if(_IsDead)
			{
				return;
			}

			// Remote copies only ease the head toward the extrapolated position; DeserializePoints
			// moves the other nodes.
			if(!_PhotonView.isMine)
			{
				if(Points.Count > 0 && _IsSerialized)
				{
					Points[0].InterpolatePos(_ExtraPosition, _InterpolateSpeed, Time.deltaTime); 
				}
			}
			else
			{
				UpdateDirection();
				if(IsMove)
				{
					Move();
				}
			}

			// The order matters. CheckLength sizes the nodes from the item length of the previous
			// pass. RecalculateSpline then rebuilds the samples and _Lenght, and CheckItems places
			// the items by distance along them.
			CheckLength();
			RecalculateSpline();
			CheckItems();

			if(_NickLabel != null && Points.Count > 0)
			{
				var pos = Points[0].transform.position;
				// The label sits above the head and rises with scale: 0.6 units at scale 1, 1.86
				// at 3.1.
				pos.y += 0.6f * _CurrScale;
				_NickLabel.transform.position = pos;
			}
		}

		public Vector3 GetPosition()
		{
			return Points.Count > 0 ? Points[0].transform.position : Vector3.zero;
		}

		public Vector3 GetDirection()
		{
			return _Direction;
		}

		public void SetDirection(Vector3 dir)
		{
			_TargetDirection = dir;
			// Only the heading is kept, so the length of dir has no effect on speed.
			_TargetDirection.Normalize();
		}

		void UpdateDirection()
		{
			// The turn is proportional to the remaining angle, so it slows as it closes in. A 90°
			// gap with _RotateSpeed 5 and a 0.02 s frame turns 9° that frame.
			var angle = AngleAroundAxis(_Direction, _TargetDirection, Vector3.forward) * _RotateSpeed * Time.deltaTime;
			_Direction = Quaternion.AngleAxis(angle, Vector3.forward) * _Direction;
			_Direction.Normalize();
		}

		/// <summary>
		/// Signed angle in the plane normal to axis. With axis forward, A = right and B = up give
		/// +90°, and swapping them gives −90°; the sign matches Quaternion.AngleAxis about the same
		/// axis.
		/// </summary>
		public static float AngleAroundAxis(Vector3 dirA, Vector3 dirB, Vector3 axis)
		{
			// Project A and B onto the plane orthogonal target axis
			dirA = dirA - Vector3.Project(dirA, axis);
			dirB = dirB - Vector3.Project(dirB, axis);

			// Find (positive) angle between A and B
			float angle = Vector3.Angle(dirA, dirB);

			// Return angle multiplied with 1 or -1
			return angle * (Vector3.Dot(axis, Vector3.Cross(dirA, dirB)) < 0 ? -1 : 1);
		}



		public void Move()
		{
			if(_IsDead)
			{
				return;
			}

			if(Points.Count < 1)
			{
				return;
			}
			var head = Points[0];
			var pos = head.transform.position;
			// Speed is recomputed from _MoveSpeed on each call, so the nitro multiplier applies
			// only while _IsNitroStarted is set. _CurrentSpeed is also the value sent to other
			// clients.
			_CurrentSpeed = _MoveSpeed;
			if(_IsNitroStarted)
			{
				_CurrentSpeed *= _MoveSpeedMultipler;
			}

			pos = pos + _Direction * _CurrentSpeed * Time.deltaTime;
			head.transform.position = pos;

			if(Points.Count > 1)
			{
				var dist = Vector3.Distance(Points[0].transform.position, Points[1].transform.position);
				// Once the head is more than _NodesStep from the next node, a new node is placed
				// at the head position and becomes the head. The old head node stays behind as a
				// fixed trail point. Recycling the tail keeps the node count unchanged, and
				// CheckLength handles any resizing.
				if(dist > _NodesStep)
				{
					var node = _NodePref.Spawn(_NodesContainer);
					node.transform.position = pos;

					Points.Insert(0, node);
					Points[Points.Count - 1].Recycle();
					Points.RemoveAt(Points.Count - 1);
				}
			}
		}

		void CheckItems()
		{
			bool updateScale = false;
			// The first item becomes the head, spawned from _HeadPref, and its HeadController is
			// cached for AddBugReward. Later items are appended with the tail look, and the
			// previous last item, unless it is the head, is repainted as a middle segment.
			while(_ItemsCount > _Items.Count)
			{
				InterpolateSplineItem item;
				if(_Items.Count == 0)
				{
					item = _HeadPref.Spawn(_ItemsContainer);
					UpdateColor(item, _ColorIndex, eSnakeItemType.Head, 0);
					_HeadController = item.GetComponent<HeadController>();
				}
				else
				{
					item = _ItemPref.Spawn(_ItemsContainer);
					UpdateColor(item, _ColorIndex, eSnakeItemType.Tail, _Items.Count);
				}
				item.Reset();

				if(_Items.Count > 1)
				{
					UpdateColor(_Items[_Items.Count - 1], _ColorIndex, eSnakeItemType.Segment, _Items.Count - 1);
				}

				item.Owner = this;
				_Items.Add(item);
				updateScale = true;
			}
			// Items are removed from the end. The new last item is repainted as the tail while
			// more than one remains, so the head is never repainted.
			while(_ItemsCount < _Items.Count && _Items.Count > 0)
			{
				_Items[_Items.Count - 1].Recycle();
				_Items.RemoveAt(_Items.Count - 1);

				if(_Items.Count > 1)
				{
					UpdateColor(_Items[_Items.Count - 1], _ColorIndex, eSnakeItemType.Tail, _Items.Count);
				}
				updateScale = true;
			}

			// UpdateItems runs on every call to re-place the items; scales are rewritten only when
			// the count changed.
			UpdateItems();
			if(updateScale)
			{
				UpdateScale();
			}
		}

		void UpdateColor(InterpolateSplineItem item, int colorIndex, eSnakeItemType type, int orderIndex)
		{
			if(!_HasSkin)
			{
				item.UpdateColor(colorIndex, type);
			}
			else
			{
				item.UpdateSkin(_SkinIndex, type, orderIndex);
			}
		}

		void UpdateSkin()
		{
			// The head and the last item get fixed types, with the last item's order index at 0;
			// middle items get their own index.
			var cnt = _Items.Count;
			for(int i = 0; i < cnt; i++)
			{
				var item = _Items[i];
				if(i == 0)
				{
					item.UpdateSkin(_SkinIndex, eSnakeItemType.Head, 0);
				}
				else
				if(i == cnt - 1)
				{
					item.UpdateSkin(_SkinIndex, eSnakeItemType.Tail, 0);
				}
				else
				{
					item.UpdateSkin(_SkinIndex, eSnakeItemType.Segment, i);
				}
			}
		}

		/// <summary>
		/// Walks the spline from distance 0, placing each item and then advancing by _ItemsStep
		/// times a factor that falls from the full scale at the head toward half at the end. With
		/// 20 items, scale 1 and step 0.12, the gap after item 0 is 0.12, and the gap after item 10
		/// is 0.12 × 0.75 = 0.09.
		/// </summary>
		void UpdateItems()
		{
			var targetLenght = 0.0f;

			var cnt = _Items.Count;
			for(var i = 0; i < cnt; i++)
			{
				var item = _Items[i];
				var point = GetPoint(targetLenght);

				if(float.IsNaN(point.x) || float.IsNaN(point.y) || float.IsNaN(point.z))
				{
					// On a NaN point the item keeps its old position, rotation and sort order, and
					// the distance does not advance.
					continue;
				}

				item.transform.position = point;
				targetLenght += _ItemsStep * Mathf.Lerp(_CurrScale, _CurrScale * 0.5f, i * (1.0f / _Items.Count));

				if(i == 0)
				{
					// The head faces along _Direction plus 90°: moving up (0, 1) gives 90° + 90° =
					// 180°.
					item.SetRotation((Mathf.Atan2(_Direction.y, _Direction.x) + Mathf.PI / 2) * Mathf.Rad2Deg);
				}
				else
				{
					// Each other item faces the item ahead of it. An item straight below the head
					// gives −90° − 90° = −180°, the same facing as the head.
					item.SetRotation(GetRotation(_Items[i - 1], item));
				}

				// The head gets the highest order, cnt − 1, and the last item gets 0, so items
				// nearer the head draw on top.
				item.SetSortingOrder(cnt - 1 - i);

				// Reapplied on each pass, so item effects follow _IsNitroStarted even after
				// OnStartNitro clears it on its own.
				item.EnableNitroEffect(_IsNitroStarted);
			}

			_ItemsLength = targetLenght;
		}

		float GetRotation(InterpolateSplineItem s1, InterpolateSplineItem s2)
		{
			Vector3 direction = (s2.transform.position - s1.transform.position).normalized;
			float angle = Mathf.Atan2(direction.y, direction.x);
			return (angle - Mathf.PI / 2) * Mathf.Rad2Deg;
		}

		void UpdateScale()
		{
			var cnt = _Items.Count;
			for(int i = 0; i < cnt; i++)
			{
				// Uses the same factor as the spacing in UpdateItems, so size matches gap, except
				// that the last item keeps the full scale. With 10 items at scale 2, item 5 gets
				// Lerp(2, 1, 0.5) = 1.5.
				var val = i == cnt - 1 ? _CurrScale : Mathf.Lerp(_CurrScale, _CurrScale * 0.5f, i * (1.0f / _Items.Count));
				_Items[i].UpdateScale(val);
			}
		}

		void CheckLength()
		{
			var finishLength = _ItemsCount * _ItemsStep * _CurrScale;

			// With 15 items at scale 1 and step 0.12, _ItemsLength is 0.12 × (15 − 0.5 × 105 / 15)
			// = 1.38. Then ceil(1.38 / 1) + 2 = 4, which is raised to the minimum of 5.
			var pointsCnt = Mathf.CeilToInt(_ItemsLength / _NodesStep) + 2;
			if(pointsCnt < 5)
			{
				pointsCnt = 5;
			}
			SetNodesLength(pointsCnt);

		}

		/// <summary>
		/// Nodes are added at the tail, extrapolated, and removed from the tail.
		/// </summary>
		void SetNodesLength(int nodesCnt)
		{
			while(nodesCnt > Points.Count)
			{
				AddNode();
			}

			while(nodesCnt < Points.Count)
			{
				RemoveNode();
			}
		}

		void ChangeInterpolationsType()
		{
		}

		/// <summary>
		/// Appends a node that continues the line through the last two nodes by _NodesStep. With
		/// one node it continues away from _Target, and with none it starts one step below _Target.
		/// </summary>
		void AddNode()
		{
			var node = _NodePref.Spawn(_NodesContainer);
			node.Reset();
			node.name = string.Format("node_{0}", Points.Count);

			Vector3 pos;
			if(Points.Count > 1)
			{
				var last = Points[Points.Count - 1].transform.position;
				var prev = Points[Points.Count - 2].transform.position;
				var dir = (last - prev).normalized;
				pos = last + dir * _NodesStep;
			}
			else
			if(Points.Count > 0)
			{
				var last = Points[Points.Count - 1].transform.position;
				var prev = _Target.position;
				var dir = (last - prev).normalized;
				pos = last + dir * _NodesStep;
			}
			else
			{
				pos = _Target.position + Vector3.down * _NodesStep;
			}

			node.transform.position = pos;
			Points.Add(node);
		}

		void RemoveNode()
		{
			Points[Points.Count - 1].Recycle();
			Points.RemoveAt(Points.Count - 1);
		}

		/// <summary>
		/// Turns a distance along the spline into a position by finding the two samples that
		/// bracket it and blending between them. Past _Lenght it returns the end of the last node's
		/// samples; at zero or less it uses node 0's first sample.
		/// </summary>
		public Vector3 GetPoint(float distance)
		{
			if(Points.Count < 2)
			{
				return Vector3.zero;
			}

			var node1Idx = 0;
			var point1Idx = 0;
			var point2Idx = 1;
			var lenFactor = 0.0f;

			if(distance > _Lenght)
			{
				node1Idx = Points.Count - 1;
				point1Idx = Points[node1Idx].SubPoints.Count - 2;
				point2Idx = Points[node1Idx].SubPoints.Count - 1;
				lenFactor = 1;
			}
			else
			if(distance > 0)
			{
				for(var i = 0; i < Points.Count; i++)
				{
					var node = Points[i];
					// The first node whose GetDistanceFromStart() is not below the distance is
					// searched. The outer loop then stops, whether or not a sample matched, which
					// leaves the node 0 defaults.
					if(distance > node.GetDistanceFromStart())
					{
						continue;
					}

					var points = node.SubPoints;
					for(var j = 1; j < points.Count; j++)
					{
						var point = points[j];
						if(distance > point.DistanceFromStart)
						{
							continue;
						}

						node1Idx = i;
						point1Idx = j - 1;
						point2Idx = j;
						// For samples at 0.4 and 0.5 with distance 0.43, the factor is 1 − 0.07 /
						// 0.1 = 0.3.
						lenFactor = 1 - (point.DistanceFromStart - distance) / (point.DistanceFromStart - points[j - 1].DistanceFromStart);

						break;
					}
					break;
				}
			}

			var nodePoints = Points[node1Idx].SubPoints;
			// The last node gets no samples from RecalculateSpline, so a short sample list there
			// falls back to the node's own position.
			if(point1Idx < 0 || point1Idx >= nodePoints.Count)
			{
				return Points[node1Idx].transform.position; 
			}
			if(point2Idx < 0 || point2Idx >= nodePoints.Count)
			{
				return Points[node1Idx].transform.position;
			}

			var startPoint = nodePoints[point1Idx].Position;
			var endPoint = nodePoints[point2Idx].Position;
			var result = Vector3.Lerp(startPoint, endPoint, lenFactor);

			return result;
		}

		void RecalculateSpline()
		{
			_Lenght = 0;
			if(Points.Count < 2)
			{
				return;
			}

			// Covers every node except the last; each node owns the curve from itself to the next
			// node.
			var cnt = Points.Count - 1;
			for(int i = 0; i < cnt; i++)
			{
				// At the ends, the first segment repeats node 0 as its leading control point and
				// the last segment repeats the final node as its trailing one.
				var idx0 = i == 0 ? i : i - 1;
				var idx1 = i;
				var idx2 = i == cnt ? i : i + 1;
				var idx3 = idx2 == cnt ? idx2 : idx2 + 1;

				var node = Points[idx1];
				var subPoints = node.SubPoints;
				var p1 = Points[idx0].transform.position;
				var p2 = Points[idx1].transform.position;
				var p3 = Points[idx2].transform.position;
				var p4 = Points[idx3].transform.position;

				const float len = 0.1f;

				// Samples roughly every 0.1 units. Nodes 1 apart with _Slices 10 give ceil(10) =
				// 10, so 11 samples; nodes 0.25 apart give 3, so 4 samples.
				var count = Mathf.CeilToInt(Vector3.Distance(p2, p3) / len);
				if(count > _Slices + 1)
				{
					count = _Slices + 1;
				}
				if(count < 1)
				{
					count = 1;
				}

				// Existing samples are overwritten in place and extras are trimmed below. A NaN
				// sample is skipped, which leaves the previous entry at that index.
				for(var j = 0; j <= count; j++)
				{
					var point = Interpolate.CatmullRom(p1, p2, p3, p4, j, count);
					var subNode = new SubNode();

					if(float.IsNaN(point.x) || float.IsNaN(point.y) || float.IsNaN(point.z))
					{
						continue;
					}

					subNode.Position = point;

					if(j >= subPoints.Count)
					{
						subPoints.Add(subNode);
					}
					else
					{
						subPoints[j] = subNode;
					}
				}
				while(subPoints.Count > count + 1)
				{
					subPoints.RemoveAt(subPoints.Count - 1);
				}

				
				// The running total is passed to the node and its returned value is added, so each
				// node's length builds on the nodes before it.
				_Lenght += node.CalculateLength(_Lenght);
			}
		}

		/// <summary>
		/// Reading and writing must follow the same order: score, direction, speed, item count,
		/// scale, node count, then one position per node with the head first.
		/// </summary>
		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			if(_IsDead)
			{
				return;
			}

			if(!stream.isWriting)
			{
				_Score = (int)stream.ReceiveNext();
				_Direction = (Vector3)stream.ReceiveNext();
				_CurrentSpeed = (float)stream.ReceiveNext();
				// Received counts are bounded by _MaxItemsCount and GetMaxNodesCount before they
				// drive any spawning.
				_ItemsCount = Mathf.Clamp((int)stream.ReceiveNext(), 0, _MaxItemsCount);
				var newScale = (float)stream.ReceiveNext();
				if(newScale != _CurrScale)
				{
					_CurrScale = newScale;
					UpdateScale();
				}
				var pointsCnt = Mathf.Clamp((int)stream.ReceiveNext(), 0, GetMaxNodesCount());

				while(Points.Count < pointsCnt)
				{
					var node = _NodePref.Spawn(_NodesContainer);
					node.Reset();
					// New nodes are inserted at the front and extra nodes leave from the tail.
					// Either change clears _IsSerialized, so the head snaps to the next
					// extrapolated position.
					Points.Insert(0, node);
					_IsSerialized = false;
				}

				while(Points.Count > pointsCnt)
				{
					Points[Points.Count - 1].Recycle();
					Points.RemoveAt(Points.Count - 1);
					_IsSerialized = false;
				}

				DeserializePoints(_Direction, _CurrentSpeed, stream, info);
			}
			else
			{
				stream.SendNext(_Score);
				stream.SendNext(_Direction);
				stream.SendNext(_CurrentSpeed);
				stream.SendNext(_ItemsCount);
				stream.SendNext(_CurrScale);
				stream.SendNext(Points.Count);

				SerializePoints(stream, info);
			}
		}

		/// <summary>
		/// This is the node count needed for a full-length snake at the largest scale, computed
		/// the same way as in CheckLength. It is used to bound the received node count.
		/// </summary>
		private int GetMaxNodesCount()
		{
			// With defaults, 150 × 0.12 × 3.1 = 55.8, and ceil(55.8 / 1) + 2 = 58.
			var maxLength = _MaxItemsCount * _ItemsStep * Mathf.Max(_MaxScale, _CurrScale, 1);
			return Mathf.Max(Mathf.CeilToInt(maxLength / _NodesStep) + 2, 5);
		}

		private void SerializePoints(PhotonStream stream, PhotonMessageInfo info)
		{
			for(int i = 0; i < Points.Count; i++)
			{
				if(i == 0)
				{
					stream.SendNext(Points[i].transform.position);
				}
				else
				{
					stream.SendNext(Points[i].transform.position);
				}
			}
		}

		private void DeserializePoints(Vector3 direction, float speed, PhotonStream stream, PhotonMessageInfo info)
		{
			// Time since the last received state, plus the ping converted from milliseconds to
			// seconds, capped at 1.3 s. On the first read _LastSerializeTime is 0, so the gap hits
			// the cap.
			float timestamp = (float)(PhotonNetwork.time - _LastSerializeTime);
			if(this.ExtrapolateIncludingRoundTripTime)
			{
				timestamp += PhotonNetwork.GetPing() / 1000.0f;
			}

			if(timestamp > 1.3f)
			{
				timestamp = 1.3f;
			}

			for(int i = 0; i < Points.Count; i++)
			{
				var pos = (Vector3)stream.ReceiveNext();
				if(i == 0)
				{
					// Predicts the head ahead of the sent position: moving up at speed 0.75 for
					// 0.2 s puts it 0.15 units ahead.
					_ExtraPosition = pos + direction * timestamp * speed * _ExtrapolateSpeed;

					if(_IsSerialized)
					{
						// After the first snap, the head moves only a frame-sized fraction toward
						// the prediction here; Update keeps moving it between reads.
						pos = Vector3.Lerp(Points[i].transform.position, _ExtraPosition, Time.deltaTime * _InterpolateSpeed);
					}
					else
					{
						pos = _ExtraPosition;
						_IsSerialized = true;
					}
				}

				Points[i].TargetPos = pos;
				Points[i].transform.position = pos;
			}

			_LastSerializeTime = PhotonNetwork.time;
		}

		/// <summary>
		/// Runs once per life and hides the body on every client; only the owner drops loot and
		/// removes the snake. A client that sees an NPC it does not own die sends DoDeath to the
		/// master client, which then runs Death there.
		/// </summary>
		public void Death()
		{
			if(_IsDead)
			{
				return;
			}

			_IsDead = true;
			StartCoroutine(OnHide());

			if(_PhotonView.isMine)
			{
				OnDeath();

				if(!_IsNPC)
				{
					SoundManager.PlaySound("dead");
				}
			}
			else
			{
				if(_IsNPC)
				{
					_PhotonView.RPC("DoDeath", PhotonTargets.MasterClient);
				}
			}
		}

		[PunRPC]
		private void DoDeath()
		{
			Death();
		}

		IEnumerator OnHide()
		{
			// Items, icon and label are hidden at once; the items go back to the pool half a
			// second later.
			_Items.ForEach(s => s.Hide());

			if(_Icon != null)
			{
				_Icon.gameObject.SetActive(false);
			}
			if(_NickLabel != null)
			{
				_NickLabel.gameObject.SetActive(false);
			}
			yield return new WaitForSeconds(0.5f);
			
			ClearItems();
		}

		void OnDeath()
		{
			GenerateLoot();

			if(!_IsNPC)
			{
				// A human player leaves the room; an NPC is replaced through the manager and its
				// network object is destroyed.
				PhotonNetwork.LeaveRoom();
			}
			else
			{
				_Manager.GenerateNPC();
				PhotonNetwork.Destroy(_PhotonView);
			}
		}

		void GenerateLoot()
		{
			if(_Manager == null)
			{
				return;
			}

			var positions = new List<Vector2>();
			// Takes every third item: 20 items give 7 loot positions (indices 0, 3, …, 18), and
			// the Vector2 conversion drops z.
			for(var i = 0; i < _Items.Count; i+= 3)
			{
				positions.Add(_Items[i].transform.position);
			}

			_Manager.GenerateLoot(positions.ToArray(), _CurrScale);
		}

		void OnDrawGizmos()
		{
			var targetLenght = 0.0f;
			while(targetLenght < _Lenght)
			{
				var p = GetPoint(targetLenght);

				targetLenght += _ItemsStep;
			}

			var radius = 0.05f;
			for(var i = 0; i < Points.Count; i++)
			{
				Gizmos.color = Color.green;
				var node = Points[i];
				var points = Points[i].SubPoints;
				for(var j = 0; j < points.Count; j++)
				{
					Gizmos.DrawWireSphere(points[j].Position, radius);
				}

				Gizmos.color = Color.blue;
				Gizmos.DrawWireSphere(node.transform.position, 0.1f);
			}
		}

		public void ApplyNitro()
		{
			if(!_IsNitroStarted)
			{
				StartNitro();
			}
			else
			{
				StopNitro();
			}
		}

		public void StartNitro()
		{
			if(_IsNitroStarted)
			{
				return;
			}

			// Nitro spends items, so it needs more than _InitItemsCount of them to start.
			if(_Items.Count <= _InitItemsCount)
			{
				return;
			}

			_Items.ForEach(i => i.EnableNitroEffect(true));

			_IsNitroStarted = true;
			_NitroLeftTime = _NitroTime;
			_NitroCoroutine = StartCoroutine(OnStartNitro());
		}

		public void StopNitro()
		{
			if(!_IsNitroStarted)
			{
				return;
			}

			_Items.ForEach(i => i.EnableNitroEffect(false));

			_IsNitroStarted = false;
			// Stopping the coroutine ends the drain; Move returns to the base speed on its next
			// call.
			StopCoroutine(_NitroCoroutine);
		}

		/// <summary>
		/// Removes one item and one scale step every 1.5 s until the snake is back at the
		/// starting item count or the boost is turned off.
		/// </summary>
		IEnumerator OnStartNitro()
		{
			// With 18 items and a floor of 15, removals at 1.5, 3.0 and 4.5 s leave 17, 16 and 15
			// items. The loop then ends and the flag is cleared.
			do
			{
				yield return new WaitForSeconds(1.5f);
				if(!_IsNitroStarted)
				{
					break;
				}
				RemoveReward();
			}
			while(_Items.Count > _InitItemsCount);
			_IsNitroStarted = false;
		}

		/// <summary>
		/// Returns a unit vector in the XY plane, perpendicular to the line from the item ahead to
		/// this segment and pointing to the side where a lies; the head returns zero. With the item
		/// ahead at (0, 0) and the segment at (1, 0), a at (0.5, 1) gives a cross product of 1 and
		/// the result (0, 1), while a at (0.5, −1) gives (0, −1).
		/// </summary>
		public Vector3 GetSegmentNormal(InterpolateSplineItem segment, Vector2 a)
		{
			var idx = _Items.IndexOf(segment);
			if(idx == 0)
			{
				return Vector3.zero;
			}

			var prev = _Items[idx - 1];
			Vector2 pos1 = prev.transform.position;
			Vector2 pos2 = segment.transform.position;

			var v1 = pos1 - a;
			var v2 = pos2 - a;

			var cross = v1.x * v2.y - v1.y * v2.x;
			Vector3 normal;
			if(cross > 0)
			{
				normal = (segment.transform.position - prev.transform.position).normalized;
			}
			else
			{
				normal = (prev.transform.position - segment.transform.position).normalized;
			}

			return new Vector3(-normal.y, normal.x, 0);
		}
	}
}
