/*
 * Drives a spectator camera rig that follows a SteamVR tracked device and lets an operator tune it
 * live from the numeric keypad. Start creates the tracked object and finds both cameras. Each
 * frame, Update moves the parent rig to the tracked pose, smoothed or raw, plus a stored offset,
 * then applies any key commands. Keypad0 acts as a modifier that turns movement keys into
 * rotations and FOV keys into smoothing changes, and KeypadPeriod selects slow speeds. Commands
 * write a status message that LateUpdate latches for three seconds and OnGUI draws.
 */
using UnityEngine;

public class ExternalCamera : Singleton<ExternalCamera>
{
    private Camera nearCam;
    private Camera farCam;
    private SteamVR_TrackedObject trackedObject;
    private Vector3 lastTrackedPos;
    /// <summary>
    /// World-space displacement added to the tracked position before it is applied to the rig. The
    /// movement keys change it, KeypadPlus clears it, and it is saved and loaded with the settings.
    /// </summary>
    private Vector3 offset;
    private Quaternion lastTrackedRot;
    private Quaternion rotOffset;
    /// <summary>
    /// Parent transform that actually follows the tracker; this object's own rotation and the
    /// offset ride on top of it.
    /// </summary>
    private Transform rig;
    /// <summary>
    /// When false, Update stops refreshing the cached pose, so the rig stays at the last pose while
    /// offset edits still apply.
    /// </summary>
    private bool isTrackingPosition = true;
    private float debugTimer;
    /// <summary>
    /// debugText collects this frame's message and is cleared every LateUpdate; lastDebugText keeps
    /// the latched message that OnGUI shows.
    /// </summary>
    private string debugText;
    private string lastDebugText;
    private float lerpSmooth = 4;           //How quickly position changes get smoothed out
    private bool useLerpSmooth = true;      //Smooth position changes

