/*
 * Turns left mouse or touch presses into tap and drag events. A press that is not over a UI
 * element starts tracking, and movement away from the press point raises DragStart once, then Drag
 * each frame. Release raises Tap if the pointer is back at the exact press pixel, or DragRelease
 * otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TouchInput : MonoBehaviour
{
    bool LMBDown = false;
    bool DragStartSent = false;

    Vector3 LastMousePos;

    public delegate void TapEvent(Vector3 mousepos);

    public event TapEvent TapHandler;

    void Tap(Vector3 mousepos)
    {
        TapHandler?.Invoke(mousepos);
    }

    public delegate void DragStartEvent(Vector3 mousepos);

    public event DragStartEvent DragStartHandler;
    void DragStart(Vector3 mousepos)
    {
        DragStartHandler?.Invoke(mousepos);
    }

    public delegate void DragEvent(Vector3 mousepos);

    public event DragEvent DragHandler;
    void Drag(Vector3 mousepos)
    {
        DragHandler?.Invoke(mousepos);
    }

    public delegate void DragReleaseEvent(Vector3 mousepos);

    public event DragEvent DragReleaseHandler;
    void DragRelease(Vector3 mousepos)
    {
        DragReleaseHandler?.Invoke(mousepos);
    }

    protected virtual void Awake()
    {
    }

    // Start is called before the first frame update
    void Start()
    {
        Debug.Log("Enter TouchInput");

        LastMousePos = Vector2.zero;
    }

    // Update is called once per frame
    void Update()
    {
        // Release is handled before the drag check, so the release frame doesn't also emit Drag.
        if (Input.GetMouseButtonUp(0) && LMBDown)
        {
            LMBDown = false;
            var offset = Input.mousePosition - LastMousePos;

            if (offset.magnitude <= 0)
            {
                Tap(Input.mousePosition);
            }
            else
            {
                DragRelease(Input.mousePosition);
                DragStartSent = false;
            }
        }

        if (LMBDown)
        {
            // The offset is measured from the press point, never from the previous frame. Pressing
            // at (100,100) and holding at (103,100) raises DragStart, then Drag on every later
            // frame until release.
            var offset = Input.mousePosition - LastMousePos;
            if (offset.magnitude > 0)
            {
                if (!DragStartSent)
                {
                    DragStart(Input.mousePosition);
                    DragStartSent = true;
                }
                else
                {
                    Drag(Input.mousePosition);
                }
            }
        }

        // Presses over UI are ignored. Because this runs last, the drag checks begin on the next
        // frame.
        if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject())
        {
            LMBDown = true;
            LastMousePos = Input.mousePosition;
        }
    }
}
