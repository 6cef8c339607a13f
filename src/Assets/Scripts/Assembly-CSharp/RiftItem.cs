using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Anchors a rift to its Collectable: floats nearby collectables while the player is close, and
/// starts the rift transition once the carried item's symbols have been faced long enough.
/// </summary>
public class RiftItem : MonoBehaviour
{
	//customizable values that can be set in inspector
	public Collectable riftObject;
	public Light mainLight;
	public Light[] symbolLights;
	public Renderer[] symbolRenderers;
	public float radius = 5f;
	private SphereCollider triggerArea;
	private RiftMesh cubeEffect;
	public ParticlePlayground.PlaygroundParticlesC particles;
	public float maxDistanceFromOriginalSpot = 10f; //if player manages to move the item more than this distance away, teleport the item back near original spot
	
	private List<FloatingObject> floatingObjects = new List<FloatingObject>();
	private bool floatStuff = false;
	private Vector3 originalPosition;
	private Room originalRoom;
	private bool riftActivated = false;
    
    public Transform playerTeleportPos;
    
	private float targetVisibility = 0f;
	private float currentVisibility = 0f;
	
	private float targetHumVolume = 0f;
	private float currentHumVolume = 0f;
	private float targetWhisperVolume = 0f;
	private float currentWhisperVolume = 0f;
	private Sound.SoundRef humSound, whisperSound;

    private BounceRigidbody bounceRigidbody = null;
    public bool useBouncing = true;

	private float visibilityIncreaseSpeed = 0f;
	
	private const float MIN_SHOW_ANGLE = 60f;
	private const float REQUIRED_VISIBILITY = 1f;

	public bool effectsOnlyWhenCarried = false; //making these effects work only when this object is being carried by the player

	public string riftStartSoundVariation = "";
	public string riftEndSoundVariation = "";

	public Sound[] extraSounds;

	private bool extraSoundsPlaying = false;

	private AudioReverbZone reverbZone;

	private Transform activeSymbol = null;

	private float movedTimer = 0f;
	private float moveCheckRate = 5f;

	private Vector3 lastMovedPos = Vector3.zero;

	private bool hasBeenCarried = false;

	void Awake()
	{
		riftObject.isRiftItem = true;

		// The trigger is created here from radius, so changing radius after Awake does not resize
		// it.
		triggerArea = gameObject.AddComponent<SphereCollider>();
		triggerArea.radius = radius;
		triggerArea.isTrigger = true;

		reverbZone = GetComponentInChildren<AudioReverbZone>();

		if(reverbZone != null){
			reverbZone.enabled = false;
		}
	}
	
	void Start()
    {
    	//light are turned off at start, they will turn on when player gets near
		if(mainLight != null){
			mainLight.intensity = 0f;
			mainLight.enabled = false;
		}
		
        cubeEffect = GetComponentInChildren<RiftMesh>();
        
		if(cubeEffect != null)
		{
			// The cube effect reaches half a unit past the trigger. With radius 5 it is fully
			// bright under 2 units and fades to 0 at 5.5.
			cubeEffect.visibilityDistance = radius+0.5f;
			cubeEffect.fadeDistance = 3.5f;
		}

		if(particles != null ){
			particles.scale = 0f;
		}

		//make sure this script isn't a parent of riftObject (make Dimension not destroy the script)
		if(transform != riftObject.transform && !Utils.IsParentInHierarchy(transform, riftObject.transform))
		{
			// Zero local position keeps the trigger sphere centred on the item.
			transform.parent = riftObject.transform;
            transform.localPosition = Vector3.zero;
		}
		
		// Taken after reparenting. This spot anchors the hover, the orbit heights and both
		// distance checks for teleporting back.
		originalPosition = riftObject.transform.position; //rift needs to know the item original position
		
		originalRoom = riftObject.GetComponentInParent<Room>();

		foreach(Renderer r in symbolRenderers)
        	r.enabled = false;
        
        foreach(Light l in symbolLights)
	        l.enabled = false;


        // An existing BounceRigidbody keeps its own force and interval values. Every instance
        // starts with bouncing off and is switched on from Update.
        if(useBouncing) //items have rigidbodies and bounce around using a script
        {
        	bounceRigidbody = riftObject.gameObject.GetComponent<BounceRigidbody>();
	        if(bounceRigidbody == null){
	        	bounceRigidbody = riftObject.gameObject.AddComponent<BounceRigidbody>();
	        	bounceRigidbody.minForce = 0.5f;
	        	bounceRigidbody.maxForce = 0.8f;
	        	bounceRigidbody.minInterval = 0.3f;
	        	bounceRigidbody.maxInterval = 0.65f;
	        }
	        bounceRigidbody.enableBouncing = false;
			bounceRigidbody.bounceOnSleep = false;
			bounceRigidbody.playSound = true;
        }

        if(GetComponentInParent<DimensionItem>() == null){
			Debug.LogWarning("Rift item without a parent dimension! At: " + Utils.GetFullPathToObject(gameObject, "."));
		}

		if(effectsOnlyWhenCarried){
			// This path and Update assume a RiftMesh child exists when effectsOnlyWhenCarried is
			// set.
			cubeEffect.visibilityDistance = 0f;
		}
	}

