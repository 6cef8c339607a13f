/*
 * Moves a cabin between three floor positions. A GoToFloor call sets the target, and Update then
 * steps through closing the doors, travelling at one unit per second and opening the doors,
 * waiting at each door step until the animation ends. Opening and closing play the same clip
 * forwards or backwards.
 */
using UnityEngine;

public class Elevator : MonoBehaviour
{
    public Transform floor1CabinPos;
    public Transform floor2CabinPos;
    public Transform floor3CabinPos;
    public GameObject cabin;

    private AnimationState doorOpenAnim;
    private Vector3 cabinTarget;

    //This is used instead of steps as each element calls another element to open, wait, etc so there is no need for a step system like others
    private enum State
    {
        IDLE,
        CLOSE_DOORS,
        TRAVEL,
        OPEN_DOORS
    };

    private State state;

    /// <summary>
    /// Records which way the door clip last played, so that Update starts each door direction only
    /// once per trip.
    /// </summary>
    bool doorsOpen = true;

    // Use this for initialization
    void Start()
    {
        doorOpenAnim = GetComponent<Animation>()["open_doors"];

        cabinTarget = cabin.transform.position;

        state = State.IDLE;

        CloseDoors();
    }

    // Update is called once per frame
    void Update()
    {
        switch (state)
        {
            case State.CLOSE_DOORS:
                if (doorsOpen)
                {
                    CloseDoors();
                }
                // The state moves on once the Animation component has nothing playing.
                if (!GetComponent<Animation>().isPlaying)
                {
                    state = State.TRAVEL;
                }
                break;
            case State.TRAVEL:
                {
                    // If the cabin is already at the target, the normalized vector is zero and the
                    // dot product below is 0, so the cabin snaps into place and the doors open
                    // straight away.
                    Vector3 direction = (cabinTarget - cabin.transform.position).normalized;
                    cabin.transform.position += direction * Time.deltaTime * 1.0f;

                    //check if position overshot
                    if (Vector3.Dot(direction, cabinTarget - cabin.transform.position) <= 0)
                    {
                        cabin.transform.position = cabinTarget;
                        state = State.OPEN_DOORS;
                    }
                }
                break;
            case State.OPEN_DOORS:
                if (!doorsOpen)
                {
                    OpenDoors();
                }

                if (!GetComponent<Animation>().isPlaying)
                {
                    state = State.IDLE;
                }
                break;
            case State.IDLE:
                //do nothing
                break;
        }
    }

    void ToggleDoors()
    {
        if (doorsOpen)
        {
            CloseDoors();
        }
        else
        {
            OpenDoors();
        }
    }

    void OpenDoors()
    {
        doorOpenAnim.speed = 1;

        // Rewinding only when the clip is idle lets a reversal partway through continue from the
        // clip's current time instead of jumping.
        if (!GetComponent<Animation>().isPlaying)
            doorOpenAnim.time = 0;

        GetComponent<Animation>().Play(doorOpenAnim.name);
        doorsOpen = true;
    }

    void CloseDoors()
    {
        doorOpenAnim.speed = -1;

        if (!GetComponent<Animation>().isPlaying)
            doorOpenAnim.time = doorOpenAnim.length;

        GetComponent<Animation>().Play(doorOpenAnim.name);
        doorsOpen = false;
    }

    void GoToFloor1()
    {
        cabinTarget = floor1CabinPos.position;
        state = State.CLOSE_DOORS;
    }

    void GoToFloor2()
    {
        cabinTarget = floor2CabinPos.position;
        state = State.CLOSE_DOORS;
    }

    void GoToFloor3()
    {
        cabinTarget = floor3CabinPos.position;
        state = State.CLOSE_DOORS;
    }
}
