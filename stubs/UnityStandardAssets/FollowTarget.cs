// Stand-in for the standard assets' FollowTarget: each frame, after the others have moved, the object sits at
// its target's position plus an offset.
using UnityEngine;

namespace UnityStandardAssets.Utility
{
	public class FollowTarget : MonoBehaviour
	{
		public Transform target;
		public Vector3 offset;

		void LateUpdate()
		{
			if (target == null) return;
			transform.position = target.position + offset;
		}
	}
}
