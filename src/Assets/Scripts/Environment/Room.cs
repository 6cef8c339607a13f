using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DynamicShadowProjector;
using System.Linq;
using System;
using LUAScriptEngine;

public class Room : MonoBehaviour
{
	/// <summary>
	/// The values are powers of two so flags can be combined.
	/// </summary>
	public enum StateFlags
	{
		None = 0,
		Terrain = 1,
		Skylight = 2,
		VolumeFog = 4
	}

	public List<RoomPortal> connectedPortals;

	private List<RoomBehaviour> roomCallbacks = new List<RoomBehaviour>();

	[System.Serializable]
	public class RoomElement
	{
		[System.Serializable]
		public enum ElementType
		{
			UNSUPPORTED,
			RENDERER,
			LIGHT,
			CUSTOM_LIGHT,
			PARTICLE_SYSTEM,
			ROOM_ITEM,
			SOUND,
			REFLECTION_PROBE
		}

		protected Room parent;
		public bool wasActive;

		public ElementType type;
		public Component element;

		/// <summary>
		/// The first matching type check wins. Anything unmatched is UNSUPPORTED and is handled
		/// through the Behaviour fallback.
		/// </summary>
		public RoomElement(Component element, bool wasActive)
		{
			this.element = element;
			if(this.element is Renderer)
			{
				type = ElementType.RENDERER;
			}
			else if (this.element is Light)
			{
				type = ElementType.LIGHT;
			}
			else if (this.element is CustomLight)
			{
				type = ElementType.CUSTOM_LIGHT;
			}
			else if (this.element is ParticleSystem)
			{
				type = ElementType.PARTICLE_SYSTEM;
			}
			else if (this.element is RoomItem)
			{
				type = ElementType.ROOM_ITEM;
			}
			else if (this.element is Sound)
			{
				type = ElementType.SOUND;
			}
			else if (this.element is ReflectionProbe)
			{
				type = ElementType.REFLECTION_PROBE;
			}
			else
			{
				type = ElementType.UNSUPPORTED;
				Debug.Log("Unsupported RoomElement type: " + element.GetType());
			}
			this.wasActive = wasActive;
		}

		public ElementType GetElementType()
		{
			return type;
		}

		public bool IsActive()
		{
			// For some reason GetType() for renderer doesn't work, so using this workaround instead.
			if (type == ElementType.RENDERER)
			{
				return (element as Renderer).enabled;
			}
			else if(type == ElementType.ROOM_ITEM)
			{
				return (element as RoomItem).IsEnabled();
			}
			else if(type == ElementType.PARTICLE_SYSTEM)
			{
				return (element as ParticleSystem).gameObject.activeSelf;
			}
			// Light, CustomLight, ReflectionProbe, Sound and unsupported types end up here. A
			// component that is not a Behaviour makes the cast null, and the exception path
			// returns false.
			try
			{
				return (element as Behaviour).enabled;
			}
			catch(Exception e)
			{
				Debug.Log("Got exception: type=" + element.GetType());
				Debug.Log(e.StackTrace);
				return false;
			}
		}

		public void OnRoomActivationChanged(bool roomBecameActive)
		{
			// If both wasActive and roomBecameActive are true then the element should be enabled. When the room was activated, the wasActive flag was
			// set to false and thus the element wasn't enabled. Now it's time to enable it!
			bool isEnabled = roomBecameActive && wasActive;
			// If the room is taking a nap, save the state of the room element, so that when the room becomes active again, the isEnabled variable will
			// be set correctly to enabled or disabled, depending on how the element was the last time the room was active.
			if(!roomBecameActive)
			{
				// This snapshot must be taken before the switch below turns the component off;
				// otherwise every element would record false and stay off on the next activation.
				wasActive = IsActive();
			}
			// For some reason GetType() for renderer doesn't work, so using this workaround instead.
			if (type == ElementType.RENDERER)
			{
				(element as Renderer).enabled = isEnabled;
			}
			else if (type == ElementType.ROOM_ITEM)
			{
				(element as RoomItem).SetEnable(isEnabled);
			}
			else if (type == ElementType.PARTICLE_SYSTEM)
			{
				(element as ParticleSystem).gameObject.SetActive(isEnabled);
			}
			else if (type == ElementType.SOUND)
			{
				// Sounds are never enabled or disabled here. They are only paused and resumed, and
				// only when pauseOnRoomDeactivate is set. Other sounds keep playing while the room
				// is inactive.
				Sound sound = (element as Sound);
				if (sound.pauseOnRoomDeactivate)
				{
					// If room became active and the sound is paused, play it. If room became deactivated and the sound is playing, pause it.
					if (roomBecameActive && sound.IsPaused())
					{
						sound.Play();
					}
					else if(!roomBecameActive && sound.IsPlaying())
					{
						sound.Pause();
					}
				}
			}
			else
			{
				try
				{
					(element as Behaviour).enabled = isEnabled;
				}
				catch (Exception)
				{
					Debug.Log("Got exception: type=" + element.GetType());
				}
			}
		}

