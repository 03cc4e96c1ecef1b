// Stand-in for the game engine's UI controls: plain holders of text, sprite, colour and state.
// A host "clicks" by calling OnPointerClick or invoking the control's event, as a click would.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {

	public class Graphic : Behaviour {
		public Color color { get; set; } = Color.white;
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}

	public class Text : Graphic {
		public string text { get; set; } = "";
	}

	public class Image : Graphic {
		public Sprite sprite { get; set; }
	}

	public class Selectable : Behaviour {
		public bool interactable { get; set; } = true;

		public bool IsInteractable() { return interactable && isActiveAndEnabled; }

		private IEnumerable<Selectable> Others() {
			return Object.FindObjectsOfType<Selectable>().Where(s => s != this && s.IsInteractable());
		}
		/// <summary>The nearest selectable below this one on screen.</summary>
		public Selectable FindSelectableOnDown() {
			float y = transform.position.y;
			// Only the y coordinate decides here, while Unity's search also weighs sideways
			// distance and the navigation settings.
			return Others().Where(s => s.transform.position.y < y).OrderByDescending(s => s.transform.position.y).FirstOrDefault();
		}
		/// <summary>The nearest selectable above this one on screen.</summary>
		public Selectable FindSelectableOnUp() {
			float y = transform.position.y;
			return Others().Where(s => s.transform.position.y > y).OrderBy(s => s.transform.position.y).FirstOrDefault();
		}
		public virtual void Select() {
			if(EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}

	public class Button : Selectable, IPointerClickHandler {
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
		public virtual void OnPointerClick(PointerEventData eventData) {
			// The pressed button is ignored here, while Unity reacts only to the left button.
			if(IsInteractable()) onClick.Invoke();
		}
	}

	public class ToggleGroup : Behaviour {
		public bool allowSwitchOff { get; set; }
		internal void NotifyOn(Toggle on) {
			foreach(Toggle t in Object.FindObjectsOfType<Toggle>().Where(t => t.group == this && t != on && t.isOn)) t.isOn = false;
		}
	}

	public class Toggle : Selectable, IPointerClickHandler {
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
		public ToggleGroup group { get; set; }
		private bool _isOn;
		public bool isOn {
			get { return _isOn; }
			set {
				if(_isOn == value) return;
				_isOn = value;
				if(value && group != null) group.NotifyOn(this);
				onValueChanged.Invoke(value);
			}
		}
		public virtual void OnPointerClick(PointerEventData eventData) {
			if(!IsInteractable()) return;
			if(isOn && group != null && !group.allowSwitchOff) return;
			isOn = !isOn;
		}
	}

	public class InputField : Selectable, IPointerClickHandler {
		public class OnChangeEvent : UnityEvent<string> { }
		public class SubmitEvent : UnityEvent<string> { }
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public bool isFocused { get; private set; }
		private string _text = "";
		public string text {
			get { return _text; }
			set {
				value = value ?? "";
				if(_text == value) return;
				_text = value;
				onValueChanged.Invoke(value);
			}
		}
		public void ActivateInputField() { isFocused = true; }
		public virtual void OnPointerClick(PointerEventData eventData) { Select(); ActivateInputField(); }
	}

	public class VerticalLayoutGroup : Behaviour {
		public float spacing { get; set; }
	}
}
