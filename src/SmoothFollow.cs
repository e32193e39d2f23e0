/*
 * Each late frame, places the object distance units behind the target along world -Z, eases its
 * height toward the target's height plus height, then faces the target.
 */
using System;
using UnityEngine;

[Serializable]
public partial class SmoothFollow : MonoBehaviour
{
	public SmoothFollow()
	{
		this.distance = 10f;
		this.height = 5f;
		this.heightDamping = 2f;
		this.rotationDamping = 3f;
	}

	public void LateUpdate()
	{
		if (!this.target)
			return;
		float wantedHeight = this.target.position.y + this.height;
		float currentHeight = this.transform.position.y;
		// At heightDamping 2 and 60 fps, each frame closes about 3% of the remaining height gap.
		currentHeight = Mathf.Lerp(
			currentHeight, wantedHeight, this.heightDamping * Time.deltaTime
		);
		Quaternion rotation = Quaternion.Euler(Vector3.zero);
		this.transform.position = this.target.position;
		this.transform.position =
			this.transform.position -
			rotation * Vector3.forward * this.distance;
		Vector3 position = this.transform.position;
		position.y = currentHeight;
		this.transform.position = position;
		this.transform.LookAt(this.target);
	}
}
