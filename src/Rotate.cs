/*
 * Spins its object about its own z axis at 100 degrees per second in the negative direction,
 * scaled by frame time.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
    void Update()
    {
        transform.Rotate(Vector3.forward, Time.deltaTime * -100f);
    }
}
