/*
 * Simulates a drifting sand field around a followed transform and draws it each frame without
 * creating GameObjects. Each particle stores its position relative to the follower's position at
 * spawn time, flattened to y = 0, so the field travels with the player while particles keep their
 * own offsets. Each Update first advances every particle through gravity, noise, a terrain clamp
 * and a z wrap, respawning it at the +x edge when it leaves the square of side radius. It then
 * submits one DrawMesh call per particle in front of the player. Start needs a Terrain assigned;
 * without one the component disables itself before any particle exists.
 */
using UnityEngine;


public class SandParticles : RoomItem
{
    public Mesh sandMesh;
    public Material sandMaterial;


    public int numParticles = 500;
    public float gravity = 0.1f;
    public float minScale = 1;
    public float maxScale = 1;
    /// <summary>
    /// Side length of the square field, centred on the spawn position, in which particles live; a
    /// value of 0 is treated as 0.02 in UpdateParticles.
    /// </summary>
    public float radius;
    public float maxHeightAdd = 0.25f;
    public float minHeightAdd = 0;

    public Terrain terrain;
    public Transform followTransform;

    /// <summary>
    /// At 60 fps this gives one unit of step per frame, so a particle with speed 0.5 to 1 moves 0.5
    /// to 1 m per frame.
    /// </summary>
    public float globalParticleSpeed = 60f; // m/s

    /// <summary>
    /// World z above which a particle is pushed back by one field length in UpdateParticles.
    /// </summary>
    public float zLimit = -15f;

    /// <summary>
    /// Per-particle state: position is relative to spawnPlayerPosition, and speed is measured in
    /// steps of globalParticleSpeed * deltaTime, not in metres per second.
    /// </summary>
    public class SandParticle
    {
        public Vector3 position;
        public Vector3 spawnPlayerPosition;
        public Vector3 speed;
        public Vector3 scale;
        public Quaternion rotation;
        public float heightAdd;
        public Vector3 deltaPos;
        public MaterialPropertyBlock mpb;
    }
    public SandParticle[] particles;

    static int counter;

    private void Start()
    {
        if (terrain == null)
        {
            Debug.LogError("SandParticles doesn't have Terrain attached. Disabling component");
            this.enabled = false;
            return;
        }

        // Falls back to the player's transform when no follow target is set, so Player.instance
        // must exist by the time Start runs.
        if (followTransform == null)
        {
            followTransform = Player.instance.transform;
        }

        InitParticles();
    }

    private void Update()
    {
        // The terrain check keeps Update away from particles, which stay null when Start returned
        // early.
        if (terrain == null)
        {
            return;
        }
        UpdateParticles();

        SubmitParticles();
    }

    void InitParticles()
    {
        // init particle system
        particles = new SandParticle[numParticles];
        for (int i = 0; i < particles.Length; i++)
        {
            particles[i] = CreateParticle();
        }
    }

    SandParticle CreateParticle()
    {
        // create particle
        SandParticle particle = new SandParticle();

        float fieldSize = 1f;
        // With fieldSize 1, x and z are uniform in [-radius/2, radius/2); with radius 20 that is
        // -10 to 10.
        Vector3 pos = new Vector3(-radius * 0.5f * fieldSize + Random.value * fieldSize * radius, 0, -radius * 0.5f * fieldSize + Random.value * radius * fieldSize);
        pos.y = SampleHeight(pos);

        // Zeroing y makes relative y equal to world y, which lets UpdateParticles compare
        // particle.position.y directly with a world terrain height.
        particle.spawnPlayerPosition = followTransform.position;
        particle.spawnPlayerPosition.y = 0;
        particle.position = pos;
        // Initial velocity points along -x with magnitude 0.5 to 1, so particles cross the field
        // from the +x edge toward -x.
        particle.speed = Vector3.left * (0.5f + 0.5f * Random.value);

        // random scale
        float size = Random.Range(minScale, maxScale);
        particle.scale = new Vector3(size, size, size);

        // random rotation
        particle.rotation = Quaternion.Euler(Random.value * 360f, Random.value * 360f, Random.value * 360f);

        particle.heightAdd = Random.Range(minHeightAdd, maxHeightAdd);

        // The scale vector is not passed to DrawMesh; size reaches the material only through this
        // _Scale property.
        particle.mpb = new MaterialPropertyBlock();
        // only scale for now
        particle.mpb.SetFloat("_Scale", size);

        return particle;
    }

