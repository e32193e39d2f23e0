// Stand-in for the standard assets' AutoMoveAndRotate: moves and turns its object by so much a second, in its
// own or world space, on scaled time unless told to ignore the time scale.
using UnityEngine;

namespace UnityStandardAssets.Utility
{
	public class AutoMoveAndRotate : MonoBehaviour
	{
		public class Vector3andSpace
		{
			public Vector3 value;
			public Space space = Space.Self;
		}

		public Vector3andSpace moveUnitsPerSecond = new Vector3andSpace();
		public Vector3andSpace rotateDegreesPerSecond = new Vector3andSpace();
		public bool ignoreTimescale;

		void Update()
		{
			float deltaTime = ignoreTimescale ? Time.unscaledDeltaTime : Time.deltaTime;
			if (moveUnitsPerSecond != null) transform.Translate(moveUnitsPerSecond.value * deltaTime, moveUnitsPerSecond.space);
			if (rotateDegreesPerSecond != null) transform.Rotate(rotateDegreesPerSecond.value * deltaTime, rotateDegreesPerSecond.space);
		}

		/// <summary>A copy gets its own settings rather than sharing the original's.</summary>
		internal protected override void OnCloned()
		{
			moveUnitsPerSecond = Copy(moveUnitsPerSecond);
			rotateDegreesPerSecond = Copy(rotateDegreesPerSecond);
		}

		static Vector3andSpace Copy(Vector3andSpace v) => v == null ? null : new Vector3andSpace { value = v.value, space = v.space };
	}
}
