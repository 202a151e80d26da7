/*
 * Rotates its object about local axes at 50, -80 and -20 degrees per second.
 */
using UnityEngine;

public class Spin : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
        float lDeltaTime = Time.deltaTime;
        transform.Rotate(new Vector3(50 * lDeltaTime, -80 * lDeltaTime, -20 * lDeltaTime), Space.Self);
    }
}