	void FixedUpdate()
	{
		//floating effect affects only objects near player when player is inside the trigger area
		if(floatStuff)
		{
			foreach(FloatingObject fo in floatingObjects)
			{
				//don't affect player carried objects
				if(fo.collectable == Player.instance.HasCarriedCollectable(fo.collectable)){
		            continue;
		        }

		        Collectable col = fo.collectable;

		        col.GetRigidBody().useGravity = false;

		        //objects that are closer to player get moved less
		        float dist = Vector3.Distance(col.transform.position, transform.position);
		        // Hover height above ground, e.g. 1.2 at distance 0, 0.7 at 1.5, and 0.2 from 3
		        // units on.
		        float driftDist = 0.2f + Mathf.Clamp01(1f - dist/3f);

		        //don't make object float higher than original position. Try to get it to the floor first...
		        float goalHeight = originalPosition.y + driftDist;
		        RaycastHit hit = new RaycastHit();
		        // Ignores the Collectable layer so floating objects do not settle on each other.
		        // It only looks 1 unit down; with no hit, height is taken from the original spot.
		        if(Physics.Raycast(col.transform.position, Vector3.down, out hit, 1f, ~(1 << LayerMask.NameToLayer("Collectable")) )){
		        	goalHeight = hit.point.y + driftDist;
		        }

		        //add smooth height "bobbing" to object
		        Vector3 goalPos = col.transform.position;
		        // Position-based bobbing adds up to ±0.2 on top of the goal height.
		        goalPos.y = goalHeight + Mathf.Sin(col.transform.position.x)*0.1f + Mathf.Sin(col.transform.position.z)*0.1f;

		        Vector3 toGoal = goalPos - col.transform.position;
				// Capped at unit length so objects far from the goal are not flung.
				Vector3 goalForce = toGoal.normalized * Mathf.Min(toGoal.magnitude,1f);

				col.GetRigidBody().AddForce(goalForce * 0.23f);
				
				//add velocity that always goes in the velocity direction
	    		Vector3 toRiftItem = riftObject.transform.position - col.transform.position;
	    		toRiftItem.y = 0f;
	    		Vector3 forwardDir = toRiftItem.normalized;
	    		Vector3 sideways = Vector3.Cross(forwardDir, fo.rotationAxis);

	    		// orbitDistance is 0.7–2.1 (set in OnTriggerEnter). With radius 5 the tangential
	    		// push scales by 0.86 down to 0.58.
	    		Vector3 orbitForce = sideways * (1f - fo.orbitDistance/radius) * 0.3f;

	    		//put object to orbit distance
				Vector3 goalOrbitPos = riftObject.transform.position + (col.transform.position - riftObject.transform.position).normalized * fo.orbitDistance;
				goalOrbitPos.y = goalHeight;
				Vector3 toOrbitGoalPos = goalOrbitPos - col.transform.position;
				Vector3 goalOrbitForce = toOrbitGoalPos.normalized * Mathf.Min(toOrbitGoalPos.magnitude,0.5f) * 0.1f;

				//objects slow down
				Vector3 decelerationForce = orbitForce - col.GetRigidBody().velocity;

				// The second term steers velocity toward the orbit velocity instead of only adding
				// to it.
				col.GetRigidBody().AddForce(goalOrbitForce + decelerationForce*0.1f);

				if(Player.instance.IsCarryingObject()){

					for(int i = 0; i < Player.instance.GetCarriedCollectables().Length; i++)
					{				
						Collectable col2 = Player.instance.GetCarriedCollectables()[i];

						if(col2 == null){
							continue;
						}
						
				
						Vector3 playerCarryPos = col2.transform.position;

						Vector3 toPlayerPos = playerCarryPos - col.transform.position;

						// Pushes floating objects out of a 1.5× bounding-radius bubble around each
						// carried item.
						if(toPlayerPos.magnitude < col2.GetBoundingRadius()*1.5f)
						{
							col.GetRigidBody().AddForce(-toPlayerPos * 0.33f);
				        }

					}

				}

		    } //end of foreach


			// The rift item itself only hovers while it is not carried.
			if(!Utils.IsParentInHierarchy(transform, Player.instance.transform))
			{
				riftObject.GetRigidBody().useGravity = false;

				//object orbits around original location
				
				Vector3 orbitCenter = originalPosition + Vector3.up*(1.3f - Vector3.Distance(transform.position, Player.instance.transform.position)/radius);

				//lift item slowly according distance to the original position
				Vector3 riftItemGoalPos = orbitCenter;
	    		Vector3 riftItemGoalDiff = riftItemGoalPos - riftObject.transform.position;

	    		float riftItemDistToGoal = Vector3.Distance(riftItemGoalPos, riftObject.transform.position);

	    		float riftItemLiftForce = 0.5f*(1f/riftItemDistToGoal*riftItemDistToGoal);

	    		riftObject.GetRigidBody().AddForce(riftItemGoalDiff.normalized * riftItemLiftForce);
	    		
	    		if(riftItemDistToGoal < 0.5f){ // stop rigibody if it's close enough to goal
	    			riftObject.GetRigidBody().AddForce(-riftObject.GetRigidBody().velocity);
	    		}

				// Overwritten every step, so the wobble ignores collisions.
				riftObject.GetRigidBody().angularVelocity = new Vector3( Mathf.Sin(Time.time*0.5f) *0.4f, 0f, Mathf.Sin(Time.time*0.56f) *0.4f);
			}

			if(Player.instance.IsRiftTransitioning()){
				StopPresenceEffect();
			}

		}
		//check if floating effect needs to be turned on
        else if(!riftActivated && !effectsOnlyWhenCarried && Vector3.Distance(Player.instance.transform.position, transform.position) < triggerArea.radius + Player.instance.GetHorizontalRadius())
        {
            // Also starts floating when the player is already inside the trigger without a fresh
            // OnTriggerEnter.
            StartObjectFloating();
        }
        else if(!Utils.IsParentInHierarchy(riftObject.transform, Player.instance.transform)){
				// Runs every physics step while not floating and not carried, so gravity is always
				// restored.
				riftObject.GetRigidBody().useGravity = true;
		}
        
    }
    
