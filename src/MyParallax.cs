/*
 * Moves the object sideways by speed units per second unless bPaused is set. Once it has passed
 * fully out of the world width, it calls the optional reset callback and wraps the object to the
 * opposite side.
 */
using UnityEngine;

public class MyParallax : MonoBehaviour
{
    [System.Serializable]
    public delegate void OnResetPosition(MyParallax para);

    public float speed = 1.0f;
    public Vector2 offset = new Vector2(-3.0f, -5.0f);
    public float marginX;

    public bool bPaused;

    public OnResetPosition onResetPositionCB;

    // Use this for initialization
    void Start()
    {

    }

    /// <summary>
    /// Uses MyObject's size when that component is attached, otherwise the object's boundary size.
    /// </summary>
    Vector2 getSize()
    {
        MyObject myobject = GetComponent<MyObject>();

        if (myobject != null)
            return myobject.getSize();

        return Utils.getBoundarySize(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        if (bPaused)
            return;

        float dt = Time.deltaTime;
        float dx = dt * speed;

        Vector3 pos = transform.position;
        pos.x += dx;

        Vector2 obj_size = getSize();
        // Adding marginX makes the wrap wait until the far edge has cleared the limit.
        float total_half_width = obj_size.x / 2.0f + marginX;

        Vector2 world_size = Utils.getWorldSize();

        // Example: width 4, marginX 1 and offset.x -3 give a half width of 3, so leftward motion
        // wraps once x < -6.
        if (speed < 0.0f && pos.x < -total_half_width + offset.x)
        {
            if (onResetPositionCB != null)
                onResetPositionCB(this);

            // The position and size are read again because the callback may have moved or resized
            // the object, so this frame's dx is dropped.
            pos = transform.position;
            obj_size = getSize();
            // Here offset.x is folded into the half width. With the numbers above and a world
            // width of 20, the new x is 0 + 20 = 20.
            total_half_width = obj_size.x / 2.0f + marginX + offset.x;
            pos.x = total_half_width + world_size.x;
        }
        else if (speed > 0.0f && pos.x > world_size.x + total_half_width + offset.x)
        {
            if (onResetPositionCB != null)
                onResetPositionCB(this);

            pos = transform.position;
            obj_size = getSize();
            total_half_width = obj_size.x / 2.0f + marginX;
            pos.x = -total_half_width + offset.x;
        }

        transform.position = pos;
        
    }
}
