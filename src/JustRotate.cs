/*
 * Spins the object about its local forward axis at speed degrees per second while canRotate is
 * set.
 */
using UnityEngine;

public class JustRotate : MonoBehaviour {

    public bool canRotate = true;
    public float speed = 10.0F;

    void Update()
    {
        if (canRotate)
        {
            transform.Rotate(speed * Vector3.forward * Time.deltaTime);
        }
    }
}
