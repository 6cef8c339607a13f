/*
 * Controls a two-sided door whose front and back panels each hold a state (open, locked, offline
 * or broken), shown by the panel's emission. The door opens only from a side in the OPEN state.
 * Opening goes through SetOpen, which prepares the attached RoomPortal first; if the portal is not
 * ready, WaitForSyncAndOpen plays a sound loop and waits before the sliding parts animate. Update
 * applies edits to the public states, copies offline or broken to the other side, and closes the
 * door once the player is farther than closeDistance. The open flag and both side states are saved
 * and restored through SaveManager.
 */
using Pathfinding;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Door : MonoBehaviour, IPersistent
{
    public enum State
    {
        OPEN,
        LOCKED,
        OFFLINE,
        BROKEN
    };

    /// <summary>
    /// These public states can be changed from outside. Update compares them with the private
    /// copies below and applies any difference to the panels on the next frame.
    /// </summary>
    public State frontState;
    public State backState;
    private State _frontState;
    private State _backState;
    public MeshRenderer frontPanelRenderer;
    public MeshRenderer backPanelRenderer;

    public Texture panelTopLightEmissionMap;
    public Texture panelMiddleLightEmissionMap;
    public Texture panelBottomLightEmissionMap;

    public Color topLightEmissionColor;
    public Color middleLightEmissionColor;
    public Color bottomLightEmissionColor;

    private RoomPortal roomPortal;
    public AnimateLocalPosition[] animators;
    public float closeDistance = 3.5f; //distance that the door automatically closes itself
    private bool isOpen;
    private bool syncing = false;
    private bool animating = false;
    public string roomSyncSoundLoop = "small_gas_leak";

    private string saveId = null;

    /// <summary>
    /// Fills roomPortal and saveId, which Update, SetOpen and GetUniqueID read, and only then
    /// registers the door with the SaveManager.
    /// </summary>
    public void InitPersistent()
    {
        roomPortal = GetComponent<RoomPortal>();

        //the position of the door for the prefab dictates the ID used
        saveId = "door_"+SaveManager.CreateIDForStaticGameObject(this.gameObject);

        //Tell the save manager to try and load, or save a new persistent state
        Singleton<SaveManager>.instance.AddPersistentObject(this);
    }

    void Start()
    {
        _frontState = frontState;
        _backState = backState;

        // The emission keyword is enabled so that the _EmissionColor and _EmissionMap values set
        // by UpdatePanelLight take effect. Reading .material gives each renderer its own material
        // instance, so the two panels light independently.
        frontPanelRenderer.material.EnableKeyword("_EMISSION");
        backPanelRenderer.material.EnableKeyword("_EMISSION");
        UpdatePanelLight(frontPanelRenderer.material, frontState);
        UpdatePanelLight(backPanelRenderer.material, backState);

        // Only the first animator reports completion, and AnimationDone uses it to hide the portal
        // after the door closes.
        if (animators != null && animators.Length > 0)
			animators[0].SetAnimationDoneDelegate(AnimationDone);
    }

    public bool GetIsOpen()
    {
        return isOpen;
    }

    public string GetUniqueID()
    {
        return saveId;
    }

    public Dictionary<string, string> GetSaveData()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();

        //nothing more is needed
        SaveManager.SavePersistentBool(isOpen, "open", ref data);
        SaveManager.SavePersistentInt((int)frontState, "fs", ref data);
        SaveManager.SavePersistentInt((int)backState, "bs", ref data);

        return data;
    }

    /// <summary>
    /// The states are written straight to the public fields, and Update picks them up on the next
    /// frame. SetOpen without animation snaps the parts into place, and it does nothing when the
    /// saved flag matches the current one, for example a closed save loaded onto a closed door.
    /// </summary>
    public void Load(Dictionary<string, string> data)
    {
        bool o = SaveManager.LoadPersistentBool("open", ref data);
        frontState = (State)SaveManager.LoadPersistentInt("fs", ref data);
        backState = (State)SaveManager.LoadPersistentInt("bs", ref data);

        SetOpen(o, false);
    }

    public MonoBehaviour GetMonoBehaviour()
    {
        return this;
    }

    void Update()
    {
        if (_frontState != frontState)
        {
            SetFrontState(frontState);
            // Offline or broken applies to the whole door, so the other panel copies it; locked
            // and open stay per side.
            if (frontState == State.OFFLINE || frontState == State.BROKEN)
            {
                SetBackState(frontState);
            }
        }
        if (_backState != backState)
        {
            SetBackState(backState);
            if (backState == State.OFFLINE || backState == State.BROKEN)
            {
                SetFrontState(backState);
            }
        }

        // Reopens the portal if the door is open but its portal has been closed, once no animation
        // is pending.
        if (isOpen && roomPortal != null && !roomPortal.IsOpen() && !animating)
        {
            roomPortal.SetOpen(true);
        }

        // Example: with closeDistance at 3.5, a player 3.6 units from the door's pivot makes it
        // close on this frame.
        if (isOpen && (Vector3.Distance(transform.position, Player.instance.transform.position) > closeDistance))
        {
            SetOpen(false);
        }
    }

    /// <summary>
    /// Runs when the first animator finishes in either direction. The portal is hidden only if the
    /// door ended up closed, so the room behind stays visible while the door slides shut.
    /// </summary>
    public void AnimationDone(SimpleAnimator animator)
    {
		// Hide the portal once closed
		if (roomPortal != null && !isOpen)
			roomPortal.SetOpen(false);
    }

    private void SetFrontState(State state)
    {
        frontState = state;
        _frontState = state;
        UpdatePanelLight(frontPanelRenderer.material, state);
    }

    private void SetBackState(State state)
    {
        backState = state;
        _backState = state;
        UpdatePanelLight(backPanelRenderer.material, state);
    }

    public void OpenFront()
    {
        if (frontState == State.OPEN)
        {
            SetOpen(true);
            // Opening from the front also unlocks a locked back, so the player can return that
            // way. The new back state reaches the panel through Update.
            if (backState == State.LOCKED)
            {
                backState = State.OPEN;
            }
        }
        else if (frontState == State.LOCKED || frontState == State.OFFLINE)
        {
            Sound.PlaySound("door_pressure_denied", gameObject);
        }
        else if (frontState == State.BROKEN)
        {
            // A broken panel sparks instead of playing the denied sound.
            Sound.PlaySound("electric_sparks", frontPanelRenderer.gameObject, 0.3f);
        }
    }

    public void OpenBack()
    {
        if (backState == State.OPEN)
        {
            SetOpen(true);
            if (frontState == State.LOCKED)
            {
                frontState = State.OPEN;
            }
        }
        else if (backState == State.LOCKED || backState == State.OFFLINE)
        {
            Sound.PlaySound("door_pressure_denied", gameObject);
        }
        else if (backState == State.BROKEN)
        {
            Sound.PlaySound("electric_sparks", backPanelRenderer.gameObject, 0.3f);
        }
    }

    // This function should be called from Door buttons, etc
    public void SetOpen(bool open, bool animate = true)
    {
        // Ignore changes if syncing
        if (syncing)
            return;

        // Ignore changes if no change of state
        if (open == isOpen)
            return;

        // From here the door counts as animating until AnimateDoor or a snap in this method clears
        // the flag. This stops Update from reopening the portal in the middle of the transition.
        isOpen = open;
        animating = true;

        // Alwayws assume sync is finished by the time we get here
        syncing = false;

        if (isOpen && roomPortal != null)
        {
            // PrepareForOpening is called before IsReady is checked. If the portal is still not
            // ready, the coroutine takes over and this call returns with isOpen already true.
            roomPortal.PrepareForOpening();

            if (!roomPortal.IsReady())
            {
                // Start async operation, and have it finish the others - by the time it's done, we'll be ready
                StartCoroutine(WaitForSyncAndOpen(animate));
            }
            else
            {
                roomPortal.SetOpen(true);

                // Start the door animation
                if (animate)
                {
                    AnimateDoor();
                }
                else
                {
                    // Without animation, just slide door into place
                    foreach (AnimateLocalPosition animator in animators)
                        animator.SetPhase(1);
                    animating = false;
                }
            }
        }
        else
        {
            // Start the door animation
            if (animate)
            {
                AnimateDoor();
            }
            else
            {
                // Without animation, just slide door into place
                foreach (AnimateLocalPosition animator in animators)
                    animator.SetPhase(0);
                animating = false;
            }
        }
    }

    /// <summary>
    /// StartAnimating receives !isOpen, so opening passes false and closing passes true. The lights
    /// are animated only on closing, using the first animator's duration.
    /// </summary>
    private void AnimateDoor()
    {
        foreach (AnimateLocalPosition animator in animators)
            animator.StartAnimating(!isOpen);

        if (isOpen)
        {
            Sound.PlaySound("door_pressure_open", gameObject);
        }
        else
        {
            Sound.PlaySound("door_pressure_close", gameObject);
        }

        // Have the 8-lights animate properly, too
        if (roomPortal != null && animators != null && animators.Length > 0 && !isOpen)
            roomPortal.AnimateLights(isOpen, animators[0].duration);

        // The flag is cleared as soon as the animations start, not when they finish.
        animating = false;
    }

    /// <summary>
    /// While syncing is true, SetOpen ignores every call, including the auto-close from Update, so
    /// the door stays committed to opening until the portal reports ready.
    /// </summary>
    private IEnumerator WaitForSyncAndOpen(bool animate = true)
    {
        syncing = true;

        // Set those linked portals to loading, so that they don't unload when we're loading the linked one
        for (int i = 0; i < roomPortal.linkedRoomPortals.Count; i++)
        {
            roomPortal.front.isLoading = true;
            roomPortal.back.isLoading = true;
        }

        // Play sounds while waiting for sync
        Sound.SoundRef waitingSound = null;
        // A null or empty name skips the waiting sound.
        if (roomSyncSoundLoop != null && roomSyncSoundLoop.Length > 0)
            waitingSound = Sound.PlaySound(roomSyncSoundLoop, gameObject);

        while (!roomPortal.IsReady())
        {
            // This is where we'll play an annoying sound and disallow anything while waiting for the other portals to load
            yield return null;
        }
        
        // The waiting sound fades out over half a second instead of stopping abruptly.
        if (waitingSound != null)
            waitingSound.Fadeout(0.5f);

        syncing = false;
        roomPortal.SetOpen(true);

        // Restore those linked portals back to normal
        for (int i = 0; i < roomPortal.linkedRoomPortals.Count; i++)
        {
            roomPortal.front.isLoading = false;
            roomPortal.back.isLoading = false;
        }

        // Start the door animation
        if (animate)
        {
            AnimateDoor();
        }
        else
        {
            // Without animation, just slide door into place
            foreach (AnimateLocalPosition animator in animators)
                animator.SetPhase(1);
        }
    }

    /// <summary>
    /// Each state lights one band of the panel with its own emission map and color. BROKEN only
    /// blacks out the emission and keeps whichever map was set before.
    /// </summary>
    private void UpdatePanelLight(Material m, State state)
    {
        switch (state)
        {
        case State.OPEN:
            m.SetColor("_EmissionColor", topLightEmissionColor);
            m.SetTexture("_EmissionMap", panelTopLightEmissionMap);
            break;
        case State.LOCKED:
            m.SetColor("_EmissionColor", middleLightEmissionColor);
            m.SetTexture("_EmissionMap", panelMiddleLightEmissionMap);
            break;
        case State.OFFLINE:
            m.SetColor("_EmissionColor", bottomLightEmissionColor);
            m.SetTexture("_EmissionMap", panelBottomLightEmissionMap);
            break;
        case State.BROKEN:
            m.SetColor("_EmissionColor", Color.black);
            break;
        }
    }
}
