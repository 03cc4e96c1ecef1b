// Stand-in for the game engine's UnityEvent: a list of listeners that Invoke calls in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {

	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase {
		public abstract void RemoveAllListeners();

		/// <summary>A copy for a cloned object: listeners on objects of the original point at their clones.</summary>
		internal UnityEventBase CloneFor(Func<object, object> map) {
			UnityEventBase copy = (UnityEventBase)MemberwiseClone();
			// Listeners added with AddListener are copied and pointed at the clones here; Unity's
			// Instantiate copies only persistent listeners, not runtime ones.
			copy.CopyListeners(d => d.Target == null ? d : Delegate.CreateDelegate(d.GetType(), map(d.Target), d.Method));
			return copy;
		}
		internal abstract void CopyListeners(Func<Delegate, Delegate> remap);
	}

	public class UnityEvent : UnityEventBase {
		private List<UnityAction> _listeners = new List<UnityAction>();
		internal override void CopyListeners(Func<Delegate, Delegate> remap) { _listeners = _listeners.ConvertAll(a => (UnityAction)remap(a)); }
		public void AddListener(UnityAction call) { _listeners.Add(call); }
		public void RemoveListener(UnityAction call) { _listeners.Remove(call); }
		public override void RemoveAllListeners() { _listeners.Clear(); }
		public void Invoke() { foreach(UnityAction a in _listeners.ToArray()) a(); }
	}

	/// <summary>
	/// Unlike Unity's, this class has no RemoveListener.
	/// </summary>
	public class UnityEvent<T0> : UnityEventBase {
		private List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();
		internal override void CopyListeners(Func<Delegate, Delegate> remap) { _listeners = _listeners.ConvertAll(a => (UnityAction<T0>)remap(a)); }
		public void AddListener(UnityAction<T0> call) { _listeners.Add(call); }
		public override void RemoveAllListeners() { _listeners.Clear(); }
		public void Invoke(T0 arg0) { foreach(UnityAction<T0> a in _listeners.ToArray()) a(arg0); }
	}
}