    //Player Rift visual effect/activation
    void Update()
    {
		//get closest distance between camera and surface of player
		Vector3 toCamera = Player.instance.GetCameraPos() - transform.position;
		// dist is the smaller of the camera distance and its gap to the player capsule surface.
		float dist = Mathf.Min(toCamera.magnitude, Mathf.Abs(toCamera.magnitude - Player.instance.GetPlayerCapsule().GetRadius()));

		float brightness = Mathf.Clamp01(1f - dist/radius);

		bool carried = false;

		//using vr motion controllers?
		if(Player.instance.GetHandControlMode() == FirstPersonCharacter.HandControlMode.none){
			carried = Utils.IsParentInHierarchy(riftObject.transform, Player.instance.transform);
		}else{
			//are the hands holding this object
			if(Player.instance.leftHand.GetCollectable() != null)
				carried = Player.instance.leftHand.GetCollectable() == riftObject;

			if(!carried && Player.instance.rightHand.GetCollectable() != null)
				carried = Player.instance.rightHand.GetCollectable() == riftObject;
		}


		// Latches on the first carry. The idle-reset check below only runs after that.
		if(carried && !hasBeenCarried){
			hasBeenCarried = true;
		}


		if(effectsOnlyWhenCarried)
		{
			if(carried){
				cubeEffect.visibilityDistance = 3f;
				if(!extraSoundsPlaying && extraSounds != null && extraSounds.Length > 0){
					SetExtraSounds(true);
				}
			}
			else{
				cubeEffect.visibilityDistance = 0f;
				if(extraSoundsPlaying){
					SetExtraSounds(false);
				}
			}
		}


		if (dist > radius)
		{
			StopPresenceEffect();
		}


		//visual effect only exists when main light is set up
		if(mainLight != null){
			// Ease-out curve scaled by 1.2. Brightness 0.5 gives intensity 0.9.
			mainLight.intensity = (1f - (1f-brightness)*(1f-brightness) ) * 1.2f;
		}


		if (!riftActivated)
		{
			// Cleared every frame, so the rift only charges while a symbol stays in view.
			targetVisibility = 0f;

			activeSymbol = null;

			if (carried)
            {
               
				float highestVisibility = 0f;

				//show symbols that player is looking at
				for(int i = 0; i < symbolRenderers.Length; i ++)
				{
					Renderer r = symbolRenderers[i];
					// symbolLights must have at least as many entries as symbolRenderers, paired
					// by index.
					Light l = symbolLights[i];

					float angle = Vector3.Angle(r.transform.forward, Player.instance.GetCameraPos() - r.transform.position);
					if(angle < MIN_SHOW_ANGLE)
					{
						// 1 when the symbol faces the camera straight on, 0 at 60°; 30° gives 0.5.
						float visibility = (MIN_SHOW_ANGLE-angle)/MIN_SHOW_ANGLE;
						if(visibility > highestVisibility){
							highestVisibility = visibility;

							targetVisibility = 1f;

							activeSymbol = symbolRenderers[i].transform;
						}
						
						r.enabled = true;
						l.enabled = true;
					}
				}

				// Charge rate 0.2 + 5v³ per second, e.g. 0.825 at v=0.5 and 5.2 at v=1. At the
				// floor rate a full charge takes 5 s.
				visibilityIncreaseSpeed = 0.2f + highestVisibility*highestVisibility*highestVisibility*5f;
			}

			
			
			//increase fx visibility according to player looking
			currentVisibility = Mathf.MoveTowards(currentVisibility, targetVisibility, Time.deltaTime * (targetVisibility > currentVisibility ? visibilityIncreaseSpeed : 0.5f));
			
			// Visibility falls at 0.5 per second whenever the target is not above it.
			if(!Player.instance.triggerRiftTransitionOnPickup){
				SetVisibility(currentVisibility);
			}

			//activate rift if all symbols are visible enough
			if(!Player.instance.triggerRiftTransitionOnPickup && currentVisibility >= REQUIRED_VISIBILITY && !riftActivated && !Player.instance.IsRiftTransitioning())
			{
				// Set before the transition starts so it fires once. Only
				// ResetObjectToOriginalLocation clears it.
				riftActivated = true;
				
				targetVisibility = 0f; //set symbols to invisible

				//make player teleport to alternate reality
				Player.instance.StartRiftTransition(this);

				// Room names are compared case-insensitively.
				if(riftObject.GetParentRoomName().ToLower() == "study"){
					StatsTracker.riftInLibraryUsed = true;
				}
				else if(riftObject.GetParentRoomName().ToLower() == "ventilation shaft"){
					StatsTracker.riftInShaftUsed = true;
				}
			}
		}
		


		if( particles != null ){
			// Assumes a RiftMesh child whenever particles are assigned.
			particles.scale = cubeEffect.GetBrightness();
		}

		if( useBouncing && !effectsOnlyWhenCarried ){
			// Bouncing only runs while not floating and within radius + 3.5.
			bounceRigidbody.enableBouncing = (!floatStuff && dist < radius + 3.5f);
		}


		//hum volume
		if (!riftActivated && ( !effectsOnlyWhenCarried || carried ) && dist < radius + 2f)
		{
			// With radius 5: distance 0 gives 0.18, and 3.5 gives 0.045.
			float closeness = 1f - dist / (radius + 2f);
			targetHumVolume = closeness * closeness * 0.18f;
		}
		else if(humSound != null && humSound.IsPlaying()){
			targetHumVolume = 0f;
		}


		// Fades at 0.5 per second; from 0.18 to silent in 0.36 s.
		currentHumVolume = Mathf.MoveTowards(currentHumVolume, targetHumVolume, Time.deltaTime*0.5f);

		//turn sound on/off according volume
		if(currentHumVolume > 0f){
			if(humSound == null || !humSound.IsPlaying()){
				// A new instance is started whenever the previous one has stopped.
				humSound = Sound.PlaySound("Rift 2 hum", gameObject);
			}
			humSound.SetVolume(currentHumVolume);
		}else if(currentHumVolume == 0f && humSound != null && humSound.IsPlaying()){
			humSound.Stop();
		}


		if(extraSoundsPlaying){
			foreach(Sound s in extraSounds){
				s.GetSoundRef().SetVolume(s.volume*(1f - (dist/radius)));
			}
		}


		//make whisper volume dynamic: 1) depending on distance, 2) depending on how visible the symbols are.
		if(!riftActivated && dist < 1.5f){
			// Within 1.5 units, e.g. 0.75 away gives 0.5 × max(0.3, visibility).
			float distWhisperVolume = (1.5f - dist)/1.5f;
			targetWhisperVolume = distWhisperVolume * Mathf.Max(0.3f, currentVisibility);
		}else if(whisperSound != null && whisperSound.IsPlaying()){
			targetWhisperVolume = 0f;
		}

		currentWhisperVolume = Mathf.MoveTowards(currentWhisperVolume, targetWhisperVolume, Time.deltaTime*0.5f);

		if(currentWhisperVolume > 0f){
			if(whisperSound == null || !whisperSound.IsPlaying()){
				whisperSound = Sound.PlaySound("rift_whispers_01", gameObject);
			}
			whisperSound.SetVolume(currentWhisperVolume);
		}else if(currentWhisperVolume == 0f && whisperSound != null && whisperSound.IsPlaying()){
			whisperSound.Stop();
		}
		


		//teleport rift item to original location if it's been moved too far
		if(maxDistanceFromOriginalSpot > 0f)
		{
			float distFromOriginalSpot = Vector3.Distance(transform.position, originalPosition);

			// Shaking starts at 70% of the limit, e.g. 7 of 10.
			float teleportBackDistance = maxDistanceFromOriginalSpot*0.7f;

			if(distFromOriginalSpot > teleportBackDistance)
			{
				//Start shaking effect to tell player that the object is being sucked back
				if(Utils.IsParentInHierarchy(transform, Player.instance.transform)){

					// 0 at the 70% mark, 1 at the limit.
					float shakePower = (distFromOriginalSpot-teleportBackDistance)/(maxDistanceFromOriginalSpot - teleportBackDistance);
					
					//up to 20Hz
					float freq = (20f*2f*Mathf.PI)*(1f-(1f-shakePower)*(1f-shakePower));

					//amplitude up to 2.5 centimeter
					float amplitude = shakePower*0.025f;

					Vector3 shakeAmount = new Vector3( Mathf.Sin(Time.time*freq)*amplitude , Mathf.Sin(3.1f+Time.time*freq*1.1f)*amplitude,  Mathf.Sin(7.3f+Time.time*freq*0.93f)*amplitude );

					// Replaces the carried position each frame with the carry joint plus the
					// shake.
					riftObject.transform.position = Player.instance.objectCarryJoint.transform.position + shakeAmount;
				}
				

				//teleport the object back when it has been moved away far enough
	        	if(distFromOriginalSpot > maxDistanceFromOriginalSpot){
					
					TeleportBack();

		        }

			}
		}


		//check if rift item has been moved. If not, reset the location
		if(Time.time > movedTimer && !riftActivated && hasBeenCarried){

			// Checked once every moveCheckRate seconds.
			movedTimer = Time.time + moveCheckRate;

			float movedAmount = Vector3.Distance(riftObject.transform.position, lastMovedPos);

			//teleport back if rift item isn't under any surface
			RaycastHit hit = new RaycastHit();
			bool underGround = true; //is the item under free space?
			// underGround stays true only when the line to 1 unit above the original spot is
			// unobstructed.
			if(Physics.Linecast(riftObject.transform.position, originalPosition + Vector3.up, out hit))
			{
				underGround = false;
			}

			// Sends the item back when it has moved under 0.1 in one interval, the line is blocked
			// and it is not carried.
			if(movedAmount < 0.1f && !underGround && !carried){
					TeleportBack();
			}
			
			lastMovedPos = transform.position;
		}

    }

