// Stand-in of the Unity engine's UI (not the engine): widgets as plain state, nothing is drawn.
using System;
using UnityEngine.Events;

namespace UnityEngine
{
	public class CanvasGroup : Component
	{
		public float alpha = 1;
		public bool interactable = true;
	}
}

namespace UnityEngine.UI
{
	public class Graphic : Behaviour
	{
		[SerializeField] Color m_Color = Color.white;
		/// <summary>
		/// Setting color only stores it; Unity's Graphic also marks its vertices dirty.
		/// </summary>
		public Color color { get { return m_Color; } set { m_Color = value; } }
	}

	public class Text : Graphic
	{
		public string text = "";
	}

	public class Image : Graphic { }

	public class Selectable : Behaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class InputField : Selectable
	{
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		public string text = "";
		public SubmitEvent onEndEdit = new SubmitEvent();
	}

	public class VerticalLayoutGroup : Behaviour { }
}
