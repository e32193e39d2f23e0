// Stand-in for Photon PUN's PhotonView and its script bases Photon.MonoBehaviour and Photon.PunBehaviour: a view
// has an ID that RPCs address, and an owner; PunBehaviour declares PUN's callbacks for scripts to override.

public class PhotonView : UnityEngine.MonoBehaviour
{
	[UnityEngine.SerializeField] int viewIdField;
	/// <summary>Actor number of the owner; 0 for a scene view (the master client controls it).</summary>
	public int ownerId;

	/// <summary>Setting the ID makes its creator (ID / 1000) the owner and registers the view once it has woken,
	/// so RPCs sent to that ID reach it.</summary>
	public int viewID
	{
		get => viewIdField;
		set
		{
			int old = viewIdField;
			ownerId = value / PhotonNetwork.MAX_VIEW_IDS;
			viewIdField = value;
			if (old == value || !awoken || destroyed) return;
			if (old != 0) PhotonNetwork.UnregisterView(this, old);
			if (value != 0) PhotonNetwork.RegisterView(this);
		}
	}

	public PhotonPlayer owner => PhotonPlayer.Find(ownerId);
	/// <summary>This client controls the view: it owns it, or it is the master client and the owner is in no room
	/// with it (scene views, views of players who left).</summary>
	public bool isMine => ownerId == PhotonNetwork.player.ID || (PhotonNetwork.isMasterClient && owner == null);

	void Awake()
	{
		if (viewIdField != 0) PhotonNetwork.RegisterView(this);
	}

	void OnDestroy()
	{
		PhotonNetwork.UnregisterView(this, viewIdField);
	}

	public void TransferOwnership(PhotonPlayer newOwner) => TransferOwnership(newOwner == null ? 0 : newOwner.ID);
	public void TransferOwnership(int newOwnerId) => ownerId = newOwnerId;

	/// <summary>Calls the [PunRPC] method of that name on this view's object: All/AllBuffered run here at once,
	/// the ViaServer targets come back next frame, Others never run here; buffered ones stay in the room for
	/// clients that join later.</summary>
	public void RPC(string methodName, PhotonTargets target, params object[] parameters) => PhotonNetwork.Rpc(this, methodName, target, parameters);

	public override string ToString() => string.Format("View ({0}){1} on {2} {3}", viewIdField, ownerId == 0 ? " scene" : " owner " + ownerId, gameObject != null ? gameObject.name : "null", isMine ? "(mine)" : "");
}

namespace Photon
{
	/// <summary>A script base that finds the PhotonView on its object.</summary>
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView => GetComponent<PhotonView>();
	}

	/// <summary>A script base declaring PUN's callbacks, which PUN sends to every script by name.</summary>
	public class PunBehaviour : MonoBehaviour
	{
		public virtual void OnConnectedToMaster() { }
		public virtual void OnJoinedLobby() { }
		public virtual void OnReceivedRoomListUpdate() { }
		public virtual void OnJoinedRoom() { }
		public virtual void OnLeftRoom() { }
		public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
		public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
		public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
		public virtual void OnDisconnectedFromPhoton() { }
		public virtual void OnPhotonMaxCccuReached() { }
	}
}