    /// <summary>
    /// Drops the item and puts it 1 unit above its spot. Unlike ResetObjectToOriginalLocation,
    /// riftActivated is left unchanged.
    /// </summary>
    private void TeleportBack()
    {
        StopPresenceEffect();

		//drop the item first if player is holding it
		if(Utils.IsParentInHierarchy(transform, Player.instance.transform)){
			Player.instance.DropObject(0f, false);
		}

		//reset target rigitbody position and velocity
		riftObject.transform.position = originalPosition + Vector3.up;

		if(riftObject.GetComponent<Rigidbody>() != null)
		{
			riftObject.GetComponent<Rigidbody>().velocity = Vector3.zero;
			riftObject.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
		}
	
		riftObject.SetParentRoom(originalRoom, true); //teleport back to original room
    }

	public Transform GetActiveSymbol(){
		return activeSymbol;
	}
	
	//loop trough symbols and set visibility according to "visibility"
	private void SetVisibility(float visibility)
	{
		// Symbols switch off only at exactly 0. Disabled ones stay off at other values.
		for(int i = 0; i < symbolRenderers.Length; i++)
		{
			Renderer r = symbolRenderers[i];

			if(r.enabled && visibility > 0f)
			{
				Light l = symbolLights[i];
				
				l.intensity = visibility*5f;
				// Renderer.material gives each renderer its own material instance.
				r.material.color = l.color * visibility*2f;
			}
			else if(visibility == 0f)
			{
				r.enabled = false;
				symbolLights[i].enabled = false;
			}
		}
	}
	
