// Stand-in for UnityEngine.Events: the UnityAction delegates and UnityEvent with runtime listeners (a listener
// that throws is reported through Engine.Exception and the others still run).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	[Serializable]
	public abstract class UnityEventBase
	{
		readonly List<Delegate> listeners = new List<Delegate>();

		protected void AddCall(Delegate call) { if (call != null) listeners.Add(call); }
		public void RemoveAllListeners() => listeners.Clear();

		// Listeners added or removed while the event runs take effect from the next Invoke, as in Unity.
		protected void Raise<T>(Action<T> call) where T : Delegate
		{
			foreach (Delegate d in listeners.ToArray())
			{
				try { call((T)d); }
				catch (Exception e) { Engine.Exception(e); }
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) => AddCall(call);
		public void Invoke() => Raise<UnityAction>(a => a());
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => AddCall(call);
		public void Invoke(T0 arg0) => Raise<UnityAction<T0>>(a => a(arg0));
	}
}
