/*
 * Turns the object about its local +X axis by speed degrees each second.
 */
using System;
using UnityEngine;

[Serializable]
public partial class windMillRotate : MonoBehaviour
{
	public windMillRotate() => this.speed = 30f;

	public void Update() => this.transform.Rotate(
		Vector3.right, this.speed * Time.deltaTime
	);
}
