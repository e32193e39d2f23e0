// Stand-in for UnityEngine.Events: the UnityAction delegates and UnityEvent with runtime listeners (a listener
// that throws is reported through Engine.Exception and the others still run).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	[Serializable]
	public abstract class UnityEventBase
	{
		readonly List<Delegate> listeners = new List<Delegate>();

		protected void AddCall(Delegate call) { if (call != null) listeners.Add(call); }
		protected void RemoveCall(Delegate call) => listeners.RemoveAll(d => d.Equals(call));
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
		public void RemoveListener(UnityAction call) => RemoveCall(call);
		public void Invoke() => Raise<UnityAction>(a => a());
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) => AddCall(call);
		public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
		public void Invoke(T0 arg0) => Raise<UnityAction<T0>>(a => a(arg0));
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
		public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);
		public void Invoke(T0 arg0, T1 arg1) => Raise<UnityAction<T0, T1>>(a => a(arg0, arg1));
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call) => AddCall(call);
		public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveCall(call);
		public void Invoke(T0 arg0, T1 arg1, T2 arg2) => Raise<UnityAction<T0, T1, T2>>(a => a(arg0, arg1, arg2));
	}
}
