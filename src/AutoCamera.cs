/*
 * Each frame, while EnableZooming is set, eases the main camera's orthographic size toward
 * FocusDistance; MoveSpeed times the frame time sets how much of the gap closes.
 */
using UnityEngine;

public class AutoCamera : MonoBehaviour
{
    [SerializeField]
    [Range(1.0f,20f)]
    private float MoveSpeed = 1.0f;
    public float FocusDistance = 7.5f;
    public bool EnableZooming;
    private Camera camera;

    // Use this for initialization
    void Start()
    {
        camera = Camera.main;
    }

    // Update is called once per frame
    void Update()
    {
        if (EnableZooming)
        {
            camera.orthographicSize = Mathf.Lerp(camera.orthographicSize, FocusDistance, Time.deltaTime * MoveSpeed);
        }
    }
}