		public override bool Equals(System.Object obj)
		{
			// Compares against the wrapped component, so RemoveElement can pass a bare component.
			// A RoomElement wrapping the same component also matches.
			return obj != null && obj.Equals(element);
		}

		public override int GetHashCode()
		{
			return element.GetHashCode();
		}
	}

	[SerializeField]
	public List<RoomElement> roomElements;
	[HideInInspector]
	public bool isLoading;
	public Collider roomCollider;
	public bool invertCollider;

	private Vector3 spawnPoint;
	public Gravity.Mode gravityMode = Gravity.Mode.EARTH;
	public bool earthAtmosphere = true;

	private bool inited = false;

	public Material skybox;

	[HideInInspector]
	public StateFlags flags;
	[HideInInspector]
	public bool soloRoom = false;

	// In some cases the room might be manually enabled before the awake method is called in the room state manager.
	// This boolean is used to determine if the room is active or not.
	private bool isActive = true;

	private DimensionItem rootDimensionLight;
	private DimensionItem rootDimensionDark;
	
	public bool activeOnStart = true;
	public Renderer[] renderersToEnableOnAwake;
	
	void Awake()
	{
		// Assumes RoomManager.instance already exists; unlike OnDestroy, there is no null check.
		RoomManager.instance.AddRoom(this);

		// Workaround for a problem with resetting the scene: For some reason Unity renderers turn their values off after scene reset.
		// As a workaround you can manually define which renderers that are to turn on when a scene is reset.
		if (renderersToEnableOnAwake != null)
		{
			foreach (Renderer renderer in renderersToEnableOnAwake)
			{
				if (renderer == null)
				{
					Debug.LogWarning("Null renderer in renderersToEnableOnAwake Room " + this);
				}
				else
				{
					renderer.enabled = true;
				}
			}
		}

		// Looks the name up under this transform only. If it is missing, spawnPoint stays at
		// Vector3.zero.
		Transform spawn = transform.FindChild("Spawn");
		if (spawn == null)
		{
			Debug.LogError("Room " + this.name + " is missing a spawn point!");
		}
		else
		{
			this.spawnPoint = spawn.position;
		}

		FindRootDimensionItems();

		inited = true;
	}
	
	void Start()
	{
		// Only do stuff like this now if there is a player; that way you can enter
		// edit mode without having the scene revert to a weird state!
		if(Player.instance != null)
		{
			Collider[] colliders = this.gameObject.GetComponentsInChildren<Collider>();
			// if roomCollider isn't specified, calculate room collider from all child colliders, otherwise use the specified one
			if (roomCollider != null)
			{
				colliders = new Collider[] { roomCollider };
			}
			if (colliders != null && colliders.Length > 0)
			{
				Bounds bounds = new Bounds();
				//force enable all colliders to get their Size data
				bool[] original = new bool[colliders.Length];
				for (int i = 0; i < colliders.Length; i++)
				{
					original[i] = colliders[i].enabled;
					colliders[i].enabled = true;
					bounds.Encapsulate(colliders[i].bounds);
					colliders[i].enabled = original[i];
				}

				// if room is the current room, make sure it is awake
				Room currentRoom = Player.instance.GetCurrentRoom();
				// Matched by name, so any room sharing the current room's name is activated too.
				if(currentRoom != null && currentRoom.name == this.name)
				{
					Activate(true);
					Gravity.SetMode(gravityMode, false);
					Helmet.instance.SetVisorOn(!earthAtmosphere, false);
				}
				else
				{
					Activate(false);
				}
			}
		}

		// Runs after the player-based decision above and overrides it.
		if (!activeOnStart)
		{
			Activate(false);
		}
	}
	