	//start floating stuff if player gets close to the object
	void OnTriggerEnter(Collider other)
	{
		Collectable rigidbodyCollectable = null; //check if object being detected has rigidbody and collectable, add them to the floating list

		if(other.attachedRigidbody != null){
			rigidbodyCollectable = other.attachedRigidbody.gameObject.GetComponent<Collectable>();
		}

		// The rift item and QuestItems never join the floating list.
		if(rigidbodyCollectable != null && rigidbodyCollectable.gameObject != riftObject.gameObject && !(rigidbodyCollectable is QuestItem))
		{
			
			bool alreadyFloating = false;

			foreach(FloatingObject fo in floatingObjects)
			{
                if(rigidbodyCollectable == fo.collectable)
				{
					alreadyFloating = true;
					break;
				}
			}

			if(!alreadyFloating){

				// Random orbit direction and distance; the angular drag is saved to restore on
				// exit.
				floatingObjects.Add( new FloatingObject(rigidbodyCollectable, UnityEngine.Random.value < 0.5f ? Vector3.down : Vector3.up, 0.7f + UnityEngine.Random.value*1.4f, rigidbodyCollectable.GetRigidBody().angularDrag) );
				
				//only affect object thats' inside trigger area
				if(floatStuff){
					// Once floating is active, newcomers float immediately.
					rigidbodyCollectable.GetRigidBody().useGravity = false;
					rigidbodyCollectable.GetRigidBody().angularDrag = 2f;
					rigidbodyCollectable.GetRigidBody().AddTorque(UnityEngine.Random.insideUnitSphere*5f);
				}
	        	
	        }

        }
        
        
        //make item float around if player ever gets inside area, but only if cubeeffect is always visible for the player
        if(other.gameObject == Player.instance.gameObject && !effectsOnlyWhenCarried){
			StartObjectFloating();
		}
    }

