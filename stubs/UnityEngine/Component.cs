// Stand-in for Unity's UnityEngine: Component, Behaviour, MonoBehaviour with coroutines, and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject _GameObject;
		internal bool _Awoken;

		public GameObject gameObject
		{
			get { return _GameObject; }
		}

		public Transform transform
		{
			get { return _GameObject.transform; }
		}

		public override string name
		{
			get { return _GameObject.name; }
			set { _GameObject.name = value; }
		}

		public string tag
		{
			get { return _GameObject.tag; }
			set { _GameObject.tag = value; }
		}

		public bool CompareTag(string value)
		{
			return _GameObject.tag == value;
		}

		public T GetComponent<T>()
		{
			return _GameObject.GetComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			return _GameObject.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return _GameObject.GetComponentInChildren<T>();
		}

		public T GetComponentInParent<T>()
		{
			return _GameObject.GetComponentInParent<T>();
		}

		// Awake once, then OnEnable, when the object becomes live.
		internal void Wake()
		{
			if (!_Awoken)
			{
				_Awoken = true;
				Host.Send(this, "Awake");
			}
			var b = this as Behaviour;
			if (b != null && b._Enabled && _GameObject.IsLive && !_Destroyed)
			{
				Host.Send(this, "OnEnable");
			}
		}
	}

	public class Behaviour : Component
	{
		internal bool _Enabled = true;

		public bool enabled
		{
			get { return _Enabled; }
			set
			{
				if (_Enabled == value)
				{
					return;
				}
				_Enabled = value;
				if (_Awoken && gameObject.IsLive)
				{
					Host.Send(this, value ? "OnEnable" : "OnDisable");
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool _Started;
		internal readonly List<Coroutine> _Coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.IsLive)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var coroutine = new Coroutine(this, routine);
			_Coroutines.Add(coroutine);
			Host.Coroutines.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var c in _Coroutines.Where(c => c.Routine == routine).ToList())
			{
				c.Stop();
			}
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
			{
				routine.Stop();
			}
		}

		public void StopAllCoroutines()
		{
			foreach (var c in _Coroutines.ToList())
			{
				c.Stop();
			}
		}
	}

	public class YieldInstruction
	{
	}

	public class WaitForSeconds : YieldInstruction
	{
		internal readonly float Seconds;

		public WaitForSeconds(float seconds)
		{
			Seconds = seconds;
		}
	}

	/// <summary>
	/// Unlike Unity's CustomYieldInstruction, this one does not implement IEnumerator, so it cannot
	/// be stepped as a nested routine; Ready polls keepWaiting instead.
	/// </summary>
	public abstract class CustomYieldInstruction
	{
		public abstract bool keepWaiting { get; }
	}

	// One running coroutine, resumed by the host after each frame's Update.
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour Owner;
		internal readonly IEnumerator Routine;
		private object _Wait;
		private int _ResumeFrame;
		private double _ResumeTime;
		internal bool Done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Owner = owner;
			Routine = routine;
		}

		internal void Stop()
		{
			Done = true;
			Owner._Coroutines.Remove(this);
		}

		internal bool Ready
		{
			get
			{
				if (Done || Host.FrameCount < _ResumeFrame || Host.TimeNow < _ResumeTime)
				{
					return false;
				}
				// Yielding a Coroutine or any other object here only waits one frame, whereas
				// Unity waits for a yielded Coroutine to finish.
				var custom = _Wait as CustomYieldInstruction;
				return custom == null || !custom.keepWaiting;
			}
		}

		internal void Step()
		{
			bool more;
			try
			{
				more = Routine.MoveNext();
			}
			catch (Exception e)
			{
				Host.ReportException(e);
				Stop();
				return;
			}
			if (Done)
			{
				return;
			}
			if (!more)
			{
				Stop();
				return;
			}
			_Wait = Routine.Current;
			_ResumeFrame = Host.FrameCount + 1;
			var wait = _Wait as WaitForSeconds;
			_ResumeTime = wait != null ? Host.TimeNow + wait.Seconds - 1e-6 : 0;
		}
	}
}
