using System;
using UnityEngine;

/// <summary>
/// Fields of simpleRotateOpposite: degrees per second, set to 30 by the constructor.
/// </summary>
public partial class simpleRotateOpposite
{
	public float speed;
}