	private void StartObjectFloating()
	{
		// Called from both FixedUpdate and OnTriggerEnter, so it must be idempotent.
		if(floatStuff){
			return;
		}

		// Stops a pending DropStuffSlowly from turning gravity back on mid-float.
		StopCoroutine("DropStuffSlowly");

		Sound.ApplyMixerSnapshot(Singleton<AudioConfig>.instance.snapShotRiftEffect, 0.5f);

		//make player breath deeper
		float presence = Mathf.Clamp01( Vector3.Distance(Player.instance.transform.position, transform.position)/2f );

		BreathingSound.instance.SetEntityPresence(presence);

		foreach(FloatingObject fo in floatingObjects)
		{
       		fo.collectable.GetRigidBody().WakeUp();
        	fo.collectable.GetRigidBody().useGravity = false;
        	fo.collectable.GetRigidBody().angularDrag = 2f;
        	fo.collectable.GetRigidBody().AddTorque(UnityEngine.Random.insideUnitSphere*5f);
        	fo.collectable.GetRigidBody().MovePosition(fo.collectable.GetRigidBody().position + Vector3.up * 0.01f);
		}

		floatStuff = true;

		//activate lights
		if(mainLight != null)
            mainLight.enabled = true;

        // Absolute values, restored to 1.0 in StopPresenceEffect, so they never stack.
        Player.instance.SetMovementMultiplier(0.5f);
        Player.instance.SetGravityMultiplier(0.5f);

        SetExtraSounds(true);
    }


