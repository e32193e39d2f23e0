/*
 * Moves the object back and forth forever between its start and pointB's current position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public partial class Jump : MonoBehaviour
{
	public Jump() => this.speed = 1f;

	public virtual IEnumerator Start()
	{
		this.pointA = this.transform.position;
		while (true)
		{
			// Ping-pongs between 0 and 1, so at speed 1 one full round trip takes two seconds.
			float i = Mathf.PingPong(
				Time.time * this.speed, 1f
			);
			this.transform.position = Vector3.Lerp(
				this.pointA, this.pointB.position, i
			);
			yield return null;
		}
	}
}
