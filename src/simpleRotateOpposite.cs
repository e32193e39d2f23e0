/*
 * Spins the object about its local -X axis, opposite simpleRotate, at speed degrees per second.
 */
using System;
using UnityEngine;

[Serializable]
public partial class simpleRotateOpposite : MonoBehaviour
{
	public simpleRotateOpposite() => this.speed = 30f;

	public void Update() => this.transform.Rotate(
		Vector3.left, this.speed * Time.deltaTime
	);
}
