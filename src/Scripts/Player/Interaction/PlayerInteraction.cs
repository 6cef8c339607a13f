/*
 * Makes an object something the player can target and use, either through the first-person
 * crosshair and hands or through a native menu cursor. Awake resolves the colliders, registers
 * each one in a static collider-to-interaction map, picks the crosshair icons and builds
 * HighlightObject components. Each frame, LateUpdate decides whether the object is targeted. The
 * next Update reads that flag to ramp highlightPower and to drive native menu input, and then
 * clears the flag. Action plays the sound and sends the message to every callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class PlayerInteraction : DynamicObject, IInteractionHighlight
{
	////////////////////////////////////////////////////////////
	////////////////////// Core Interaction ////////////////////
	////////////////////////////////////////////////////////////
	
	public GameObject[] callbacks;
	public string message;
	[HideInInspector]
	public Crosshair.HandIconType targetIcon;
	[HideInInspector]
	public Crosshair.HandIconType useIcon;
	
	public Crosshair.HandIconType overrideTargetIcon;
	public Crosshair.HandIconType overrideUseIcon;
	
	public bool selectable = true;
	public bool drawHighlight = true;
	public bool highlightChildren = true;
	
	public bool highlightOnlyColliders = false; //for three surfaces' sake.
	public bool forceHighlightSprites = false; //also for three surfaces' sake.
	
	/// <summary>
	/// Object that draws the highlight; if it is unset on the first frame a highlight is needed, it
	/// falls back to this interaction itself.
	/// </summary>
	public IInteractionHighlight highlightClass;
	public Collider[] colliders;
	/// <summary>
	/// Set it to keep an empty colliders array empty instead of having Awake fill it from the
	/// children.
	/// </summary>
	public bool noColliders = false;

	public string interactionSound;
	
	public bool disabled = false;
	public string disabledSound;
	public GameObject disabledCallbackTarget = null;
	public string disabledCallbackMessage = string.Empty; //SetUnavailable in particular

	//This should never be called directly
	private List<HighlightObject> highlighters = new List<HighlightObject>();
	
	//Used to determine whether the player is targeting the object or not.
	protected bool playerTargeting = false;
	
	//Used to determine what kind of feedback should happen when you activate it.
	public bool useNativeInterface = false;

	public bool enableNativeHold = false; //for sliders
	
	public bool usableWhenCarryingItem = false;

	////////////////////////////////////////////////////////////
	/////////////////// Setup and Core Components //////////////
	////////////////////////////////////////////////////////////
	
	public virtual void Awake()
	{
		//This ensures that any 3D objects that can be interacted with are only on the InteractiveObject layer
		bool onDefaultLayer = gameObject.layer == LayerMask.NameToLayer("Default");
		// Objects on any layer other than Default keep their layer; their colliders keep theirs
		// too.
		if(onDefaultLayer)
			gameObject.layer = LayerMask.NameToLayer("InteractiveObject");

		// A null array with a collider on this object resolves to just that collider. A null array
		// with no collider here, or an empty array without noColliders, takes every collider in
		// the hierarchy, including this object's own.
		if(colliders == null && GetComponent<Collider>() != null)
		{
			colliders = new Collider[1];
			colliders[0] = GetComponent<Collider>();
		}
		else if(colliders == null || (colliders.Length == 0 && noColliders == false))
			colliders = gameObject.GetComponentsInChildren<Collider>();

		for(int i = 0; i < colliders.Length; ++i)
		{
			if(colliders[i] == null)
				Debug.LogError("null collider in PlayerInteraction: " + Utils.GetFullPathToObject(gameObject, "."));
			else
			{
				if(onDefaultLayer)
					colliders[i].gameObject.layer = LayerMask.NameToLayer("InteractiveObject");
				
				// Keys are collider instance IDs; the first interaction to register a collider
				// keeps it, and later ones only log a warning.
				if(colliderMappings.ContainsKey(colliders[i].GetInstanceID()))
					Debug.LogWarning("Multiple PlayerInteractions using same collider.\n" +
				    "Collider = " + Utils.GetFullPathToObject(colliders[i].gameObject, ".") + "\n" +
				    "Interaction 1 = " + Utils.GetFullPathToObject(colliderMappings[colliders[i].GetInstanceID()].gameObject, ".") + "(" + colliderMappings[colliders[i].GetInstanceID()].GetType() + ")\n" +
				    "Interaction 2 = " + Utils.GetFullPathToObject(gameObject, ".") + "(" + GetType() + ")");
				else
					colliderMappings[colliders[i].GetInstanceID()] = this;
			}
		}

		// Icons come before highlights, but both only read fields set above, so subclasses
		// overriding either still see the resolved colliders.
		InitializeIcons();
		InitializeHighlights(gameObject);
	}

	/// <summary>
	/// Static and shared by every interaction, so a raycast hit on any collider can be turned back
	/// into its interaction; entries are removed in OnDestroy.
	/// </summary>
	public static Dictionary<int, PlayerInteraction> colliderMappings = new Dictionary<int, PlayerInteraction>();
	public static PlayerInteraction GetInteractionForCollider(Collider c)
	{
		if(colliderMappings.ContainsKey(c.GetInstanceID()))
			return colliderMappings[c.GetInstanceID()];
		return null;
	}

	/// <summary>
	/// The override icons win unless they are none. Native-menu objects then replace both icons
	/// with a dot, because the menu uses its own cursor.
	/// </summary>
	public virtual void InitializeIcons()
	{
		//Ugly icon stuff but I want to avoid Unity's massive GUI hierarchy
		if(overrideTargetIcon != Crosshair.HandIconType.none)
			targetIcon = overrideTargetIcon;
		else
			targetIcon = Crosshair.HandIconType.handOpen;
		
		if(overrideUseIcon != Crosshair.HandIconType.none)
			useIcon = overrideUseIcon;
		else
			useIcon = Crosshair.HandIconType.handClosed;
		
		if(useNativeInterface)
		{
			targetIcon = Crosshair.HandIconType.dot;
			useIcon = Crosshair.HandIconType.dot;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// Stops at the first null collider, so any registrations after it stay in the static map.
		for(int i = 0; i < colliders.Length; ++i)
		{
			if(colliders[i] == null)
			{
				Debug.LogError("null collider in PlayerInteraction: " + this);
				return;
			}

			colliderMappings.Remove(colliders[i].GetInstanceID());
		}
	}
	
	////////////////////////////////////////////////////////////
	////////////////////// Interaction Logic ///////////////////
	////////////////////////////////////////////////////////////

	/// <summary>
	/// Will call SendMessage(message) on every callback object.
	/// Plays interactionSound, if there is one.
	/// </summary>
	public virtual void Action()
	{
		// Needs a non-null callbacks array and selectable; with no callbacks at all, no sound
		// plays either.
		if(callbacks != null && selectable)
		{
			// Native-menu buttons play their sound through the main menu when one exists;
			// everything else uses Sound with the CanPlayInteractionSound hook.
			if(useNativeInterface && Singleton<MainMenu>.GetSelf()!=null)
			{
				Singleton<MainMenu>.instance.PlayButtonSound(this, interactionSound);
			}
			else if(CanPlayInteractionSound() && interactionSound != null && interactionSound.Length > 0)
				Sound.PlaySound(interactionSound, gameObject);
			
			foreach(GameObject go in callbacks)
				go.SendMessage(message, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	/// <summary>
	/// Hook for subclasses to mute the interaction sound; the base version always allows it.
	/// </summary>
	public virtual bool CanPlayInteractionSound()
	{
		return true;
	}
	
	/// <summary>
	/// If there is only one callback and one message, you can set it easily through this instead of
	/// digging through all the arrays that always get initialized.
	/// </summary>
	public void SetupSingleCallback(GameObject go, string message)
	{
		callbacks = new GameObject[1] { go};
		this.message = message;
	}
	
	/// <summary>
	/// Determines whether the player is targeting this object or not. Gets overridden in some cases.
	/// </summary>
	private bool IsTargeting()
	{
		// Native objects only count as targeted when the menu cursor ray hits one of their
		// colliders.
		if(useNativeInterface) //Native menus use the main cursor, so we need to do a different kind of check.
		{
			if(NativeIsTargeting())
				return true;
			else
				return false; //under no circumstances should a native menu use the below logic
		}
		else
		{
			if(Player.instance != null)
			{
                // A NaturalInteraction that is mid-interaction stays targeted even after the
                // player's aim has moved off it.
                if (this is NaturalInteraction)
                {
                    NaturalInteraction ni = (NaturalInteraction)this;
                    if (ni.IsInteracting())
                        return true;
                }

				return this == Player.instance.targetedInteraction;
			}
		}
		return false;
	}

	////////////////////////////////////////////////////////////
	////////////////////// Graphics Logic //////////////////////
	////////////////////////////////////////////////////////////
	
	public virtual void InitializeHighlights(GameObject rootObject)
	{
		// Does nothing in edit mode, since the class also runs there because of ExecuteInEditMode.
		if(!Application.isPlaying)
			return;
		
		// Only builds highlighters when the list is empty, so calling this again only reapplies
		// the colour. If highlightOnlyColliders and highlightChildren are both off, nothing is
		// built.
		if(highlighters.Count <= 0)
		{
			// Collider-only mode highlights each collider's object. UI objects with a
			// RectTransform get a sprite proxy, and objects that already have a HighlightObject
			// are skipped.
			if(highlightOnlyColliders && !forceHighlightSprites)
			{
				for(int i = 0; i < colliders.Length; ++i)
				{
					if(colliders[i].gameObject.GetComponents<HighlightObject>().Length <= 0)
					{
						if(colliders[i].gameObject.GetComponent<RectTransform>() != null)
						{
							CreateSpriteHighlight(colliders[i].gameObject);
						}
						else
						{
							highlighters.Add(colliders[i].gameObject.AddComponent<HighlightObject>());
						}
					}
				}
			}
			else if(highlightChildren == true)
			{
				List<Component> meshFilters = new List<Component>();

				// Search order is MeshFilter, then SkinnedMeshRenderer, then SpriteRenderer;
				// forceHighlightSprites jumps straight to sprites.
				if (!forceHighlightSprites)
				{
					meshFilters = Utils.GetAllComponentsFromHierarchy(transform, typeof(MeshFilter));
				}

				if (meshFilters.Count == 0 && !forceHighlightSprites)
				{
					meshFilters = Utils.GetAllComponentsFromHierarchy(transform, typeof(SkinnedMeshRenderer));
				}
				
				if(meshFilters.Count == 0)
				{
					List<Component> sprites = Utils.GetAllComponentsFromHierarchy(transform, typeof(SpriteRenderer));
					
					if(sprites.Count <= 0)
						Debug.LogError("Couldn't find any sprites from: " + gameObject.name, gameObject);
					
					for(int i = 0; i < sprites.Count; ++i)
					{
						CreateSpriteHighlight(sprites[i].gameObject);
					}
				}
				else
				{
					for(int i = 0; i < meshFilters.Count; ++i)
					{
						// Only objects with a Renderer and no existing HighlightObject get a new
						// one, so shared children aren't highlighted twice.
						if(meshFilters[i].gameObject.GetComponent<HighlightObject>() == null && meshFilters[i].gameObject.GetComponent<Renderer>() != null)
							highlighters.Add(meshFilters[i].gameObject.AddComponent<HighlightObject>());
					}
				}
			}
		}
		
		// Applies a light blue to every highlighter built so far.
		SetHighlightSettings(new Color(0.2f, 0.75f, 1f));
	}
	
	/// <summary>
	/// for sprites only
	/// create a cube that bounds a sprite and attach a highlight script to it.
	/// </summary>
	private void CreateSpriteHighlight(GameObject highlightObject)
	{
		if(highlightObject.GetComponent<HighlightObject>() == null)
		{
			//unessesary, but clean up existing highlighters for this object if they exist - there really is no need to do this though.
			if(highlightObject.transform.FindChild("SpriteHighlight") != null)
			{
				Destroy(highlightObject.transform.FindChild("SpriteHighlight").gameObject);
			}
			
			//create a cube
			GameObject plane = GameObject.CreatePrimitive(PrimitiveType.Cube);
			
			plane.name = "SpriteHighlight";
			plane.transform.parent = highlightObject.transform;
			
			// The cube's own renderer is removed so that the cube itself is not drawn.
			DestroyImmediate(plane.GetComponent<MeshRenderer>());
			DestroyImmediate(plane.GetComponent<MeshCollider>());
			
			if(highlightObject.GetComponent<RectTransform>()) //UI Sprite
			{
				RectTransform rt = highlightObject.GetComponent<RectTransform>();
				plane.transform.position = rt.position;
				plane.transform.localRotation = Quaternion.identity;
				// A UI sprite's size comes from its rect, in the parent's units, with a thin 0.01
				// depth.
				plane.transform.localScale = new Vector3(rt.rect.width, rt.rect.height, 0.01f);
			}
			else //non-UI Sprite
			{
				plane.transform.position = highlightObject.transform.position;
				plane.transform.localRotation = Quaternion.identity;
				plane.transform.localScale = new Vector3(highlightObject.transform.localScale.x, highlightObject.transform.localScale.y, highlightObject.transform.localScale.z);
			}

			HighlightObject plHO = plane.AddComponent<HighlightObject>();
			
			if(highlightObject.GetComponent<SpriteRenderer>() != null)
			{
				// The sprite's texture is handed to the highlighter so the outline can follow the
				// sprite's shape.
				plHO.mainTexture = highlightObject.GetComponent<SpriteRenderer>().sprite.texture;
			}
			else
			{
				Debug.LogError("Sprite highlight couldn't get a texture.", plHO);
			}
			
			highlighters.Add(plHO);
		}
	}

	public void SetHighlightSettings(Color c)
	{
		foreach(HighlightObject obj in highlighters)
		{
			obj.color = c;
		}
	}

	/// <summary>
	/// Turns highlights on or off directly, whatever the targeting state is.
	/// </summary>
	public void ForceDrawHighlight(bool enableDraw = true)
	{
		for(int i = 0; i < highlighters.Count; ++i)
		{
			if(enableDraw == true)
				highlighters[i].AddHighlight();
			else
				highlighters[i].RemoveHighlight();
		}
	}

	/// <summary>
	/// highlightPower is not read here; highlighters are simply on or off, depending on
	/// IsBeingTargeted.
	/// </summary>
	public virtual void DrawHighlight(float highlightPower)
	{
		if(IsBeingTargeted())
		{
			for(int i = 0; i < highlighters.Count; ++i)
				highlighters[i].AddHighlight();
		}
		else
		{
			for(int i = 0; i < highlighters.Count; ++i)
				highlighters[i].RemoveHighlight();
		}
	}

	////////////////////////////////////////////////////////////
	////////////////////// Update //////////////////////////////
	////////////////////////////////////////////////////////////

	//Uses the playerTargeting bool to determine what should be changed in Update.
	//Prevents us from getting Update multiple times & having to check for changes every frame
	protected float highlightPower = 0f;
	private float prevHighlightPower = 0f;

	protected virtual void Update()
	{
		if(useNativeInterface)
			NativeUpdate();
		
		prevHighlightPower = highlightPower;
		// Ramps up at 10 per second while targeted and down at 1.35 per second otherwise. At 60
		// fps that is about +0.167 per frame, so full strength in 0.1 s, and a fade from 1 to 0
		// takes about 0.74 s.
		highlightPower += (playerTargeting ? 10f : -1.35f) * Time.deltaTime;
		highlightPower = Mathf.Clamp01(highlightPower);
		
		// The highlight sound plays only on the frame power leaves zero, and not in the first half
		// second after the level loads.
		if(prevHighlightPower == 0f && highlightPower > 0f && highlightSound != null && highlightSound.Length > 0 && Time.timeSinceLevelLoad > 0.5f)
			Sound.PlaySound(highlightSound, gameObject);
		
		if(useNativeInterface && native.tooltipTextbox != null && playerTargeting)
		{
			native.tooltipTextbox.text = native.tooltipText;
		}
		
		// Cleared here so the object counts as untargeted unless LateUpdate sets the flag again
		// this frame.
		playerTargeting = false;
		// Key focus is restored every frame; mouse targeting in LateUpdate can then take focus for
		// that frame.
		MenuNavigation.focus = MenuNavigation.keyFocus;
	}

	public string highlightSound;
	
	public bool IsBeingTargeted()
	{
		return playerTargeting;
	}
	
	protected virtual void LateUpdate()
	{
		UpdateHighlight();
	}
	
	private void UpdateHighlight(){
		//Update all highlights on all interactions
		if(drawHighlight)
		{
			// Targeting is only recomputed while selectable and a player exists; otherwise the
			// flag keeps the value Update cleared.
			if(selectable && Player.instance != null)
				playerTargeting = IsPlayerTargeting();

			
			if(playerTargeting)
			{
				if(useNativeInterface)
				{
					MenuNavigation.focus = this;
					
					//reset key focus because mouse takes precedent
					if(MenuNavigation.keyFocus != this)
						MenuNavigation.keyFocus = null;
				}
				else
				{
					Crosshair.ShouldShowThisFrame();
					
					if (Player.instance.IsInteracting())
						Crosshair.SetHandIconType(useIcon);
					else
						Crosshair.SetHandIconType(targetIcon);
				}
			}
			else if(Player.instance != null && Player.instance.GetCarriedObject() != transform.gameObject && !usableWhenCarryingItem)
				highlightPower = 0f;

			// Also runs on the first frame after power reaches zero, so DrawHighlight can remove
			// the highlight.
			if(highlightPower > 0f || prevHighlightPower > 0f)
			{
				if(highlightClass == null)
					highlightClass = GetHighlight();

				highlightClass.DrawHighlight(highlightPower);
			}
		}
	}
	
	////////////////////////////////////////////////////////////
	////////////////////// Auxillary ///////////////////////////
	////////////////////////////////////////////////////////////
	
	protected bool IsPlayerTargeting()
	{
		if(!Application.isPlaying)
			return false;

		// Without hand control, native objects count when they hold keyboard focus. Other objects
		// need the aim, and carrying an object blocks them unless usableWhenCarryingItem is set or
		// the object is native.
		if(Player.instance.GetHandControlMode() == FirstPersonCharacter.HandControlMode.none)
			return (useNativeInterface && MenuNavigation.keyFocus == this) || (IsTargeting() && (usableWhenCarryingItem || useNativeInterface || !Player.instance.IsCarryingObject()));
		else if(Player.instance.rightHand.IsTargeting(this))
			return true;
		else if(Player.instance.leftHand.IsTargeting(this))
			return true;

		return false;
	}	
	/// <summary>
	/// Always this object, which is the fallback used when highlightClass is unset.
	/// </summary>
	private IInteractionHighlight GetHighlight()
	{
		return this;
	}
	
	////////////////////////////////////////////////////////////
	////////////////////// NATIVE //////////////////////////////
	////////////////////////////////////////////////////////////
	
	public bool NativeIsTargeting()
	{
		Camera eyecam = Player.instance.GetActiveCamera();

		//Get the screen using the mouse/cursor
		Ray r = new Ray();
		
		// Outside screen-camera mode the ray comes from Cursor3D; in screen-camera mode it is cast
		// through the mouse position.
		if(Player.instance.GetCameraMode() != Player.CameraMode.SCREEN_CAMERA)
		{
			r = Singleton<Cursor3D>.instance.GetCursorRay(); //use this one for tobii and oculus
		}
		else
		{
			r = eyecam.ScreenPointToRay(Input.mousePosition);
		}
		
		//Check if any colliders in this object cover the cursor
		foreach(Collider c in colliders)
		{
			RaycastHit hit;
		
			// Only hits within 100 units count.
			if(c.Raycast(r, out hit, 100f))
				return true;
		}
		return false;
	}
	
	private void NativeUpdate()
	{
		// Native input is only read when there is no hand control, a menu is showing and the
		// object was targeted last frame.
		if(Player.instance.GetHandControlMode() != FirstPersonCharacter.HandControlMode.none)
			return;

		if(!Singleton<MainMenu>.instance.IsAnyMenuShowing())
			return;

		if(!playerTargeting)
			return;
		
		if(MenuNavigation.GetMenuAcceptButtonDown())
		{
			if(playerTargeting)
				Action();
		}
		
		bool up, down, left, right;
		bool interact = MenuNavigation.GetNavigation(out up, out down, out left, out right, enableNativeHold);
		
		// While focused, a native NaturalInteraction starts interacting and interacts whenever
		// navigation input reports interact.
		if(this is NaturalInteraction)
		{
			if(NativeFocus())
			{
				Player.instance.StartNaturalInteraction((NaturalInteraction)this);
				if(interact)
					((NaturalInteraction)this).Interact();
			}
		}
		
		// A trigger key lets a direction press activate the object while it or its parent
		// interaction has focus.
		if(native.triggerKey != NativeTriggerKey.None)
		{
			if(((native.triggerKey == NativeTriggerKey.Up && up) ||
				(native.triggerKey == NativeTriggerKey.Down && down) ||
				(native.triggerKey == NativeTriggerKey.Left && left) ||
				(native.triggerKey == NativeTriggerKey.Right && right)))
			{
				if(NativeFocus())
					Action();
			}
		}
	}
	
	/// <summary>
	/// Per-object settings for the native menu; the tooltip text is copied to the tooltip box while
	/// the object is targeted.
	/// </summary>
	[Serializable]
	public class Native
	{
		//basically order you press keys to get through a menu. we navigate around using priorities.
		public bool isDefaultFocus = false;

		public int priority = 0;
		
		public PlayerInteraction naviNextUp;
		public PlayerInteraction naviNextDown;
		public PlayerInteraction naviNextLeft; //NOT IMPLEMENTED
		public PlayerInteraction naviNextRight; //NOT IMPLEMENTED
		
		public NativeTriggerKey triggerKey;
		public bool triggerWhenFocused;
		
		public Text tooltipTextbox;
		[Multiline]
		public string tooltipText;
	}
	
	public Native native;
	
	public enum NativeTriggerKey
	{
		None,
		Up,
		Down,
		Left,
		Right,
	}
	
	PlayerInteraction nativePi = null;
	
	/// <summary>
	/// The parent interaction is looked up lazily from transform.parent and cached. If none is
	/// found, the lookup runs again on each call.
	/// </summary>
	protected bool NativeFocus()
	{
		if(nativePi == null)
			nativePi = Utils.GetComponentFromParent<PlayerInteraction>(transform.parent);

		return playerTargeting || (nativePi != null && MenuNavigation.keyFocus == nativePi);
	}
	
	/// <summary>
	/// Native objects with triggerWhenFocused act as soon as they receive focus.
	/// </summary>
	public void GotFocus()
	{
		if(useNativeInterface && native.triggerWhenFocused)
			Action();
	}
}
