using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A button or lever whose pose is a 0..1 blend between origTransform and targetTransform. Levers
/// persist that value.
/// </summary>
public class GeneralInteraction : NaturalInteraction, IPersistent
{
    private string saveId;

    public enum ActionType
    {
        Button,
        LeverHorizontal,
        LeverVertical,
        LeverBoth
    }

    public enum TransitionType
    {
        Once,
        PingPong
    }

    [System.Serializable]
    public class InteractionTransform
    {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 worldPosition;
        public Quaternion worldRotation;

        public Vector3 startPos;
        public Quaternion startRot;

        /// <summary>
        /// Only the pose fields are blended; startPos and startRot stay at their defaults.
        /// </summary>
        public static InteractionTransform LerpTransform(InteractionTransform a, InteractionTransform b, float v)
        {
            InteractionTransform i = new InteractionTransform();
            i.position = Vector3.Lerp(a.position, b.position, v);
            i.rotation = Quaternion.Slerp(a.rotation, b.rotation, v);
            i.worldPosition = Vector3.Lerp(a.worldPosition, b.worldPosition, v);
            i.worldRotation = Quaternion.Slerp(a.worldRotation, b.worldRotation, v);

            return i;
        }
    }

    /// <summary>
    /// What type of button or lever it should act as
    /// </summary>
    public ActionType actionType;
    public float speed = 0.1f;
    public float handSpeed = 2f;
    public float leverLenght = 0f;
    public float rigidbodyClampSpeed;

    /// <summary>
    /// Invert horizontal input from the player, this will change which way the lever is pulled and which way it rotates
    /// </summary>
    public bool invertXInput;
    /// <summary>
    /// Invert vertical input from the player, this will change which way the lever is pulled and which way it rotates
    /// </summary>
    public bool invertYInput;

    /// <summary>
    /// If true, pulling the lever will be relative to the camera. This means that back will always be against the player etc
    /// </summary>
    public bool lookDirectionRelativeInteraction;

    /// <summary>
    /// The vector to use as an x-axis giving relative interaction. When the lever is at this vector to the player, pull left will be considered pushing the lever towards the positive relative x-axis
    /// </summary>
    public Vector3 relativeLocalDirectionX = Vector3.up;
    /// <summary>
    /// The vector to use as a y-axis giving relative interaction. When the lever is at this z vector to the player, pull left will be considered pushing the lever towards the positive relative x-axis
    /// Indicatively, the normal of the wall behind a wall mounted lever counts as the relative y-axis.
    /// </summary>
    public Vector3 relativeLocalDirectionY = Vector3.forward;

    public InteractionTransform origTransform = null;
    public InteractionTransform targetTransform = null;

    /// <summary>
    /// If true, the lever is currently in its original transform
    /// </summary>
    private bool atOriginalTransform = true;

    /// <summary>
    /// Start position for the lever/button
    /// </summary>
    [Range(0f, 1f)]
    public float initialPos;
    /// <summary>
    /// Time in seconds between the two positions
    /// </summary>
    public float transitionTime = 1f;
    /// <summary>
    /// The type of button or lever
    /// </summary>
    public TransitionType transitionType;

    /// <summary>
    /// The current animation value of the button/lever
    /// </summary>
    private float cumulativeValue = 0f;

    /// <summary>
    /// The minimum value the lever can be set to given input
    /// </summary>
	public float minValue = 0f;
    /// <summary>
    /// The maximum value the lever can be set to given input
    /// </summary>
    public float maxValue = 1f;

    /// <summary>
    /// If true, the lever is animating
    /// </summary>
    private bool animating;
    /// <summary>
    /// If true, the lever is currently heading from origTransform to targetTransform
    /// </summary>
    private bool animateToTarget = true;

