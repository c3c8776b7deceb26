// Stand-in for Unity's UI (UnityEngine.UI) and event system (UnityEngine.EventSystems): only the
// members this project calls. Nothing is drawn; the host wires and clicks the buttons.
using System;

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		public string text = string.Empty;
	}

	public class Button : MonoBehaviour
	{
		public class ButtonClickedEvent
		{
			private Action listeners;

			public void AddListener (Action call) { listeners += call; }

			public void Invoke ()
			{
				if (listeners != null)
					listeners ();
			}
		}

		public ButtonClickedEvent onClick = new ButtonClickedEvent ();
	}
}

namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
		public Vector2 position;
		public Vector2 delta;
	}

	public interface IPointerDownHandler { void OnPointerDown (PointerEventData eventData); }
	public interface IPointerUpHandler { void OnPointerUp (PointerEventData eventData); }
	public interface IDragHandler { void OnDrag (PointerEventData eventData); }
}