	private void FindRootDimensionItems()
	{
		// Cached once either root is found, so a missing one is not searched for again here.
		if (rootDimensionDark != null || rootDimensionLight != null)
		{
			return;
		}
		DimensionItem[] dimensionItems = this.GetComponentsInChildren<DimensionItem>(true);
		for (int i = 0; i < dimensionItems.Length; i++)
		{
			// Only items whose name starts with "Dimension:", in any case, count; the first match
			// for each dimension wins.
			if (!dimensionItems[i].name.StartsWith("Dimension:", StringComparison.OrdinalIgnoreCase))
			{
				continue;
			}

			if (rootDimensionLight == null && dimensionItems[i].existsIn == DimensionManager.Dimension.LIGHT)
			{
				rootDimensionLight = dimensionItems[i];
			}
			else if (rootDimensionDark == null && dimensionItems[i].existsIn == DimensionManager.Dimension.DARK)
			{
				rootDimensionDark = dimensionItems[i];
			}
		}
	}

	public DimensionItem GetRootDimensionItem(DimensionManager.Dimension dimension)
	{
		// Rescans only when both roots are missing.
		if(rootDimensionLight == null && rootDimensionDark == null)
		{
			FindRootDimensionItems();
		}

		if(dimension == DimensionManager.Dimension.DARK)
		{
			return rootDimensionDark;
		}
		else if(dimension == DimensionManager.Dimension.LIGHT)
		{
			return rootDimensionLight;
		}
		// Any other dimension value yields null.
		return null;
	}

	public void AddRoomCallback(object caller)
	{
		// Callers that are not a RoomBehaviour are ignored silently.
		if (!(caller is RoomBehaviour))
		{
			return;
		}
		RoomBehaviour roomBehaviour = (RoomBehaviour)caller;
		if (!roomCallbacks.Contains(roomBehaviour))
		{
			// The Contains check keeps a behaviour from being registered twice. The immediate call
			// syncs it with the current state.
			roomCallbacks.Add(roomBehaviour);
			// call roomactivation directly to make sure the object is in the correct state even before the scene has started and all rooms received their roomactivation messages
			roomBehaviour.RoomActivation(isActive);
		}
	}

	public void RemoveRoomCallback(object caller)
	{
		if (!(caller is RoomBehaviour))
		{
			return;
		}
		RoomBehaviour roomBehaviour = (RoomBehaviour)caller;
		if (roomCallbacks.Contains(roomBehaviour))
		{
			roomCallbacks.Remove(roomBehaviour);
		}
	}

	void OnDestroy()
	{
		if (RoomManager.instance != null)
		{
			RoomManager.instance.RemoveRoom(this);
		}
	}

