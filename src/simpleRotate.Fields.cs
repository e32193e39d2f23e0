using System;
using UnityEngine;

/// <summary>
/// Fields of simpleRotate: degrees per second, set to 30 by the constructor.
/// </summary>
public partial class simpleRotate
{
	public float speed;
}
