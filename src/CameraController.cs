using UnityEngine;

/// <summary>
/// Camera shake. Hits add trauma (0 to 1); it fades over time and the shake grows with its square.
/// CameraSetter adds Shake to the position it sets.
/// </summary>
public class CameraController : MonoBehaviour
{
    public float trauma;
    public float traumaDecay = 1.5f;
    public float maxShake = 0.5f;

    private Vector3 shake;

    public Vector3 Shake
    {
        get { return shake; }
    }

    void Update()
    {
        trauma = Mathf.Clamp01(trauma - traumaDecay * Time.deltaTime);
        float amount = maxShake * trauma * trauma;
        shake = new Vector3(Random.Range(-1f, 1f) * amount, Random.Range(-1f, 1f) * amount, 0);
    }
}
