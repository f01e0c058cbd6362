/*
 * Turns the mouse position into a world point through the main camera, with the height fixed at a
 * constant.
 */
using UnityEngine;

public class NetrunnerCameraController : MonoBehaviour
{
    public bool Perspective;
    public float PerspectiveHeight;
    public float PerspectiveDistance;
    public float PerspectiveOffset;

    public Vector3 GetWorldPosFromMouse()
    {
        Vector3 mp = Input.mousePosition;
        Vector3 worldSpacePoint = Camera.main.ScreenToWorldPoint(mp);
        // y is overwritten after the conversion, so the point always lies on the horizontal plane
        // at 0.21, whatever ScreenToWorldPoint returned.
        worldSpacePoint.y = 0.21f; // Card center height;
        return worldSpacePoint;
    }

    void Update()
    {
    }
}