	// Finds all renderers, lights, custom lights and particle systems and adds them to a list.
	// This list will be used to turn all of these elements off later on.
	// If a renderer is a part of a room portal, it won't be disabled to avoid any problems.
	public void FindRoomElements()
	{
		List<Renderer> renderers = Utils.GetAllComponentsFromHierarchy<Renderer>(this.transform);
		List<Light> lights = Utils.GetAllComponentsFromHierarchy<Light>(this.transform);
		List<CustomLight> customLights = Utils.GetAllComponentsFromHierarchy<CustomLight>(this.transform);
		List<ParticleSystem> particleSystems = Utils.GetAllComponentsFromHierarchy<ParticleSystem>(this.transform);
		List<RoomItem> roomItems = Utils.GetAllComponentsFromHierarchy<RoomItem>(this.transform);
		List<Sound> sounds = Utils.GetAllComponentsFromHierarchy<Sound>(this.transform);
		List<ReflectionProbe> reflectionProbes = Utils.GetAllComponentsFromHierarchy<ReflectionProbe>(this.transform);

		for (int i = 0; i < renderers.Count; i++)
		{
			// Renderers under a RoomPortal, or carrying their own RoomItem, are excluded; i--
			// keeps the index correct after RemoveAt.
			if (Utils.GetComponentFromParent<RoomPortal>(renderers[i].transform) != null || renderers[i].GetComponent<RoomItem>() != null)
			{
				renderers.RemoveAt(i--);
			}
		}

		for (int i = 0; i < lights.Count; i++)
		{
			if (Utils.GetComponentFromParent<RoomPortal>(lights[i].transform) != null || lights[i].GetComponent<RoomItem>() != null)
			{
				lights.RemoveAt(i--);
			}
		}

		for (int i = 0; i < customLights.Count; i++)
		{
			if (Utils.GetComponentFromParent<RoomPortal>(customLights[i].transform) != null || customLights[i].GetComponent<RoomItem>() != null)
			{
				customLights.RemoveAt(i--);
			}
		}

		for (int i = 0; i < particleSystems.Count; i++)
		{
			if (Utils.GetComponentFromParent<RoomPortal>(particleSystems[i].transform) != null || particleSystems[i].GetComponent<RoomItem>() != null)
			{
				particleSystems.RemoveAt(i--);
			}
		}

		// Room items are filtered only by portal; sounds are not filtered at all.
		for (int i = 0; i < roomItems.Count; i++)
		{
			if (Utils.GetComponentFromParent<RoomPortal>(roomItems[i].transform) != null)
			{
				roomItems.RemoveAt(i--);
			}
		}

		for (int i = 0; i < reflectionProbes.Count; i++)
		{
			if (Utils.GetComponentFromParent<RoomPortal>(reflectionProbes[i].transform) != null)
			{
				reflectionProbes.RemoveAt(i--);
			}
		}

		roomElements = new List<RoomElement>();

		foreach (Renderer r in renderers)
		{
			roomElements.Add(new RoomElement(r, r.enabled));
		}
		foreach (Light l in lights)
		{
			roomElements.Add(new RoomElement(l, l.enabled));
		}
		foreach (CustomLight l in customLights)
		{
			roomElements.Add(new RoomElement(l, l.enabled));
		}
		foreach (ParticleSystem ps in particleSystems)
		{
			// Particle systems are tracked by GameObject active state because they are toggled
			// with SetActive.
			roomElements.Add(new RoomElement(ps, ps.gameObject.activeSelf));
		}
		foreach (RoomItem item in roomItems)
		{
			roomElements.Add(new RoomElement(item, item.IsEnabled()));
		}
		foreach (Sound sound in sounds)
		{
			roomElements.Add(new RoomElement(sound, sound.enabled));
		}
		foreach (ReflectionProbe sound in reflectionProbes)
		{
			roomElements.Add(new RoomElement(sound, sound.enabled));
		}
	}
	
	public void SetElementWasActive(Component element, bool wasActive = true)
	{
		for (int i = 0; i < roomElements.Count; i++)
		{
			if (roomElements[i].element == element)
			{
				roomElements[i].wasActive = wasActive;
			}
		}
	}

	protected bool ActivationSetup(bool active)
	{
		// Through strange events made possible by parallel version of Unity 5.2 the RoomManager sometimes isn't initialized correctly.
		// If RoomManager is null, do nothing.
		if (RoomManager.instance == null)
		{
			return false;
		}

		// If the room elements list is null, find them by calling FindRoomElements.
		if (roomElements == null || roomElements.Count == 0)
		{
			Debug.LogWarning("Room Elements list is not populated - Populating the list - Slow operation.");
			FindRoomElements();
		}

		// isActive starts true, so a first Activate(true) is ignored and never runs the room
		// script. A first Activate(false) does take effect.
		if(active == isActive)
		{
			return false;
		}

		// Other rooms are deactivated before this room's elements are switched on.
		if (soloRoom)
		{
			if (active)
			{
				RoomManager.instance.DeactivateAllOtherRooms(this);
			}
		}

		return true;
	}

	private List<RoomElement> nullElements = new List<RoomElement>();
	protected void PrepareNullElements()
	{
		// Keep track of any null element (missing reference) since it's not possible to remove an element during a foreach loop.
		if (nullElements == null)
		{
			nullElements = new List<RoomElement>();
		}
		else
		{
			nullElements.Clear();
		}
	}

	protected void ProcessNullElements()
	{
		// Remove all the null references.
		if (nullElements != null)
		{
			for (int i = 0; i < nullElements.Count; i++)
			{
				roomElements.Remove(nullElements[i]);
			}
		}
	}