    void OnTriggerExit(Collider other)
    {
        //check if an item is exiting the trigger area by looping trough items in the list
        Collectable rigidbodyCollectable = null;

		if(other.attachedRigidbody != null){
			rigidbodyCollectable = other.attachedRigidbody.gameObject.GetComponent<Collectable>();
		}

		if(rigidbodyCollectable != null && rigidbodyCollectable.gameObject != riftObject.gameObject)
		{
		
			for(int i = 0; i < floatingObjects.Count; i++) 
			{
                if(rigidbodyCollectable == floatingObjects[i].collectable) 
				{
                    if(rigidbodyCollectable != Player.instance.HasCarriedCollectable(rigidbodyCollectable)){
		                   // Carried objects keep gravity off.
		                   rigidbodyCollectable.GetRigidBody().useGravity = true; //don't let the object fall if it's being carried.
		            }

		            rigidbodyCollectable.GetRigidBody().angularDrag = floatingObjects[i].originalAngularDrag;
                    // Break right after RemoveAt so the shifted index is never used.
                    floatingObjects.RemoveAt(i);
					break;
				}
			}
            
		}

		//turn floating effect off if player exits
        if(other.gameObject == Player.instance.gameObject){
			StopPresenceEffect();
		}

	}
    

    /// <summary>
    /// immediate restores gravity at once. OnDisable uses it because a coroutine cannot run on a
    /// disabled behaviour.
    /// </summary>
    private void StopPresenceEffect(bool immediate = false)
    {
    	//don't do anything if rift hasn't been activated in the first place
    	if(!floatStuff){
            return;
        }

        // Singletons are null-checked since this also runs from OnDisable during teardown.
        if(Singleton<AudioConfig>.instance != null)
        	Sound.ApplyMixerSnapshot(Singleton<AudioConfig>.instance.snapShotNormal, Player.instance.IsRiftTransitioning() ? 2f : 1f);

        if(BreathingSound.instance != null){
            BreathingSound.instance.SetEntityPresence(0f);
        }

    	if(immediate){
    		
			foreach(FloatingObject fo in floatingObjects)
			{
				if(fo.collectable != Player.instance.HasCarriedCollectable(fo.collectable)){
		        	fo.collectable.GetRigidBody().useGravity = true;
		        	fo.collectable.GetRigidBody().angularDrag = fo.originalAngularDrag;
		        }
			}

			if(riftObject != Player.instance.HasCarriedCollectable(riftObject)){
				riftObject.GetRigidBody().useGravity = true;
			}
		}
		else if(floatStuff)
		{
			foreach(FloatingObject fo in floatingObjects){

				fo.collectable.GetRigidBody().angularDrag = fo.originalAngularDrag;
			}

			StartCoroutine("DropStuffSlowly");
		}
			

	    floatStuff = false;

	    if(mainLight != null)
			mainLight.enabled = false;
		
		if(Player.instance != null){
	        Player.instance.SetMovementMultiplier(1.0f);
			Player.instance.SetGravityMultiplier(1.0f);
		}

		if(useBouncing)
        	bounceRigidbody.enableBouncing = false;

		SetExtraSounds(false);
    }


