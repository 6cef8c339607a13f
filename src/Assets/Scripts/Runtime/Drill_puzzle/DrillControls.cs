/*
 * Moves two drill heads with a joystick while the drill is powered, keeping each head inside its
 * box area; ToggleDrill spins or stops the bit.
 */
using UnityEngine;

public class DrillControls : MonoBehaviour {
    public JoystickInteraction joystick;
    public bool isPowered = false;

    public Transform upperDrill;
    public Transform lowerDrill;

    public BoxCollider upperDrillArea;
    public BoxCollider lowerDrillArea;

    public RotateGameObject drillRotate;

    private bool isDrillOn = false;
    private float upperDrillSpeed = 0.01f;
    private float lowerDrillSpeed = 0.01f;

    public void ToggleDrill()
    {
        isDrillOn = !isDrillOn;
        drillRotate.rot_speed_y = isDrillOn ? 1000 : 0;
    }

    void Update()
    {
        if (isPowered)
        {
            // A horizontal input of 1 aims the upper drill 0.01 units against its up axis. A
            // target outside the area's world bounds leaves the drill where it is, and MoveTowards
            // limits the step to 10 units per second.
            Vector3 newPos = upperDrill.position - upperDrill.up * upperDrillSpeed * joystick.GetHorizontal();
            Bounds bounds = upperDrillArea.bounds;
            if (bounds.Contains(newPos))
                upperDrill.position = Vector3.MoveTowards(upperDrill.position, newPos, 10 * Time.deltaTime);

            newPos = lowerDrill.position + lowerDrill.right * lowerDrillSpeed * joystick.GetVertical();
            bounds = lowerDrillArea.bounds;
            if (bounds.Contains(newPos))
                lowerDrill.position = Vector3.MoveTowards(lowerDrill.position, newPos, 10 * Time.deltaTime);
        }
    }
}
