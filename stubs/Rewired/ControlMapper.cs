// Stand-in for Rewired's control remapping screen: opens and closes (its children show while open) and says
// when it closes; the key map is fixed, so there is nothing to remap or save.
using System;
using UnityEngine;

namespace Rewired.UI.ControlMapper
{
	public class ControlMapper : MonoBehaviour
	{
		public bool isOpen { get; private set; }

		public event Action ScreenClosedEvent;

		public void Open()
		{
			if (isOpen) return;
			isOpen = true;
			ShowScreen(true);
		}

		/// <summary>save would keep remapped keys; with a fixed map there are none.</summary>
		public void Close(bool save)
		{
			if (!isOpen) return;
			isOpen = false;
			ShowScreen(false);
			if (ScreenClosedEvent == null) return;
			try { ScreenClosedEvent(); }
			catch (Exception e) { Engine.Exception(e); }
		}

		/// <summary>A copy starts closed and with no listeners, as Unity does not copy C# events.</summary>
		internal protected override void OnCloned()
		{
			isOpen = false;
			ScreenClosedEvent = null;
		}

		void ShowScreen(bool show)
		{
			foreach (Transform child in transform) child.gameObject.SetActive(show);
		}

		/// <summary>
		/// Cancel closes the open screen. Done in LateUpdate, so a script that closes it itself on the same
		/// press in its Update goes first and the screen closes only once.
		/// </summary>
		void LateUpdate()
		{
			if (isOpen && ReInput.players.GetPlayer(0).GetButtonDown("UICancel")) Close(false);
		}
	}
}
