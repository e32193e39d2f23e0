using System;
using UnityEngine;

/// <summary>
/// Fields of fanRotate: degrees per second, set to 30 by the constructor.
/// </summary>
public partial class fanRotate
{
	public float speed;
}
