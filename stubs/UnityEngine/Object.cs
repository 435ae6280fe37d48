// Stand-in for Unity's UnityEngine: Object, its null semantics, Instantiate, Destroy and Find calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		public Type m_Type0;

		/// <summary>
		/// Takes one type only in this stub, while Unity also has constructors for two and three
		/// required types.
		/// </summary>
		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}
	}

	public class Object
	{
		private static int _NextId;

		private readonly int _Id = ++_NextId;
		private string _Name = string.Empty;
		internal bool _Destroyed;

		public virtual string name
		{
			get { return _Name; }
			set { _Name = value; }
		}

		public int GetInstanceID()
		{
			return _Id;
		}

		private static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o._Destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a), bNull = IsNull(b);
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : other == null && IsNull(this);
		}

		public override int GetHashCode()
		{
			return _Id;
		}

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Clone(original, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, t => { t.position = position; t.rotation = rotation; });
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		public static void Destroy(Object obj)
		{
			if (obj != null)
			{
				Host.DestroyLater(obj);
			}
		}

		/// <summary>
		/// Does nothing in this stub; in Unity it keeps the object across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
		}

		public static Object FindObjectOfType(Type type)
		{
			return Host.Find(type).FirstOrDefault();
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return Host.Find(typeof(T)).Cast<T>().FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return Host.Find(typeof(T)).Cast<T>().ToArray();
		}

		// Copies a GameObject (or a component's GameObject) with its children, as Unity's Instantiate.
		private static Object Clone(Object original, Action<Transform> place)
		{
			var source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			var copy = CloneTree(source, map);
			foreach (var pair in map.ToList())
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopySerialized(pair.Key, pair.Value, map);
				}
			}
			copy.name = source.name + "(Clone)";
			if (place != null)
			{
				place(copy.transform);
			}
			GameObject.Activate(copy, true);
			return map[original];
		}

		private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name);
			copy._ActiveSelf = source._ActiveSelf;
			copy.tag = source.tag;
			copy.layer = source.layer;
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			foreach (var component in source._Components)
			{
				if (component is Transform)
				{
					continue;
				}
				var c = copy.CreateComponent(component.GetType());
				if (component is Behaviour)
				{
					((Behaviour)c)._Enabled = ((Behaviour)component)._Enabled;
				}
				map[component] = c;
			}
			foreach (Transform child in source.transform)
			{
				var childCopy = CloneTree(child.gameObject, map);
				childCopy.transform.AttachTo(copy.transform);
			}
			return copy;
		}

		internal static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
					{
						continue;
					}
					if (IsSerializable(f.FieldType))
					{
						yield return f;
					}
				}
			}
		}

		private static bool IsPlainSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (t.Namespace == "UnityEngine" && t.IsValueType)
			{
				return true;
			}
			return IsSerializableClass(t);
		}

		private static bool IsSerializableClass(Type t)
		{
			return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
				&& !typeof(Object).IsAssignableFrom(t) && !t.IsPrimitive && !t.IsEnum && t != typeof(string)
				&& (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}

		private static bool IsSerializable(Type t)
		{
			if (t.IsArray)
			{
				return IsPlainSerializable(t.GetElementType());
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return IsPlainSerializable(t.GetGenericArguments()[0]);
			}
			return IsPlainSerializable(t);
		}

		// Unity never leaves a serialised string, List, array or [Serializable] class field null.
		internal static void FillDefaults(object target)
		{
			foreach (var f in SerializedFields(target.GetType()))
			{
				if (f.GetValue(target) == null)
				{
					var value = EmptyValue(f.FieldType);
					if (value != null)
					{
						f.SetValue(target, value);
					}
				}
			}
		}

		private static object EmptyValue(Type t)
		{
			if (t == typeof(string))
			{
				return string.Empty;
			}
			if (t.IsArray)
			{
				return Array.CreateInstance(t.GetElementType(), 0);
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Activator.CreateInstance(t);
			}
			if (IsSerializableClass(t) && t.IsClass)
			{
				var value = Activator.CreateInstance(t, true);
				FillDefaults(value);
				return value;
			}
			return null;
		}

		internal static void CopySerialized(object from, object to, Dictionary<Object, Object> map)
		{
			foreach (var f in SerializedFields(from.GetType()))
			{
				f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map));
			}
		}

		private static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
		{
			if (value == null)
			{
				return EmptyValue(type);
			}
			if (value is Object)
			{
				Object mapped;
				return map.TryGetValue((Object)value, out mapped) ? mapped : value;
			}
			if (type.IsArray)
			{
				var source = (Array)value;
				var array = Array.CreateInstance(type.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++)
				{
					array.SetValue(CopyValue(source.GetValue(i), type.GetElementType(), map), i);
				}
				return array;
			}
			if (value is IList && type.IsGenericType)
			{
				var list = (IList)Activator.CreateInstance(type);
				var elementType = type.GetGenericArguments()[0];
				foreach (var item in (IList)value)
				{
					list.Add(CopyValue(item, elementType, map));
				}
				return list;
			}
			if (IsSerializableClass(value.GetType()) && value.GetType().IsClass)
			{
				var copy = Activator.CreateInstance(value.GetType(), true);
				CopySerialized(value, copy, map);
				return copy;
			}
			return value;
		}
	}
}