    /// <summary>
    /// Sound to play for small movements
    /// </summary>
    public string smallMovementSound;
    /// <summary>
    /// A movement speed that, when surpassed, will change the lever sound to bigMovementSound
    /// </summary>
    public float smallMovementSoundLimit = 0.1f;
    /// <summary>
    /// Sound to play for big movements
    /// </summary>
    public string bigMovementSound;
    /// <summary>
    /// A movement speed that must be surpassed for the bigMovementSound to play
    /// </summary>
    public float bigMovementSoundLimit = 1.5f;
    /// <summary>
    /// Sound to play when this lever is at minimum
    /// </summary>
    public string atMinimumSound;
    /// <summary>
    /// Sound to play when this lever is at maximum
    /// </summary>
    public string atMaximumSound;
    /// <summary>
    /// The currently playing lever movement sound
    /// </summary>
    private Sound.SoundRef movementSound;

    /// <summary>
    /// If true, the LerpTransform method is applied in FixedUpdate instead of Update
    /// </summary>
    private bool useFixedUpdate;

    /// <summary>
    /// The rigidbody that the lever moves, if null, no rigidbody is moved.
    /// </summary>
    public Rigidbody targetRigidbody;
    /// <summary>
    /// If true, the button can be pushed without interaction, with a force
    /// </summary>
    public bool pushable;
    public float minForce = 1f;
    public float pushForce = 0.2f;
    private float pushTarget;
    private float pushSpeed;
    private bool isPushing;

    private float prevCumulative = -100f;

    private float startInteractionValue = 0f;

    /// <summary>
    /// Original and Target world positions used as ground truth in VR interactions.
    /// </summary>
    private Vector3 ot, tt;
    public bool overrideVRTarget;
    public Vector3 vrTarget;

    private Vector3 startPos;
    private Quaternion startRot;
    public string GetUniqueID()
    {
        return saveId;
    }

