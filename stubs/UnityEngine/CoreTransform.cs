// Stand-in for the Unity engine's Transform and RectTransform: a parent/child hierarchy with local and world
// position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 _localPosition;
		Quaternion _localRotation = Quaternion.identity;
		Vector3 _localScale = Vector3.one;
		public bool hasChanged { get; set; }

		public Vector3 localPosition { get => _localPosition; set { _localPosition = value; hasChanged = true; } }
		public Quaternion localRotation { get => _localRotation; set { _localRotation = value; hasChanged = true; } }
		public Vector3 localScale { get => _localScale; set { _localScale = value; hasChanged = true; } }
		public Vector3 localEulerAngles { get => _localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

		public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);
		public Quaternion rotation
		{
			get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
			set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 position
		{
			get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
			set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 w = rotation * Vector3.Scale(lossyScaleSafe(), p);
			return w + position;
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (p - position);
			Vector3 s = lossyScaleSafe();
			return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
		}
		Vector3 lossyScaleSafe()
		{
			Vector3 s = lossyScale;
			return new Vector3(s.x == 0 ? 1e-6f : s.x, s.y == 0 ? 1e-6f : s.y, s.z == 0 ? 1e-6f : s.z);
		}
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

		public void Translate(Vector3 t, Space relativeTo = Space.Self) =>
			position += relativeTo == Space.World ? t : TransformDirection(t);
		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = localRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			if (relativeTo == Space.Self) localRotation = localRotation * q;
			else rotation = q * rotation;
		}
		public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
		public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
		}

		public Transform parent { get => _parent; set => SetParent(value, true); }
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == _parent) return;
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;
			_parent?.children.Remove(this);
			_parent = p;
			if (p != null)
			{
				p.children.Add(this);
				gameObject.MoveToScene(p.gameObject.sceneRef);
			}
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3(ps.x == 0 ? scale.x : scale.x / ps.x, ps.y == 0 ? scale.y : scale.y / ps.y, ps.z == 0 ? scale.z : scale.z / ps.z);
			}
			if (wasActive != gameObject.activeInHierarchy) Engine.HierarchyActivationChanged(gameObject, !wasActive);
		}
		public Transform root { get { Transform t = this; while (t._parent != null) t = t._parent; return t; } }
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.children) if (c.gameObject.name == part && !c.destroyed) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t._parent) if (t == p) return true; return false; }
		/// <summary>
		/// A root object reports index 0 in this stub, unlike Unity, which gives its place among
		/// the scene's root objects; SetSiblingIndex likewise does nothing for roots, where Unity
		/// reorders them.
		/// </summary>
		public int GetSiblingIndex() => _parent == null ? 0 : _parent.children.IndexOf(this);
		public void SetSiblingIndex(int index)
		{
			if (_parent == null) return;
			_parent.children.Remove(this);
			_parent.children.Insert(Mathf.Clamp(index, 0, _parent.children.Count), this);
		}
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

		internal IEnumerable<Transform> Descendants()
		{
			yield return this;
			foreach (Transform c in children.ToArray())
				foreach (Transform d in c.Descendants()) yield return d;
		}
		internal string Path() => _parent == null ? gameObject.name : _parent.Path() + "/" + gameObject.name;
	}

	public enum Space { World, Self }

	public class RectTransform : Transform
	{
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		/// <summary>
		/// Maps straight onto localPosition in this stub, unlike Unity, where anchoredPosition is
		/// the pivot's offset from the anchor reference point inside the parent's rect; the two
		/// agree only when that point coincides with the parent's pivot.
		/// </summary>
		public Vector2 anchoredPosition
		{
			get => new Vector2(localPosition.x, localPosition.y);
			set => localPosition = new Vector3(value.x, value.y, localPosition.z);
		}
		/// <summary>
		/// Like rect, these offsets assume coinciding anchors, whereas Unity measures offsetMin and
		/// offsetMax from the anchor corners inside the parent's rect.
		/// </summary>
		public Vector2 offsetMin
		{
			get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
			set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
		}
		public Vector2 offsetMax
		{
			get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
			set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
		}
		/// <summary>
		/// Size comes from sizeDelta alone in this stub, unlike Unity, where the rect adds the span
		/// between anchorMin and anchorMax in the parent to sizeDelta; the two agree only while the
		/// anchors coincide.
		/// </summary>
		public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
	}
}
