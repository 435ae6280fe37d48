// Stand-in for Unity's UnityEngine: 2D colliders, overlap and ray queries, and enter messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;

		internal Vector2 Center
		{
			// The offset is added in world units here, while Unity scales and rotates it with the
			// transform.
			get { return (Vector2)transform.position + offset; }
		}

		internal bool IsActive
		{
			get { return !_Destroyed && _Enabled && gameObject.IsLive; }
		}

		internal virtual Rect Bounds
		{
			get { return new Rect(Center, Vector2.zero); }
		}

		internal virtual bool Overlaps(Vector2 point, float radius)
		{
			return false;
		}

		internal virtual bool Overlaps(Collider2D other)
		{
			return false;
		}

		internal virtual bool Raycast(Vector2 origin, Vector2 direction, float distance, out float hitDistance, out Vector2 normal)
		{
			hitDistance = 0;
			normal = Vector2.zero;
			return false;
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;

		// The radius times the largest lossy scale.
		internal float WorldRadius
		{
			get
			{
				var s = transform.lossyScale;
				return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
			}
		}

		internal override Rect Bounds
		{
			get
			{
				var r = WorldRadius;
				return new Rect(Center - new Vector2(r, r), new Vector2(r * 2, r * 2));
			}
		}

		internal override bool Overlaps(Vector2 point, float r)
		{
			var d = WorldRadius + r;
			return (Center - point).sqrMagnitude < d * d;
		}

		internal override bool Overlaps(Collider2D other)
		{
			var box = other as BoxCollider2D;
			return box != null ? box.Overlaps(Center, WorldRadius) : other.Overlaps(Center, WorldRadius);
		}

		internal override bool Raycast(Vector2 origin, Vector2 direction, float distance, out float hitDistance, out Vector2 normal)
		{
			hitDistance = 0;
			normal = Vector2.zero;
			var r = WorldRadius;
			var m = origin - Center;
			if (m.sqrMagnitude <= r * r)
			{
				normal = -direction;
				return true;
			}
			var b = Vector2.Dot(m, direction);
			var c = m.sqrMagnitude - r * r;
			var disc = b * b - c;
			if (b > 0 || disc < 0)
			{
				return false;
			}
			hitDistance = -b - Mathf.Sqrt(disc);
			if (hitDistance > distance)
			{
				return false;
			}
			normal = (origin + direction * hitDistance - Center).normalized;
			return true;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;

		// Axis-aligned, its size times the lossy scale.
		internal override Rect Bounds
		{
			get
			{
				// Rotation is ignored in this stub, unlike Unity, where a box collider turns with
				// its transform.
				var s = transform.lossyScale;
				var world = new Vector2(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y));
				return new Rect(Center - world * 0.5f, world);
			}
		}

		internal override bool Overlaps(Vector2 point, float radius)
		{
			var b = Bounds;
			var closest = new Vector2(Mathf.Clamp(point.x, b.xMin, b.xMax), Mathf.Clamp(point.y, b.yMin, b.yMax));
			return (closest - point).sqrMagnitude < radius * radius || b.Contains(point);
		}

		internal override bool Overlaps(Collider2D other)
		{
			var circle = other as CircleCollider2D;
			if (circle != null)
			{
				return Overlaps(circle.Center, circle.WorldRadius);
			}
			var a = Bounds;
			var b = other.Bounds;
			return a.xMin < b.xMax && b.xMin < a.xMax && a.yMin < b.yMax && b.yMin < a.yMax;
		}

		internal override bool Raycast(Vector2 origin, Vector2 direction, float distance, out float hitDistance, out Vector2 normal)
		{
			var b = Bounds;
			hitDistance = 0;
			normal = -direction;
			if (b.Contains(origin))
			{
				return true;
			}
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			var n = Vector2.zero;
			for (int axis = 0; axis < 2; axis++)
			{
				float o = origin[axis], d = direction[axis];
				float lo = axis == 0 ? b.xMin : b.yMin, hi = axis == 0 ? b.xMax : b.yMax;
				if (Mathf.Abs(d) < 1e-8f)
				{
					if (o < lo || o > hi)
					{
						return false;
					}
					continue;
				}
				float t1 = (lo - o) / d, t2 = (hi - o) / d;
				var axisNormal = axis == 0 ? new Vector2(-1, 0) : new Vector2(0, -1);
				if (t1 > t2)
				{
					var tmp = t1;
					t1 = t2;
					t2 = tmp;
					axisNormal = -axisNormal;
				}
				if (t1 > tMin)
				{
					tMin = t1;
					n = axisNormal;
				}
				tMax = Mathf.Min(tMax, t2);
			}
			if (tMin > tMax || tMin < 0 || tMin > distance)
			{
				return false;
			}
			hitDistance = tMin;
			normal = n;
			return true;
		}
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point;
		public Vector2 normal;
		public float distance;
	}

	public class Collision2D
	{
		public GameObject gameObject;
		public Collider2D collider;
		public Collider2D otherCollider;
	}

	[Serializable]
	public struct LayerMask
	{
		private int m_Mask;

		public int value
		{
			get { return m_Mask; }
			set { m_Mask = value; }
		}

		public static implicit operator LayerMask(int value)
		{
			return new LayerMask { m_Mask = value };
		}

		// From the host's layer names; -1 when unknown.
		public static int NameToLayer(string layerName)
		{
			return Array.IndexOf(Host.LayerNames, layerName);
		}
	}

	public static class Physics2D
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		internal static HashSet<long> Contacts = new HashSet<long>();

		private static IEnumerable<Collider2D> Active(int layerMask)
		{
			return Host.Colliders.Where(c => c.IsActive && (layerMask & (1 << c.gameObject.layer)) != 0).ToList();
		}

		public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
		{
			return Active(layerMask).FirstOrDefault(c => c.Overlaps(point, radius));
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
		{
			return Active(layerMask).Where(c => c.Overlaps(point, radius)).ToArray();
		}

		// Every collider the ray crosses within distance, nearest first.
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			direction = direction.normalized;
			var hits = new List<RaycastHit2D>();
			foreach (var c in Active(layerMask))
			{
				float d;
				Vector2 normal;
				if (c.Raycast(origin, direction, distance, out d, out normal))
				{
					hits.Add(new RaycastHit2D { collider = c, point = origin + direction * d, normal = normal, distance = d });
				}
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}

		private static long Key(Collider2D a, Collider2D b)
		{
			int x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
		}

		// After each frame's Update: a pair that has begun to overlap gets its enter message once,
		// until the two part.
		internal static void Step()
		{
			// Unlike Unity, no Rigidbody2D is needed for a pair to meet, and no stay or exit
			// message is ever sent.
			var colliders = Host.Colliders.Where(c => c.IsActive).Select(c => new KeyValuePair<Collider2D, Rect>(c, c.Bounds)).OrderBy(p => p.Value.xMin).ToList();
			var now = new HashSet<long>();
			var entered = new List<KeyValuePair<Collider2D, Collider2D>>();
			for (int i = 0; i < colliders.Count; i++)
			{
				var a = colliders[i];
				for (int j = i + 1; j < colliders.Count && colliders[j].Value.xMin <= a.Value.xMax; j++)
				{
					var b = colliders[j];
					if (b.Value.yMin > a.Value.yMax || a.Value.yMin > b.Value.yMax || a.Key.gameObject == b.Key.gameObject)
					{
						continue;
					}
					if (!a.Key.Overlaps(b.Key))
					{
						continue;
					}
					var key = Key(a.Key, b.Key);
					now.Add(key);
					if (!Contacts.Contains(key))
					{
						entered.Add(new KeyValuePair<Collider2D, Collider2D>(a.Key, b.Key));
					}
				}
			}
			Contacts = now;
			foreach (var pair in entered)
			{
				Enter(pair.Key, pair.Value);
				Enter(pair.Value, pair.Key);
			}
		}

		private static void Enter(Collider2D self, Collider2D other)
		{
			if (!self.IsActive || !other.IsActive)
			{
				return;
			}
			if (self.isTrigger || other.isTrigger)
			{
				self.gameObject.SendMessage("OnTriggerEnter2D", other);
			}
			else
			{
				self.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D { gameObject = other.gameObject, collider = other, otherCollider = self });
			}
		}
	}
}