    public Dictionary<string, string> GetSaveData()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        // Buttons persist nothing; only levers store their 0..1 value.
        if (actionType != ActionType.Button)
            SaveManager.SavePersistentFloat(this.GetCompletionPercentage(), "CompletionPercentage", ref data);
        return data;
    }

    public void Load(Dictionary<string, string> data)
    {
        if (actionType != ActionType.Button)
        {
            float amt = SaveManager.LoadPersistentFloat("CompletionPercentage", ref data);
            // initialPos is also set so that a Start running after Load applies the loaded value
            // instead of overwriting it.
            initialPos = amt;
            SetValue(amt);
        }
    }

    public MonoBehaviour GetMonoBehaviour()
    {
        return this;
    }

    public void InitPersistent()
    {
        if (Application.isPlaying && Singleton<SaveManager>.instance != null)
        {
            // Only objects under a Room are saved, with an id derived from the object's place in
            // the scene.
            if (GetComponentInParent<Room>() != null)
            {
                saveId = "generalinteraction_" + SaveManager.CreateIDForStaticGameObject(gameObject);
                if (!Singleton<SaveManager>.instance.AddPersistentObject(this))
                    Debug.LogError("Failed to enable saving for: " + Utils.GetFullPathToObject(gameObject, "."));
            }
        }
    }

    public override void Awake()
    {
        base.Awake();
    }
    // Use this for initialization
    protected override void Start()
    {
        base.Start();

        if (origTransform == null)
            origTransform = GetButtonTransform(transform);

        if (actionType == ActionType.Button)
        {
            SetupSingleCallback(gameObject, "UserButtonAction");
        }
        else if (useNativeInterface)
        {
            enableNativeHold = true;
        }

        if (targetRigidbody == null)
            targetRigidbody = GetComponent<Rigidbody>();
        // With a rigidbody, the pose is driven through MovePosition and MoveRotation, and drag
        // updates are applied in FixedUpdate instead of UpdateMovement.
        useFixedUpdate = targetRigidbody != null;

        if (Application.isPlaying)
        {
            // Start clamps to minValue..maxValue, while SetValue and dragging clamp to 0..1.
            cumulativeValue = Mathf.Clamp(initialPos, minValue, maxValue);
            InteractionTransform setTo = InteractionTransform.LerpTransform(origTransform, targetTransform, cumulativeValue);

            SetTransform(setTo);

            MeshFilter mf = GetComponent<MeshFilter>();
            if (mf == null)
                mf = GetComponentInChildren<MeshFilter>();

            // A MeshFilter must exist on this object or one of its children.
            Vector3 farestVertex = FarestLocalVertexTo(Vector3.zero, mf.mesh);
            if (overrideVRTarget)
            {
                // vrTarget is a world-space offset from the starting position.
                ot = transform.position;
                tt = transform.position + vrTarget;
            }
            else
            {
                // ot and tt are the world positions of the farthest mesh vertex at the two end
                // poses. The segment between them is the drag direction for hand interaction. This
                // requires a parent transform.
                ot =  transform.parent.TransformPoint(origTransform.position) + origTransform.rotation * transform.parent.rotation * farestVertex;
                tt = transform.parent.TransformPoint(targetTransform.position) + targetTransform.rotation * transform.parent.rotation * farestVertex;
            }
            Debug.DrawLine(transform.position, transform.position + farestVertex, Color.green, 1000000f);
            Debug.DrawLine(ot, tt, Color.blue, 1000000f);
        }
    }

    /// <summary>
    /// Returns the vertex in mesh local space that lies farthest from point. It returns
    /// Vector3.zero when the mesh has no vertices or every vertex lies on point.
    /// </summary>
    public Vector3 FarestLocalVertexTo(Vector3 point, Mesh mesh)
    {
        float t = 0;
        Vector3 ret = Vector3.zero;
        foreach (Vector3 v in mesh.vertices)
        {
            float dist = Vector3.Distance(point, v);
            if (dist > t)
            {
                Debug.DrawLine(transform.TransformPoint(point), transform.TransformPoint(v), Color.magenta, 1000000f);
                t = dist;
                ret = v;
            }
        }
        return ret;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        SaveManager.RemovePersistentObject(this);
    }

    public override void InitializeIcons()
    {
        if (overrideTargetIcon != Crosshair.HandIconType.normal)
            targetIcon = overrideTargetIcon;
        else if (actionType == ActionType.Button)
            targetIcon = Crosshair.HandIconType.fingerOpen;
        else
            targetIcon = Crosshair.HandIconType.handOpen;

        if (overrideUseIcon != Crosshair.HandIconType.normal)
            useIcon = overrideUseIcon;
        else if (actionType == ActionType.Button)
            useIcon = Crosshair.HandIconType.fingerClosed;
        else
            useIcon = Crosshair.HandIconType.handClosed;
    }

    /// <summary>
    /// Called when user interacts with the lever/button
    /// </summary>
    void UserButtonAction()
    {
        if (!selectable)
            return;

        ButtonAction();
    }

    /// <summary>
    /// Button is pressed or lever is used
    /// </summary>
    /// <param name="omitTriggers">If true, the trigger parameter is ignored</param>
    /// <param name="interruptAnimation">If true, the button will be pressed, even when it is currently animating</param>
    public void ButtonAction(bool omitTriggers = false, bool interruptAnimation = false)
    {
        if (animating && !interruptAnimation)
            return;

        if (Singleton<Vibration>.instance != null)
            Singleton<Vibration>.instance.Vibrate(0, 0.1f, 0.1f);

        if (targetTransform != null)
        {
            StartAnimate();
            // The flag is toggled after StartAnimate has read it. It starts true, so the first
            // press heads to targetTransform and IsPressed then returns true.
            animateToTarget = !animateToTarget;
        }

        // A press always fires the Maximum trigger, whichever direction the button moves.
        if (!omitTriggers && this.trigger != Trigger.Never)
        {
            FireTrigger(Trigger.Maximum);
        }
    }

    /// <summary>
    /// Starts the animation
    /// </summary>
    void StartAnimate()
    {
        // PingPong always heads to targetTransform, and Animate brings it back to the starting
        // pose.
        var to = animateToTarget || transitionType == TransitionType.PingPong ? targetTransform : origTransform;
        if (gameObject.activeInHierarchy)
        {
            // StopCoroutine by name only stops coroutines started by name, so both calls must keep
            // using the string form. This keeps a single animation running at a time.
            StopCoroutine("Animate");
            StartCoroutine("Animate", to);
        }
        else 
        {
            // An inactive object cannot run coroutines, so the final pose is set directly.
            SetToTarget(to);
        }

        // With PingPong the button always ends where it started, so it counts as at its original
        // transform.
        atOriginalTransform = transitionType == TransitionType.PingPong || !animateToTarget;
    }

    public override float GetCompletionPercentage()
    {
        return cumulativeValue;
    }

    public override bool StartInteraction(Hand interactHand)
    {
        if (!base.StartInteraction(interactHand))
            return false;
        // The hand drag is measured from this value.
        startInteractionValue = cumulativeValue;

        if (actionType == ActionType.Button)
            return true;

        if (!useNativeInterface)
            Singleton<Vibration>.instance.Vibrate(0, 0.1f, 0.1f);
        SetPlayerCameraMovement(false);

        return true;
    }

    public override void StopInteraction()
    {
        base.StopInteraction();
        if (actionType == ActionType.Button)
            return;

        if (!useNativeInterface)
            Singleton<Vibration>.instance.Vibrate(0, 0.1f, 0.1f);
        // Camera movement is restored only when the game is running and not paused.
        if (!Singleton<MainMenu>.instance.isPaused && Singleton<MainMenu>.instance.isInGame)
            SetPlayerCameraMovement(true);
    }

    public override void Interact()
    {
        base.Interact();
        if (actionType == ActionType.Button)
            return;

        UpdateMovement();
    }

    private float GetDotToPlayer(Vector3 relativePlane)
    {
        Vector3 dirToPlayer = Player.instance.transform.position - transform.position;
        return Vector3.Dot(dirToPlayer, relativePlane);
    }

    public void UpdateMovement()
    {

        if (stopped)
            return;

        if (hand != null)
        {
            Vector3 dir = tt - ot;
            Debug.DrawLine(ot, tt, Color.blue);
            Debug.DrawLine(startInteractionPos, hand.transform.position, Color.cyan);
            Debug.DrawLine(hand.transform.position, hand.transform.position + dir, Color.green);

            float dist = Vector3.Distance(startInteractionPos, hand.transform.position);
            dist *= handSpeed;

            // Only the sign comes from the dot product with the lever axis. The size is the full
            // hand displacement, so sideways motion also moves the lever. Example: a hand 0.1 away
            // from where it started, moving along dir, with handSpeed 2, gives
            // startInteractionValue + 0.2.
            float val = Vector3.Dot(dir, hand.transform.position - startInteractionPos);
            float test = startInteractionValue + dist * (val > 0f ? 1f : -1f);
            // The hand path clamps to 0..1 only; minValue and maxValue are not applied here.
            test = Mathf.Clamp01(test);
            cumulativeValue = test;
        }
        else
        {
            // Controller axes count double. Each axis is then limited to -2..2.
            float inputX = Input.GetAxis("Mouse X") + cInput.GetAxis("Interact X") * 2f;
            float inputY = Input.GetAxis("Mouse Y") + cInput.GetAxis("Interact Y") * 2f;

            inputX = Mathf.Clamp(inputX, -2, 2);
            inputY = Mathf.Clamp(inputY, -2, 2);

            if (lookDirectionRelativeInteraction)
            {
                // Input is flipped when the player stands on the positive side of the axis, so
                // pulls stay relative to the viewer.
                if (GetDotToPlayer(transform.TransformDirection(relativeLocalDirectionX)) > 0)
                {
                    inputX *= -1f;
                }
                if (GetDotToPlayer(transform.TransformDirection(relativeLocalDirectionY)) > 0)
                {
                    inputY *= -1f;
                }
            }
            if (useNativeInterface && IsPlayerTargeting())
            {
                bool left, right, down, up;
                bool navigate = MenuNavigation.GetNavigation(out up, out down, out left, out right, enableNativeHold);
                if (navigate)
                {
                    inputX += right ? Time.deltaTime * 1f : 0f;
                    inputX -= left ? Time.deltaTime * 1f : 0f;
                }
            }
            if (invertXInput)
                inputX = -inputX;
            if (invertYInput)
                inputY = -inputY;

            // LeverBoth sums the two axes, so diagonal input moves it fastest.
            float inputRot = actionType == ActionType.LeverBoth ? (inputX + inputY) : (actionType == ActionType.LeverHorizontal ? inputX : inputY); ;

            // This local shadows the prevCumulative field. The field only tracks what FixedUpdate
            // has last applied.
            float prevCumulative = cumulativeValue;
            // Screen camera mode scales movement to 0.3. Example: inputRot 1 with speed 0.1 moves
            // 0.1 per call, or 0.03 in that mode.
            float newVal = Mathf.Clamp01(cumulativeValue + inputRot * speed * (Player.instance.GetCameraMode() == Player.CameraMode.SCREEN_CAMERA ? 0.3f : 1f));

            // Only apply value adjusting if the new value will differ cumulative away off the bounds.
            // This is to filter "false" sounds being played, when player tries to fetch value beyond the bounds.
            if (newVal >= minValue || newVal > cumulativeValue)
            {
                if (newVal <= maxValue || newVal < cumulativeValue)
                {
                    cumulativeValue = newVal;
                }

            }
                // Handle sounds
                if (prevCumulative > 0f && cumulativeValue == 0f && atMinimumSound != null && atMinimumSound.Length > 0)
                {
                    if (movementSound != null && movementSound.IsPlaying())
                        movementSound.Stop();
                    Sound.PlaySound(atMinimumSound, gameObject, 1f);
                }
                else if (prevCumulative < 1f && cumulativeValue == 1f && atMaximumSound != null && atMaximumSound.Length > 0)
                {
                    if (movementSound != null && movementSound.IsPlaying())
                        movementSound.Stop();
                    Sound.PlaySound(atMaximumSound, gameObject, 1f);
                }
                else if (movementSound == null || !movementSound.IsPlaying())
                {
                    if (cumulativeValue > 0f && cumulativeValue < 1f)
                    {
                        if ((Mathf.Abs(inputRot) > bigMovementSoundLimit) && bigMovementSound != null && bigMovementSound.Length > 0)
                        {
                            movementSound = Sound.PlaySound(bigMovementSound, gameObject, 1f);
                        }
                        else if ((Mathf.Abs(inputRot) > smallMovementSoundLimit) && smallMovementSound != null && smallMovementSound.Length > 0)
                        {
                            movementSound = Sound.PlaySound(smallMovementSound, gameObject, 1f);
                        }
                    }
                }
            
        }


        float cum = cumulativeValue;
        // With a rigidbody, FixedUpdate applies this value on the next physics step.
        if (!useFixedUpdate)
        {
            InteractionTransform setTo = InteractionTransform.LerpTransform(origTransform, targetTransform, cumulativeValue);
            SetTransform(setTo);
        }

        // Triggers fire on every call while the value sits at a bound, not only on the call that
        // reaches it.
        if (cum <= 0f)
        {
            // Zero always means first element, you can't be less than 0%
            if (trigger == Trigger.MinAndMax || trigger == Trigger.Minimum)
            {
                FireTrigger(Trigger.Minimum);
            }
        }
        else if (cum >= 1f)
        {
            if (trigger == Trigger.MinAndMax || trigger == Trigger.Maximum || trigger == Trigger.StopAndMax)
            {
                FireTrigger(Trigger.Maximum);
            }
        }

        if (trigger == Trigger.Always)
        {
            FireTrigger(Trigger.Always);
        }
    }

    protected override void Update()
    {
        base.Update();

        if (isPushing)
        {
            if (Mathf.Abs(cumulativeValue - pushTarget) < 0.01f || IsInteracting())
            {
                isPushing = false;
            }
            else
            {
                // Each frame closes the fraction pushSpeed * deltaTime of the remaining gap.
                // Example: a gap of 0.2 with pushSpeed 1 and deltaTime 0.02 moves 0.004. Pushing
                // stops within 0.01 of the target or when the player takes hold.
                cumulativeValue += (pushTarget - cumulativeValue) * pushSpeed * Time.deltaTime;
                SetValue(cumulativeValue);
            }
        }
    }

    void FixedUpdate()
    {
        if (!useFixedUpdate)
            return;

        // The field starts at -100, outside 0..1, so the first FixedUpdate always applies the
        // pose.
        if (cumulativeValue != prevCumulative)
        {
            var setTo = InteractionTransform.LerpTransform(origTransform, targetTransform, cumulativeValue);
            SetTransform(setTo);
            prevCumulative = cumulativeValue;
        }
    }
    public void SetValue(float value)
    {
        value = Mathf.Clamp01(value);
        cumulativeValue = value;
        InteractionTransform setTo = InteractionTransform.LerpTransform(origTransform, targetTransform, cumulativeValue);
        SetTransform(setTo);
    }

    public static InteractionTransform GetButtonTransform(Transform t)
    {
        InteractionTransform bt = new InteractionTransform();
        bt.position = t.localPosition;
        bt.rotation = t.localRotation;

        bt.worldPosition = t.position;
        bt.worldRotation = t.rotation;

        return bt;
    }

    public void SetTransform(InteractionTransform bt)
    {
        // A rigidbody is moved with the world pose, and a plain transform with the local pose.
        // Outside play mode the rigidbody's transform is written directly.
        if (targetRigidbody != null)
        {
            if (Application.isPlaying)
            {
                targetRigidbody.MovePosition(bt.worldPosition);
                targetRigidbody.MoveRotation(bt.worldRotation);
            }
            else
            {
                transform.position = bt.worldPosition;
                transform.rotation = bt.worldRotation;
            }
        }
        else
        {
            transform.localPosition = bt.position;
            transform.localRotation = bt.rotation;
        }
    }

    public bool IsAtOriginalTransform()
    {
        return atOriginalTransform;
    }

    IEnumerator Animate(InteractionTransform target)
    {
        animating = true;
        // The animation starts from the current pose rather than origTransform, so an interrupted
        // press continues from wherever it stopped.
        InteractionTransform original = GetButtonTransform(transform);

        float t = 0f;
        while (t < transitionTime)
        {
            t += Time.deltaTime;
            // For Once, v rises linearly and can overshoot 1 slightly on the last step; the
            // SetTransform after the loop snaps it to the target. For PingPong, v follows a sine
            // from 0 up to 1 and back to 0. Example: with transitionTime 1, v is 1 at t = 0.5.
            var v = transitionType == TransitionType.Once ? t / transitionTime : Mathf.Sin(t / transitionTime * Mathf.PI);
            var state = InteractionTransform.LerpTransform(original, target, v);
            SetTransform(state);
            // With a rigidbody, each step waits for the physics step so MovePosition and
            // MoveRotation are applied once per step.
            yield return (useFixedUpdate ? new WaitForFixedUpdate() : null);
        }

        if (transitionType == TransitionType.Once)
        {
            SetTransform(target);
        }
        else if (transitionType == TransitionType.PingPong)
        {
            SetTransform(original);
        }
        animating = false;
    }

    private void SetToTarget(InteractionTransform target)
    {
        if (transitionType == TransitionType.Once)
        {
            SetTransform(target);
        }
        else if (transitionType == TransitionType.PingPong)
        {
            // A round trip ends where it began, so PingPong simply keeps the current pose.
            SetTransform(GetButtonTransform(transform));
        }
    }

    public override bool CanPlayInteractionSound()
    {
        return !animating;
    }

    /// <summary>
    /// If true, the button is pressed
    /// </summary>
    /// <returns></returns>
    public bool IsPressed()
    {
        return !animateToTarget;
    }

    /// <summary>
    /// Pushes the button
    /// </summary>
    public void Push(float force)
    {
        if (!pushable)
            return;

        // A push always lowers the value by pushForce. The force only sets the approach speed,
        // which is at least minForce.
        pushTarget = Mathf.Clamp01(cumulativeValue - pushForce);
        pushSpeed = Mathf.Max(force, minForce);
        isPushing = true;
    }
}
