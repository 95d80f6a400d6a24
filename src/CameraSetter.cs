using UnityEngine;

/// <summary>
/// Keeps the camera at a fixed offset from the followed object: at once on x, smoothly on y.
/// MainPosition is where the runner stands in this view, used to put a revived runner back.
/// </summary>
public class CameraSetter : MonoBehaviour
{
    public Transform followObject;
    public Vector3 offset = new Vector3(5f, 2f, -10f);
    public float mainHeight = 3f;
    public float verticalWeight = 0.1f;

    private CameraController cameraController;

    public Vector3 MainPosition
    {
        get { return new Vector3(transform.position.x - offset.x, mainHeight, 0); }
    }

    void Awake()
    {
        cameraController = GetComponent<CameraController>();
    }

    void LateUpdate()
    {
        if (followObject == null)
        {
            return;
        }
        Vector3 target = followObject.position + offset;
        Vector3 position = new Vector3(target.x, Interpolation.Linear(transform.position.y, target.y, verticalWeight), target.z);
        if (cameraController != null)
        {
            position += cameraController.Shake;
        }
        transform.position = position;
    }
}
