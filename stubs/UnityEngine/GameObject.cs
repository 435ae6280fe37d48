// Stand-in for Unity's UnityEngine: GameObject, its components, activation and messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> _Components = new List<Component>();
		internal bool _ActiveSelf = true;
		internal bool _IsAsset;
		private readonly Transform _Transform;

		/// <summary>
		/// A plain field here, so any string is accepted, while Unity's tag setter throws for a tag
		/// that is not defined in the project.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject(string name)
		{
			this.name = name;
			_Transform = (Transform)CreateComponent(typeof(Transform));
			Host.Register(this);
		}

		public Transform transform
		{
			get { return _Transform; }
		}

		public bool activeSelf
		{
			get { return _ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get { return _ActiveSelf && (_Transform.parent == null || _Transform.parent.gameObject.activeInHierarchy); }
		}

		// In the running scene and active: an asset (prefab) or destroyed object never is.
		internal bool IsLive
		{
			get { return !_Destroyed && activeInHierarchy && !Root._IsAsset; }
		}

		internal GameObject Root
		{
			get
			{
				var t = _Transform;
				while (t.parent != null)
				{
					t = t.parent;
				}
				return t.gameObject;
			}
		}

		public void SetActive(bool value)
		{
			if (_ActiveSelf == value)
			{
				return;
			}
			var before = Subtree().ToDictionary(g => g, g => g.IsLive);
			_ActiveSelf = value;
			Transitions(before);
		}

		internal IEnumerable<GameObject> Subtree()
		{
			yield return this;
			foreach (Transform child in _Transform)
			{
				foreach (var g in child.gameObject.Subtree())
				{
					yield return g;
				}
			}
		}

		// Sends Awake, OnEnable and OnDisable to the objects whose live state changed.
		internal static void Transitions(Dictionary<GameObject, bool> before)
		{
			foreach (var pair in before)
			{
				var live = pair.Key.IsLive;
				if (live && !pair.Value)
				{
					Activate(pair.Key, false);
				}
				else if (!live && pair.Value)
				{
					foreach (var c in pair.Key._Components.ToList())
					{
						var b = c as Behaviour;
						if (b != null && b._Enabled && b._Awoken)
						{
							Host.Send(b, "OnDisable");
						}
						if (c is MonoBehaviour)
						{
							((MonoBehaviour)c).StopAllCoroutines();
						}
					}
				}
			}
		}

		internal static void Activate(GameObject go, bool subtree)
		{
			foreach (var g in subtree ? go.Subtree().ToList() : new List<GameObject> { go })
			{
				foreach (var c in g._Components.ToList())
				{
					if (g.IsLive)
					{
						c.Wake();
					}
				}
			}
		}

		internal Component CreateComponent(Type type)
		{
			var component = (Component)Activator.CreateInstance(type, true);
			component._GameObject = this;
			_Components.Add(component);
			Object.FillDefaults(component);
			Host.Register(component);
			return component;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(r.m_Type0) == null)
				{
					// Only the first type named by each RequireComponent is added in this stub,
					// while Unity also adds its second and third types.
					AddComponent(r.m_Type0);
				}
			}
			var component = CreateComponent(type);
			if (IsLive)
			{
				component.Wake();
			}
			return component;
		}

		public Component GetComponent(Type type)
		{
			return _Components.FirstOrDefault(c => !c._Destroyed && type.IsInstanceOfType(c));
		}

		public T GetComponent<T>()
		{
			foreach (var c in _Components)
			{
				if (!c._Destroyed && c is T)
				{
					return (T)(object)c;
				}
			}
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			return _Components.Where(c => !c._Destroyed && c is T).Cast<T>().ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			if (!activeInHierarchy)
			{
				return default(T);
			}
			var found = GetComponent<T>();
			if (found != null)
			{
				return found;
			}
			foreach (Transform child in _Transform)
			{
				found = child.gameObject.GetComponentInChildren<T>();
				if (found != null)
				{
					return found;
				}
			}
			return default(T);
		}

		public T GetComponentInParent<T>()
		{
			// Inactive parents are searched too, unlike Unity's GetComponentInParent without
			// includeInactive, which skips inactive objects.
			for (var t = _Transform; t != null; t = t.parent)
			{
				var found = t.gameObject.GetComponent<T>();
				if (found != null)
				{
					return found;
				}
			}
			return default(T);
		}

		public void SendMessage(string methodName, object value)
		{
			foreach (var c in _Components.ToList())
			{
				Host.Send(c, methodName, value);
			}
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that is not defined matches nothing in this stub, unlike Unity, which throws.
			return Host.GameObjects().Where(g => g.tag == tag).ToArray();
		}
	}
}