	public void Activate(bool active)
	{
		// When setup declines, nothing changes: skybox, portals and callbacks are all left
		// untouched.
		if (!ActivationSetup(active))
		{
			return;
		}

		PrepareNullElements();

		// Iterate all the room elements and activate/deactivate them.
		foreach (RoomElement element in roomElements)
		{
			// Unity's overloaded == also treats destroyed components as null, so removed scene
			// objects are dropped here.
			if(element.element == null)
			{
				nullElements.Add(element);
				continue;
			}

			element.OnRoomActivationChanged(active);
		}

		// Remove null elements from the room elements list.
		ProcessNullElements();
	
		if (active)
		{
			// Enable the room's skybox.
			RenderSettings.skybox = skybox;
		}

		// Set after the elements are toggled but before portals and callbacks are notified, so
		// anything they read from this room already reflects the new state.
		isActive = active;

		// Iterate all the portals in the room and notify them that the room is being activated or deactivated.
		for (int i = 0; i < connectedPortals.Count; i++)
		{
			connectedPortals[i].NotifyRoomStatusChange(this);
		}

		// Notify the room callbacks that the room has been activated or deactivated.
		for (int i = 0; i < roomCallbacks.Count; i++)
		{
			roomCallbacks[i].RoomActivation(isActive);
		}

		if (active)
		{
			// The script runs only on activation and only after portals and callbacks have been
			// notified.
			RunScriptForTheRoom();
		}
	}

	public IEnumerator ActivateAsync(bool active)
	{
		// The first step is deferred by a frame, so the caller returns before any element changes.
		yield return null;
		if (!ActivationSetup(active))
		{
			// Cleared on the early exit too. Otherwise IsReady would stay false forever and
			// AnimateLights would wait in its IsReady loop indefinitely.
			asyncActivationInProgress = false;
			yield break;
		}

		PrepareNullElements();

		// Iterate all the room elements and activate/deactivate them.
		yield return StartCoroutine(Utils.AsyncLoop(roomElements.Count, 0.005f, (i) => 
		{
			// Indexes against the count taken when the loop started. Null entries are only
			// collected here, because removing them now would shift the indices.
			RoomElement element = roomElements[i];
			if (element.element == null)
			{
				nullElements.Add(element);
			}
			else
			{
				element.OnRoomActivationChanged(active);
			}
		}));

		// Remove null elements from the room elements list.
		ProcessNullElements();

		if (active)
		{
			// Enable the room's skybox.
			RenderSettings.skybox = skybox;
		}

		isActive = active;

		// Iterate all the portals in the room and notify them that the room is being activated or deactivated.
		yield return StartCoroutine(Utils.AsyncLoop(connectedPortals.Count, 0.005f, (i) =>
		{
			connectedPortals[i].NotifyRoomStatusChange(this);
		}));

		// Notify the room callbacks that the room has been activated or deactivated.
		yield return StartCoroutine(Utils.AsyncLoop(roomCallbacks.Count, 0.005f, (i) =>
		{
			roomCallbacks[i].RoomActivation(isActive);
		}));

		if (active)
		{
			RunScriptForTheRoom();
		}
		asyncActivationInProgress = false;
	}

	private void RunScriptForTheRoom()
	{
		// LUA CODE for the scripts.
		// Sanitize room names that contain weird characters for Win and Mac machines.
		string fileName = this.name.Replace(">", string.Empty).Replace("/", string.Empty).Replace(":", string.Empty);
		LUAScriptEngine.ScriptEngine se = LUAScriptEngine.ScriptEngine.GetInstace();
		se.RunScriptFromFile(fileName);
	}

	public void DisconnectObject(GameObject go, RoomBehaviour roomBehavior)
	{
		// Ignored before Awake has run.
		if (!inited)
		{
			return;
		}
		RemoveRoomCallback(roomBehavior);

		Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in renderers)
		{
			RemoveElement(renderer);
		}

		RoomItem[] roomItems = go.GetComponentsInChildren<RoomItem>();
		foreach (RoomItem item in roomItems)
		{
			RemoveElement(item);
		}