    void Start()
    {
        rig = transform.parent;
        nearCam = GetComponent<Camera>();
        // The rig must have a child named ExternalCameraFar with a Camera component.
        farCam = transform.parent.FindChild("ExternalCameraFar").GetComponent<Camera>();
        GameObject go = new GameObject("ExternalController");
        go.AddComponent<SteamVR_TrackedObject>();
        // Parenting under the player camera's parent makes the tracked object share the same
        // parent space as the player's camera.
        go.transform.parent = Player.instance.GetActiveCamera().transform.parent;
        // Device index 3 is only the starting choice; KeypadMultiply and KeypadDivide step through
        // indices at runtime.
        go.GetComponent<SteamVR_TrackedObject>().SetDeviceIndex(3); //Set default controller
        trackedObject = go.GetComponent<SteamVR_TrackedObject>();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Home))
        {
            // The far camera flips and the near camera copies its new state, so Home turns both on
            // or both off together.
            farCam.enabled = !farCam.enabled;        // Switch between near / far camera            
            nearCam.enabled = farCam.enabled;
        }

        if (isTrackingPosition)
        {
            if (useLerpSmooth)
            {                
                // The lerp factor is lerpSmooth * deltaTime: at 4 and 60 fps it is about 0.067, so
                // each frame closes roughly 6.7% of the remaining gap. A factor of 1 or more is
                // clamped by Lerp and snaps straight to the tracker.
                lastTrackedPos = Vector3.Lerp(lastTrackedPos, trackedObject.transform.position, lerpSmooth * Time.deltaTime);
                lastTrackedRot = Quaternion.Lerp(lastTrackedRot, trackedObject.transform.rotation, lerpSmooth * Time.deltaTime);
            }
            else
            {
                lastTrackedPos = trackedObject.transform.position;
                lastTrackedRot = trackedObject.transform.rotation;
            }
        }        

        // This runs every frame even while tracking is paused, so offset edits show immediately.
        // The offset is added in world space and is not turned by the tracked rotation.
        rig.position = lastTrackedPos + offset;
        rig.rotation = lastTrackedRot;

        //Load & save camera settings
        if (Input.GetKeyDown(KeyCode.Keypad2))
        {
            // Holding Keypad0 while pressing Keypad2 saves; Keypad2 alone loads.
            if (Input.GetKey(KeyCode.Keypad0))
            {
                SaveExternalCameraSettings();
                debugText = "Camera settings saved";
            }
            else
            {
                LoadExternalCameraSettings();
                debugText = "Camera settings loaded";
            }
        }

        //Switch controller source
        if (Input.GetKeyDown(KeyCode.KeypadMultiply))
        {
            int id = (int)trackedObject.index;
            id += 1;
            // Stepping forward from 14 wraps to 0.
            if (id >= 15)
            {
                id = 0;
            }
            trackedObject.SetDeviceIndex(id);
            debugText = "Device: " + id;
        } else if (Input.GetKeyDown(KeyCode.KeypadDivide))
        {
            int id = (int)trackedObject.index;
            id -= 1;
            if (id < 0)
            {
                // Stepping back from 0 wraps to 15.
                id = 15;
            }
            trackedObject.SetDeviceIndex(id);
            debugText = "Device: " + id;
        }

        // Holding KeypadPeriod picks fine speeds, all per second of holding: 0.33 instead of 1
        // unit, 3 instead of 50 degrees, and 0.5 instead of 5 for FOV and smoothing.
        float transDelta = Input.GetKey(KeyCode.KeypadPeriod) ? 0.33f : 1f;     //Translation speed
        float rotDelta = Input.GetKey(KeyCode.KeypadPeriod) ? 3f : 50f;            //Rotation speed
        float fovDelta = Input.GetKey(KeyCode.KeypadPeriod) ? 0.50f : 5f;             //Fov speed


        //Reset local offset & Rotation
        if (Input.GetKey(KeyCode.KeypadPlus))
        {
            // GetKey repeats the reset every frame the key is held. It sets this camera's world
            // rotation, not its local one, to identity.
            offset = Vector3.zero;
            transform.rotation = Quaternion.identity;
            debugText = "Local offset & rotation reverted back to default";
        }

        //Keypad Minus - Use LerpSmooth
        if (!Input.GetKey(KeyCode.Keypad0) && Input.GetKeyDown(KeyCode.KeypadMinus))
        {
            // Keypad0 decides what KeypadMinus does: without it smoothing is toggled, with it only
            // the near camera is switched.
            useLerpSmooth = !useLerpSmooth;
            debugText = "Use lerp smooth: " + useLerpSmooth;
        } else if (Input.GetKey(KeyCode.Keypad0) && Input.GetKeyDown(KeyCode.KeypadMinus))
        {
            //Keypad 0 + Keypad Minus - Use near camera
            nearCam.enabled = !nearCam.enabled;
            debugText = "Use near cam: " + nearCam.enabled;
        }

        //**** Field of View / Movement smooth ***
        if (Input.GetKey(KeyCode.Keypad1))
        {
            if (Input.GetKey(KeyCode.Keypad0))
            {
                // With Keypad0 held, Keypad1 and Keypad3 tune lerpSmooth at the FOV speed. Holding
                // for one second at normal speed changes it by 5, for example from 4 to 9.
                lerpSmooth += 1.0f * Time.deltaTime * fovDelta;
                debugText = "Lerp smooth: " + lerpSmooth;
            } else
            {
                // Only the near camera's field of view changes; one second held at normal speed
                // adds 5 degrees.
                nearCam.fieldOfView += (Time.deltaTime) * fovDelta;
                debugText = "FOV: " + nearCam.fieldOfView;
            }
                        
        } else if (Input.GetKey(KeyCode.Keypad3))
        {
            if (Input.GetKey(KeyCode.Keypad0))
            {
                lerpSmooth -= 1.0f * Time.deltaTime * fovDelta;
                debugText = "Lerp smooth: " + lerpSmooth;
            }
            else
            {
                nearCam.fieldOfView -= (Time.deltaTime) * fovDelta;
                debugText = "FOV: " + nearCam.fieldOfView;
            }
        }

        //**** Translation ****
        // Move Camera Up
        if (Input.GetKey(KeyCode.Keypad8))
        {
            if (Input.GetKey(KeyCode.Keypad0))
            {
                // With Keypad0 held, movement keys rotate this camera about its own axes instead
                // of translating. The rig's tracked rotation is untouched because only this child
                // turns.
                transform.Rotate(-transform.right * Time.deltaTime * rotDelta, Space.World);
            }
            else
            {
                // Translation follows this camera's current up, right and forward axes, so after a
                // rotation the same key moves along a different world direction.
                offset += transform.up * Time.deltaTime * transDelta;
            }
            debugText = "Offset: " + offset + "Rot: " + transform.localEulerAngles;
        }
        // Move Camera Down
        if (Input.GetKey(KeyCode.Keypad5))
        {
            if (Input.GetKey(KeyCode.Keypad0))
            {
                transform.Rotate(transform.right * Time.deltaTime * rotDelta, Space.World);
            }
            else
            {
                offset -= transform.up * Time.deltaTime * transDelta;
            }
            debugText = "Offset: " + offset + "Rot: " + transform.localEulerAngles;
        }
        // Move Camera Left
        if (Input.GetKey(KeyCode.Keypad4))
        {
            if (Input.GetKey(KeyCode.Keypad0))
            {
                transform.Rotate(-transform.up * Time.deltaTime * rotDelta, Space.World);
            }
            else
            {
                offset -= transform.right * Time.deltaTime * transDelta;
            }
            debugText = "Offset: " + offset + "Rot: " + transform.localEulerAngles;
        }
        // Move Camera Right
        if (Input.GetKey(KeyCode.Keypad6))
        {
            if (Input.GetKey(KeyCode.Keypad0))
            {
                transform.Rotate(transform.up * Time.deltaTime * rotDelta, Space.World);
            }
            else
            {
                offset += transform.right * Time.deltaTime * transDelta;
            }
            debugText = "Offset: " + offset + "Rot: " + transform.localEulerAngles;
        }
        // Move Camera Forward
        if (Input.GetKey(KeyCode.Keypad7))
        {
            if (Input.GetKey(KeyCode.Keypad0))
            {
                // With Keypad0 held, Keypad7 and Keypad9 roll the camera around its view axis.
                transform.Rotate(transform.forward * Time.deltaTime * rotDelta, Space.World);
            }
            else
            {
                offset += transform.forward * Time.deltaTime * transDelta;
            }
            
            debugText = "Offset: " + offset + "Rot: " + transform.localEulerAngles;
        }
        // Move Camera Backward
        if (Input.GetKey(KeyCode.Keypad9))
        {
            if (Input.GetKey(KeyCode.Keypad0))
            {
                transform.Rotate(-transform.forward * Time.deltaTime * rotDelta, Space.World);
            }
            else
            {
                offset -= transform.forward * Time.deltaTime * transDelta;
            }            
            debugText = "Offset: " + offset + "Rot: " + transform.localEulerAngles;
        }

        // Setting tracking mode
        if (Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            // While paused the cached pose stays frozen. On resume with smoothing on, the rig
            // eases from that frozen pose back to the tracker.
            isTrackingPosition = !isTrackingPosition;
            debugText = "Tracking controller: " + isTrackingPosition;
        }

        //Change far clip plane
        if (Input.GetKey(KeyCode.PageUp))
        {
            // Only the near camera's far plane moves, by 0.5 units per second held, or 3 with
            // KeypadPeriod.
            nearCam.farClipPlane += Time.deltaTime * (Input.GetKey(KeyCode.KeypadPeriod) ? 3f : 0.5f);
        } else if (Input.GetKey(KeyCode.PageDown)) {
            nearCam.farClipPlane -= Time.deltaTime * (Input.GetKey(KeyCode.KeypadPeriod) ? 3f : 0.5f);
        }
    }

    /// <summary>
    /// Runs after every Update, so a message set this frame by Update or SetDebugText is latched
    /// and shown until three seconds after the last frame that set one.
    /// </summary>
    void LateUpdate()
    {
        if (debugText != string.Empty)
        {
            lastDebugText = debugText;
            debugTimer = Time.time + 3;
        }
        debugText = string.Empty;
    }

    /// <summary>
    /// Other scripts can post a status line here; it is latched on the next LateUpdate like keypad
    /// messages.
    /// </summary>
    public void SetDebugText(string s)
    {
        debugText = s;
    }

    void OnGUI()
    {
        if (debugTimer > Time.time)
        {
            // Draws a 500 by 24 pixel box in the top-left corner.
            GUI.Box(new Rect(0, 0, 500, 24), lastDebugText);
        }
    }

    void SaveExternalCameraSettings()
    {
        MegaPrefs.SetFloat("OffsetX", offset.x);
        MegaPrefs.SetFloat("OffsetY", offset.y);
        MegaPrefs.SetFloat("OffsetZ", offset.z);
        // Stores the raw local rotation quaternion components rather than Euler angles. Far-camera
        // state, far clip and smoothing settings are not stored.
        MegaPrefs.SetFloat("RotX", transform.localRotation.x);
        MegaPrefs.SetFloat("RotY", transform.localRotation.y);
        MegaPrefs.SetFloat("RotZ", transform.localRotation.z);
        MegaPrefs.SetFloat("RotW", transform.localRotation.w);
        MegaPrefs.SetFloat("Fov", nearCam.fieldOfView);
        MegaPrefs.Save();
    }

    void LoadExternalCameraSettings()
    {
        offset = new Vector3(MegaPrefs.GetFloat("OffsetX"), MegaPrefs.GetFloat("OffsetY"), MegaPrefs.GetFloat("OffsetZ"));
        // Rebuilds the quaternion from the four components in the same x, y, z, w order they were
        // saved.
        transform.localRotation = new Quaternion(MegaPrefs.GetFloat("RotX"), MegaPrefs.GetFloat("RotY"), MegaPrefs.GetFloat("RotZ"), MegaPrefs.GetFloat("RotW"));
        nearCam.fieldOfView = MegaPrefs.GetFloat("Fov");
    }
}
