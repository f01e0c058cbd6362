/*
 * Pulses the flaps' color every frame, green when IsSafe is set and red otherwise, with that
 * channel swinging between 0.5 and 0.7 over time.
 */
using UnityEngine;

public class EncounterFrame : MonoBehaviour
{
    [SerializeField] GameObject Border;
    [SerializeField] GameObject Flaps;
    public bool IsSafe;

    private void Update()
    {
        float t = Mathf.Sin(Time.time * 2) * 0.5f + 0.5f; 
        float t2 = 0.5f + t * 0.2f;
        Color c = new Color()
        {
            r = IsSafe ? 0.0f : t2,
            b = 0,
            g = IsSafe ? t2 : 0,
            a = 1.0f
        };
        Flaps.GetComponent<MeshRenderer>().material.color = c;
    }
}