	//slowly adjust stuff to it's original physical state
	IEnumerator DropStuffSlowly(){

		// 30 steps of 0.05 s over 1.5 s. The last step turns gravity on for every object not
		// carried.
		float timer = 0f;

	    while(timer < 1.5f)
        {
			foreach(FloatingObject fo in floatingObjects)
			{
				//only drop the object if the player isn't carrying it
				if(fo.collectable != Player.instance.HasCarriedCollectable(fo.collectable)){
		        	// Each object drops on a small random chance, once below timer²×3 in height,
		        	// or on the last step.
		        	if(UnityEngine.Random.value*1.5f*2f < 0.05f || fo.collectable.transform.position.y < timer*timer*3f || timer+0.05f >= 1.5f)
		        		fo.collectable.GetRigidBody().useGravity = true;
		        }

			}
		
            timer += 0.05f;
            yield return new WaitForSeconds(0.05f);
        }

        //make gravity affect the item finally if it's not carried by player
        if(riftObject != Player.instance.GetCarriedCollectable())
        	riftObject.GetRigidBody().useGravity = true;
	}

	private void SetExtraSounds(bool on)
	{
		// Repeated calls with the same state do nothing, so sounds are not restarted.
		if(on == extraSoundsPlaying)
			return;

		extraSoundsPlaying = on;

		if(extraSounds != null && extraSounds.Length > 0)
		{
			foreach(Sound s in extraSounds){
				if(on){
					s.Play();
				}else{
					s.Stop();
				}
			}
		}

		if(reverbZone != null)
			reverbZone.enabled = on;

		//mute the helmet light sounds and switch the helmet lights along with the rift FX
		if(Singleton<Helmet>.instance != null)
		{
			// Helmet light sounds are muted while the rift effects are on.
			Singleton<Helmet>.instance.lightBattery.enableSounds = !on;
			Singleton<Helmet>.instance.lightOxygen.enableSounds = !on;
			Singleton<Helmet>.instance.lightPressure.enableSounds = !on;
			Singleton<Helmet>.instance.lightTransmission.enableSounds = !on;

			Singleton<Helmet>.instance.SetBatteryLight(on);
			Singleton<Helmet>.instance.SetOxygenLight(on);
			Singleton<Helmet>.instance.SetPressureLight(on);
			Singleton<Helmet>.instance.SetTransmissionLight(on);
		}
		
	}

    /// <summary>
    /// Per-object float state, including the angular drag to restore.
    /// </summary>
    private class FloatingObject
    {
		public Collectable collectable;
		public Vector3 rotationAxis;
		public float orbitDistance;
		public float originalAngularDrag;
		
		public FloatingObject(Collectable c, Vector3 axis, float dist, float aDrag) {
			collectable = c;
			rotationAxis = axis;
			orbitDistance = dist;
			originalAngularDrag = aDrag;
		}
	}

	void OnDisable()
    {
        StopPresenceEffect(true);

        if(humSound != null && humSound.IsPlaying()){
			humSound.Fadeout(1f);
		}

		if(whisperSound != null && whisperSound.IsPlaying()){
			whisperSound.Stop();
		}

        SetExtraSounds(false);
    }


    //reset object rigibody position and velocity manually.
    public void ResetObjectToOriginalLocation()
    {
    	// Places the item exactly on its spot and re-arms the rift.
    	riftObject.transform.position = originalPosition;

		if(riftObject.GetComponent<Rigidbody>() != null)
		{
			riftObject.GetComponent<Rigidbody>().velocity = Vector3.zero;
			riftObject.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
		}
	
		riftObject.SetParentRoom(originalRoom, true); //teleport back to original room

		riftActivated = false;
    }

}
