/*
 * Switches the Rigidbody to physics-driven motion on its first collision, which lets the object
 * fall.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class ObjectFall : MonoBehaviour
{
    Rigidbody rb;

	void Awake ()
    {
        rb = GetComponent<Rigidbody>();
	}

    void OnCollisionEnter(Collision col)
    {
        rb.isKinematic = false;
    }
}
