/*
 * Sprays a burst of particles from random points on a horizontal disc around the particle system,
 * aiming each along an upward, randomly tilted ray and launching it toward where that ray meets a
 * target collider. The game object is then removed a fixed real-time interval after the burst
 * began.
 */
using UnityEngine;

namespace WaterRipple
{
    public class ParticleBirth : MonoBehaviour
    {

        public ParticleSystem m_system;
        public Collider m_collider;
        public float m_birthRadius;
        public float m_spawnRadius = 5.0f;
        public int m_particleCount = 1000;
        public float m_extraEmitForce = 3;

        /// <summary>
        /// Real time of the latest burst; it stays 0 until SpawnParticles runs, so Update measures
        /// from startup until then.
        /// </summary>
        private float m_startTimer;
        private float m_duration = 10;

        void Start()
        {
            m_system.Play();
        }

        public void SpawnParticles(float impactForce)
        {
            m_startTimer = Time.realtimeSinceStartup;

            // Clearing first means each call replaces the previous burst instead of adding to it.
            m_system.Clear();

            for (int i = 0; i < m_particleCount; i++)
            {
                Vector2 rand = Random.insideUnitCircle * m_birthRadius;
                // The disc lies in the XZ plane at the system's height.
                Vector3 origin = new Vector3(rand.x, 0, rand.y) + m_system.transform.position;
                Vector3 dir = GetDirection(origin);

                Ray ray = new Ray(origin, dir);

                RaycastHit hit;
                // Rays that miss the collider emit nothing, so a burst can hold fewer than
                // m_particleCount particles.
                if (m_collider.Raycast(ray, out hit, 10000f))
                {
                    Vector3 dist = hit.point - ray.origin;
                    Vector3 tmp = (dist.normalized * dist.magnitude);
                    // The velocity is the whole origin-to-hit vector, so a hit twice as far away
                    // gives a particle twice as fast.
                    m_system.Emit(origin, tmp * m_extraEmitForce, m_system.startSize, m_system.startLifetime, m_system.startColor);
                    Debug.DrawRay(origin, tmp, Color.white, 1);
                }
            }
        }

        Vector3 GetDirection(Vector3 p)
        {
            // The vertical part is fixed at 1, so with radius 5 the ray leans at most about 79
            // degrees from straight up.
            Vector2 rand = Random.insideUnitCircle * m_spawnRadius;
            Vector3 pos = p + new Vector3(rand.x, 1, rand.y);

            return (pos - p).normalized;
        }

        void Update()
        {
            if (Time.realtimeSinceStartup - m_startTimer > m_duration)
            {
                Destroy(this.gameObject);
            }
        }
    }
}
