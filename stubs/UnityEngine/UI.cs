// Stand-in for Unity's UnityEngine.Events and UnityEngine.UI: events, Button and Text. Nothing is drawn;
// the host clicks a button with onClick.Invoke().
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	[Serializable]
	public class UnityEvent
	{
		private readonly List<UnityAction> _Listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			_Listeners.Add(call);
		}

		/// <summary>
		/// Only listeners added through AddListener run here; Unity's Invoke also calls persistent
		/// listeners set in the Inspector.
		/// </summary>
		public void Invoke()
		{
			foreach (var listener in _Listeners.ToArray())
			{
				listener();
			}
		}
	}
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Button : MonoBehaviour
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		[SerializeField]
		private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}
	}

	public class Text : MonoBehaviour
	{
		[SerializeField]
		private string m_Text = string.Empty;

		public string text
		{
			get { return m_Text; }
			set { m_Text = value; }
		}
	}
}
