// Stand-in for UnityEngine.UI's layout groups: they place their active RectTransform children in a row, a column
// or a grid from the group's top-left corner, whenever the children change, on enable and on
// Canvas.ForceUpdateCanvases.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour
	{
		string laidOut;

		protected List<RectTransform> rectChildren =>
			transform.Cast<Transform>().OfType<RectTransform>().Where(t => t.gameObject.activeSelf).ToList();

		protected abstract void Arrange();

		protected override void OnEnable() { base.OnEnable(); Relayout(); }

		// Lays out again only when the set, order or size of the children (or the group's size) has changed, so
		// tweens on a child are not fought every frame.
		void LateUpdate() { if (Signature() != laidOut) Relayout(); }

		string Signature() => string.Join(";", rectChildren.Select(c => c.GetInstanceID() + ":" + c.sizeDelta)) + "|" + (transform as RectTransform)?.sizeDelta;

		void Relayout()
		{
			Arrange();
			laidOut = Signature();
		}

		internal static void RebuildAll()
		{
			foreach (LayoutGroup g in Object.FindObjectsOfType<LayoutGroup>())
				if (g.enabled) g.Relayout();
		}

		protected Vector2 TopLeft()
		{
			var rt = transform as RectTransform;
			return rt == null ? Vector2.zero : new Vector2(-rt.pivot.x * rt.sizeDelta.x, (1 - rt.pivot.y) * rt.sizeDelta.y);
		}

		protected static void Place(RectTransform child, float left, float top, Vector2 size)
		{
			child.localPosition = new Vector3(left + size.x * child.pivot.x, top - size.y * (1 - child.pivot.y), child.localPosition.z);
		}
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public float spacing { get; set; }
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected override void Arrange()
		{
			Vector2 start = TopLeft();
			float x = start.x;
			foreach (RectTransform c in rectChildren) { Place(c, x, start.y, c.sizeDelta); x += c.sizeDelta.x + spacing; }
		}
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		protected override void Arrange()
		{
			Vector2 start = TopLeft();
			float y = start.y;
			foreach (RectTransform c in rectChildren) { Place(c, start.x, y, c.sizeDelta); y -= c.sizeDelta.y + spacing; }
		}
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
		public Vector2 cellSize { get; set; } = new Vector2(100, 100);
		public Vector2 spacing { get; set; }
		public Constraint constraint { get; set; }
		public int constraintCount { get; set; } = 2;

		/// <summary>Fills rows left to right, top to bottom; each child takes the cell size.</summary>
		protected override void Arrange()
		{
			List<RectTransform> children = rectChildren;
			var rt = transform as RectTransform;
			int columns;
			if (constraint == Constraint.FixedColumnCount) columns = Mathf.Max(1, constraintCount);
			else if (constraint == Constraint.FixedRowCount) columns = Mathf.Max(1, Mathf.CeilToInt(children.Count / (float)Mathf.Max(1, constraintCount)));
			else columns = rt == null ? 1 : Mathf.Max(1, Mathf.FloorToInt((rt.sizeDelta.x + spacing.x) / (cellSize.x + spacing.x)));
			Vector2 start = TopLeft();
			for (int i = 0; i < children.Count; i++)
			{
				children[i].sizeDelta = cellSize;
				Place(children[i], start.x + (i % columns) * (cellSize.x + spacing.x), start.y - (i / columns) * (cellSize.y + spacing.y), cellSize);
			}
		}
	}
}
