using System;
using UnityEngine;

/// <summary>
/// Fields of SmoothFollow: what to follow and how far behind and above; the constructor sets the
/// defaults.
/// </summary>
public partial class SmoothFollow
{
	public Transform target;

	public float distance;

	public float height;

	public float heightDamping;

	public float rotationDamping;
}
