using System;
using UnityEngine;

/// <summary>
/// Fields of windMillRotate: degrees per second, set to 30 by the constructor.
/// </summary>
public partial class windMillRotate
{
	public float speed;
}