		ParticleSystem[] particleSystems = go.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem ps in particleSystems)
		{
			RemoveElement(ps);
		}

		Light[] lights = go.GetComponentsInChildren<Light>();
		foreach (Light l in lights)
		{
			RemoveElement(l);
		}

		ReflectionProbe[] probes = go.GetComponentsInChildren<ReflectionProbe>();
		foreach (ReflectionProbe p in probes)
		{
			RemoveElement(p);
		}

		CustomLight[] customLights = go.GetComponentsInChildren<CustomLight>();
		foreach (CustomLight cl in customLights)
		{
			RemoveElement(cl);
		}

		Sound[] sounds = go.GetComponentsInChildren<Sound>();
		foreach (Sound s in sounds)
		{
			RemoveElement(s);
		}
	}

	public void ConnectObject(GameObject go, RoomBehaviour roomBehavior)
	{
		AddRoomCallback(roomBehavior);

		// No duplicate check and no portal filtering. Each new element records its current state
		// as wasActive.
		AddElement(go);
	}

	private void RemoveElement(System.Object element)
	{
		if (roomElements == null)
		{
			Debug.LogError("ERROR: Tried to call RemoveElement for Room (" + this.name + ") but roomElements is null.");
			return;
		}

		for (int i = 0; i < roomElements.Count; i++)
		{
			// Only the first match is removed; duplicates added by AddElement remain.
			if (roomElements[i].Equals(element))
			{
				roomElements.Remove(roomElements[i]);
				break;
			}
		}
	}

	private void AddElement(GameObject element)
	{
		if (roomElements == null)
		{
			Debug.LogError("ERROR: Tried to call AddElement for Room (" + this.name + ") but roomElements is null.");
			return;
		}

		List<Renderer> renderers = Utils.GetAllComponentsFromHierarchy<Renderer>(element.transform);
		List<Light> lights = Utils.GetAllComponentsFromHierarchy<Light>(element.transform);
		List<CustomLight> customLights = Utils.GetAllComponentsFromHierarchy<CustomLight>(element.transform);
		List<ParticleSystem> particleSystems = Utils.GetAllComponentsFromHierarchy<ParticleSystem>(element.transform);
		List<RoomItem> roomItems = Utils.GetAllComponentsFromHierarchy<RoomItem>(element.transform);
		List<Sound> sounds = Utils.GetAllComponentsFromHierarchy<Sound>(element.transform);
		List<ReflectionProbe> probes = Utils.GetAllComponentsFromHierarchy<ReflectionProbe>(element.transform);

		foreach (Renderer r in renderers)
		{

			roomElements.Add(new RoomElement(r, r.enabled));

		}
		foreach (Light l in lights)
		{

			roomElements.Add(new RoomElement(l, l.enabled));

		}
		foreach (CustomLight l in customLights)
		{
			roomElements.Add(new RoomElement(l, l.enabled));
		}
		foreach (ParticleSystem ps in particleSystems)
		{
			roomElements.Add(new RoomElement(ps, ps.gameObject.activeSelf));
		}
		foreach (RoomItem item in roomItems)
		{
			roomElements.Add(new RoomElement(item, item.IsEnabled()));
		}
		foreach (Sound sound in sounds)
		{
			roomElements.Add(new RoomElement(sound, sound.enabled));
		}
		foreach (ReflectionProbe sound in probes)
		{
			roomElements.Add(new RoomElement(sound, sound.enabled));
		}
	}

	private bool asyncActivationInProgress = false;

	public bool IsReady()
	{
		if (asyncActivationInProgress)
		{
			return false;
		}
		// Includes inactive children, so disabled synchronizers can still hold the room not ready.
		foreach (IRoomObjectSynchronizer s in GetComponentsInChildren<IRoomObjectSynchronizer>(true))
			if (!s.IsReady()) return false;
		return true;
	}

	public void PrepareForActivation()
	{
		// Set before the coroutine starts, so IsReady reports false from this call onward.
		asyncActivationInProgress = true;
		foreach (IRoomObjectSynchronizer s in GetComponentsInChildren<IRoomObjectSynchronizer>(true)) s.Prepare();
		// Don't try to enable all the shaking lights in the same frame, split them into a few smaller parts, hence the (async) functions.
		StartCoroutine(ActivateAsync(true));
		// Runs alongside ActivateAsync and holds the lights at their start values until IsReady
		// turns true.
		StartCoroutine(AnimateLights(true));
	}

	private List<RoomElement> lightList;
	private float[] initialIntensity;
	public IEnumerator AnimateLights(bool turnOn, float duration = 0.5f)
	{
		// Don't try to animate the lights if a transition is already active, instead exit this method already.
		if (animatingLights)
		{
			yield break;
		}

		// Make sure the room elements list is no null.
		if (roomElements == null)
		{
			yield break;
		}

		animatingLights = true;

		// Create a separate list for all the light room elements.
		if (lightList == null)
		{
			lightList = new List<RoomElement>();
		}
		else
		{
			lightList.Clear();
		}

		// Add all the lights into the lightList.
		for (int i = 0; i < roomElements.Count; i++)
		{
			RoomElement e = roomElements[i];
			if (e != null)
			{
				if (e.GetElementType() == RoomElement.ElementType.LIGHT)
				{
					// Turning on picks lights that were on at the last deactivation. Turning off
					// picks lights that are on right now.
					if (turnOn == true && e.wasActive == true || turnOn == false && e.IsActive())
					{
						lightList.Add(e);
					}
				}
			}
		}

		// Create a temporary array to store the initial light intensity.
		// Also make sure the light is enabled and the intensity is 0.
		if (initialIntensity == null || initialIntensity.Length != lightList.Count)
		{
			// The array is reused when the light count is unchanged.
			initialIntensity = new float[lightList.Count];
		}
		for (int i = 0; i < lightList.Count; i++)
		{
			Light element = lightList[i].element as Light;
			// Enabled first so the ramp is visible. Intensity is read before zeroing so it becomes
			// the target value.
			element.enabled = true;
			initialIntensity[i] = element.intensity;
			if (turnOn == true)
			{
				element.intensity = 0;
			}
		}

		while(!IsReady())
		{
			// Set every frame while waiting and while animating, not just once.
			EmissiveLight.updateGI = false;
			yield return null;
		}

		// Smoothly interpolate the lights' intensity. Better than a linear transition in my opinion.
		for (float i = 0; i < duration; i += Time.deltaTime)
		{
			float ret = i / duration;
			for (int j = 0; j < lightList.Count; j++)
			{	
				(lightList[j].element as Light).intensity = Mathf.Lerp(0, initialIntensity[j], turnOn == true ? (1f - (1f - ret) * (1f - ret)) : (1 - (ret * ret)));
			}
			EmissiveLight.updateGI = false;
			yield return null;
		}

		// Make sure the full light intensity is restored when the interpolation has finished.
		for (int i = 0; i < lightList.Count; i++)
		{
			(lightList[i].element as Light).intensity = initialIntensity[i];
		}

		animatingLights = false;
	}

	private bool IsPortalVisible(Transform t)
	{
		RoomPortal rp = Utils.GetComponentFromParent<RoomPortal>(t);

		if (rp != null)
		{
			// Figure out if the room that the object is in has any visible neighbors and if the portal is active.
			if (rp.front != null && rp.front.isActive)
			{
				return true;
			}
			if (rp.back != null && rp.back.isActive)
			{
				return true;
			}
		}
		return false;
	}

	public bool IsActive()
	{
		return isActive;
	}

	public void SetSpawnPoint(Transform newSpawn)
	{
		this.spawnPoint = newSpawn.position;
	}

	public Vector3 GetSpawnPoint()
	{
		return spawnPoint;
	}

	private bool animatingLights = false;
	void Update()
	{
		// Flags are added again every frame while the room is active.
		if (isActive && RoomManager.instance != null)
		{
			RoomManager.instance.AddFlags(flags);

			if(name.Equals("Lab") && StatsTracker.floorDryed == false)
			{
				StatsTracker.floorIsLava = true;
			}

			if (name.Equals("Ventilation Shaft") && StatsTracker.fanRemoved == false)
			{
				StatsTracker.makingImpact = true;
			}
			
		}
	}

	public void ConnectPortal(RoomPortal rp)
	{
		// Keeps each portal in the list at most once.
		if (!connectedPortals.Contains(rp))
		{
			connectedPortals.Add(rp);
		}
	}

	public void RemovePortal(RoomPortal rp)
	{
		if (connectedPortals.Contains(rp))
		{
			connectedPortals.Remove(rp);
		}
	}
}
