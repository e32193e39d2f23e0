using System;
using UnityEngine;

/// <summary>
/// Fields of Jump: glide speed (set to 1 by the constructor), the start point captured in Start
/// and the end point's transform.
/// </summary>
public partial class Jump
{
	public float speed;

	public Vector3 pointA;

	public Transform pointB;
}
