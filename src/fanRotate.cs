/*
 * Spins the object about its local -X axis at speed degrees per second.
 */
using System;
using UnityEngine;

[Serializable]
public partial class fanRotate : MonoBehaviour
{
	public fanRotate() => this.speed = 30f;

	public void Update() => this.transform.Rotate(
		Vector3.left, this.speed * Time.deltaTime
	);
}