    float SampleHeight(Vector3 position)
    {
        // Terrain.SampleHeight returns a height relative to the terrain's origin, so the terrain's
        // world y is added to get a world height.
        return terrain.SampleHeight(position) + terrain.transform.position.y;
    }

    void UpdateParticles()
    {
        float halfRadius = radius * 0.5f;
        // A zero radius would make the z-wrap loop below step by 0, so a tiny field is used
        // instead.
        if (halfRadius == 0) halfRadius = 0.01f;

        float moveSpeed = globalParticleSpeed * Time.deltaTime;
        // Returning when no time passed, for example with a time scale of 0, also prevents the
        // division by moveSpeed further down.
        if (moveSpeed == 0) return;

        // move particles
        for (int i = 0, len = particles.Length; i < len; i++)
        {
            SandParticle particle = particles[i];

            Vector3 oldPos = particle.position;

            // Gravity changes speed in per-second terms, while position moves by speed times
            // moveSpeed.
            particle.speed.y -= gravity * Time.deltaTime;
            particle.position += particle.speed * moveSpeed;

            // add some noise
            float iOffset = i * 0.0387f;
            // Per-index sine offsets on y and z give each particle its own wobble, capped at 0.01
            // per frame.
            particle.position += 0.01f * new Vector3(
                0,
                Mathf.Sin(iOffset * 1.11f + Time.time * 2.53f),
                Mathf.Sin(iOffset * 1.21f + Time.time * 3.32f));

            Vector3 realPos = particle.spawnPlayerPosition + particle.position;
            float terrainHeight = SampleHeight(realPos) ;
            // Because spawn y is 0, relative y compares directly with the world terrain height, so
            // particles ride over the ground instead of sinking into it.
            if (terrainHeight > particle.position.y)
            {
                particle.position.y = terrainHeight;
            }

            // calculate new speed (by position difference)
            Vector3 delta = particle.position - oldPos;
            // Deriving speed from the actual displacement folds the terrain push-up and the noise
            // back into the velocity for the next frame.
            particle.speed = delta / (moveSpeed);

            particle.rotation.eulerAngles = new Vector3(
                360 * Mathf.Sin(iOffset * 0.234f + Time.time * 1.689f),
                360 * Mathf.Sin(iOffset * 0.4383f + Time.time * 1.234f),
                360 * Mathf.Sin(iOffset * 0.6589f + Time.time * 1.54f));


            // Pushes a particle back by one field length until its world z is at or below zLimit.
            // For example, with zLimit -15, spawn z -10, radius 20 and relative z 0, one step
            // gives relative z -20, which is world z -30.
            while (particle.spawnPlayerPosition.z + particle.position.z > zLimit)
            {
                particle.position.z -= halfRadius * 2f;
            }

            // The chained checks flag a particle outside the square on x or z, stopping at the
            // first side it fails.
            bool outOfBounds = false;
            if (particle.position.x < -halfRadius)
            {
                outOfBounds = true;
            }
            else if (particle.position.x > halfRadius)
            {
                outOfBounds = true;
            }
            else if (particle.position.z < -halfRadius)
            {
                outOfBounds = true;
            }
            else if (particle.position.z > halfRadius)
            {
                outOfBounds = true;
            }

            if (outOfBounds)
            {
                // Respawns the particle on the +x edge at a random z and re-anchors it to the
                // follower's current flattened position, so the field keeps up with a moving
                // player. The pushed-back particle from the example above, at z -20 and below
                // -radius/2, also lands here.
                particles[i].position.x = radius * 0.5f;
                particles[i].position.z = -radius * 0.5f + Random.value * radius;
                particles[i].position.y = SampleHeight(particles[i].position);
                particles[i].spawnPlayerPosition = followTransform.position;
                particles[i].spawnPlayerPosition.y = 0;
                particle.speed = Vector3.left * (0.5f + 0.5f * Random.value);
            }
        }
    }

    void SubmitParticles()
    {
        // finally draw particles
        foreach (var particle in particles)
        {
            Vector3 realPos = particle.spawnPlayerPosition + particle.position;
            // Particles that Utils.IsInFront rejects for the player's transform are not drawn.
            if (!Utils.IsInFront(Player.instance.transform, realPos))
            {
                continue;
            }
            
            // Each particle is drawn on this object's layer for all cameras, using submesh 0 and
            // its own property block, with shadow casting off and shadow receiving on.
            Graphics.DrawMesh(sandMesh, realPos, particle.rotation, sandMaterial, this.gameObject.layer, null, 0, particle.mpb,
                false, true);
        }
    }

}
