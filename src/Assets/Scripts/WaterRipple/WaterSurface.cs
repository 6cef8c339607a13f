/*
 * Couples a mesh to a WaterSimulation: world-space copies of the mesh vertices and the connection
 * text build the simulation, which then runs on a thread-pool thread. A coroutine waits for each
 * published frame, writes the heights into the mesh's local z and requests the next frame, while
 * Update feeds the simulation a real-time clock. Ripples come from PlayerInteraction events,
 * trigger entries and collisions, the latter two scaled by kinetic energy. Disabling stops the
 * worker and the coroutine; enabling again builds a fresh simulation.
 */
using UnityEngine;
using System.Collections;
using System.Threading;

namespace WaterRipple
{
    [RequireComponent(typeof(PlayerInteraction))]
    public class WaterSurface : MonoBehaviour
    {

        public TextAsset m_connectionData;
        public float m_maxWaveHeight = 1;
        public float m_dampening = 0.95f;
        public float m_forceStrenght = 0.0001f;
        public float m_refreshRate = 0.02f;
        public bool m_interpolate = true;
        public float m_splashExtraForce = 40;
        public WaterSimulation m_water;

        public GameObject m_splashEffect;


        MeshFilter m_meshFilter;
        Mesh m_mesh;

        Vector3[] m_vertices;
        Vector3[] m_wsVertices;
        Vector3[] m_newVertices;

        PlayerInteraction m_playerInteraction;

        void Start()
        {
            m_meshFilter = GetComponent<MeshFilter>();
            m_mesh = m_meshFilter.mesh;
            m_vertices = m_mesh.vertices;

            m_newVertices = new Vector3[m_mesh.vertexCount];
            m_wsVertices = new Vector3[m_mesh.vertexCount];
            for (int i = 0; i < m_mesh.vertexCount; i++)
            {
                m_wsVertices[i] = transform.TransformPoint(m_vertices[i]);
            }


            CreateWaterSimulation();
        }

        private void CreateWaterSimulation()
        {
            // OnEnable runs before Start, so on the first enable m_wsVertices is still null and
            // creation waits for Start.
            if (m_wsVertices == null)
            {
                return;
            }
            if (m_water == null)
            {
                // A new simulation is built only when none exists. OnEnable sets it to null first
                // because a stopped worker does not restart.
                m_water = new WaterSimulation(m_wsVertices, m_connectionData.text, m_dampening, m_refreshRate);
            }

            m_playerInteraction = GetComponent<PlayerInteraction>();
            m_playerInteraction.OnAddRipple += m_playerInteraction_OnAddRipple;
            // The worker runs UpdateSimulation until OnDisable calls StopSimulation.
            ThreadPool.QueueUserWorkItem(m_water.UpdateSimulation);
            StartCoroutine(MeshUpdate());
        }

        private void m_playerInteraction_OnAddRipple(Vector3 position)
        {
            // Player touches use a fixed pulse of 10 × m_forceStrenght over a radius of 0.1.
            m_water.AddRipple(position, 10 * m_forceStrenght, 0.1f);
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.I))
            {
                m_interpolate = !m_interpolate;
            }

            // Real time keeps the simulation's step timing independent of Time.timeScale.
            m_water.CurrentTime = Time.realtimeSinceStartup;
            m_water.Interpolate = m_interpolate;
        }

        void OnEnable()
        {
            if (m_wsVertices != null)
            {
                m_water = null;
            }
            CreateWaterSimulation();
        }

        void OnDisable()
        {
            m_water.StopSimulation();
            StopAllCoroutines();
            m_playerInteraction.OnAddRipple -= m_playerInteraction_OnAddRipple;
        }

        void OnTriggerEnter(Collider c)
        {
            Transform parent = c.gameObject.transform.parent;
            if (parent == null) return;

            // The rigidbody is looked up on the collider's parent; entries with no parent, or with
            // no rigidbody on it, are ignored.
            Rigidbody r = parent.gameObject.GetComponent<Rigidbody>();
            if (r == null)
            {
                return;
            }

            // Kinetic energy is scaled by m_forceStrenght, so mass 2 at 3 m/s gives 9 × 0.0001 =
            // 0.0009. The ripple radius is the half-diagonal of the collider's bounds.
            float impactForce = 0.5f * r.mass * Mathf.Pow(r.velocity.magnitude, 2) * m_forceStrenght;
            m_water.AddRipple(r.worldCenterOfMass, impactForce, c.bounds.extents.magnitude);

            {
                GameObject splash = GameObject.Instantiate(m_splashEffect);
                splash.transform.position = r.worldCenterOfMass;
                ParticleBirth pb = splash.GetComponent<ParticleBirth>();
                // The splash receives the same energy scaled by m_splashExtraForce, so 0.0009 × 40
                // = 0.036.
                pb.SpawnParticles(impactForce * m_splashExtraForce);
            }
        }

        void OnCollisionEnter(Collision col)
        {
            // Unlike the trigger path, the rigidbody is taken from the colliding object itself,
            // and the ripple is centred on the mean of the contact points.
            Collider collider = col.gameObject.GetComponentInChildren<Collider>();
            Rigidbody r = col.gameObject.GetComponent<Rigidbody>();
            float impactForce = 0.5f * r.mass * (r.velocity.magnitude * r.velocity.magnitude) * m_forceStrenght;

            Vector3 avgContactPoint = Vector3.zero;

            for (int i = 0; i < col.contacts.Length; i++)
            {
                avgContactPoint += col.contacts[i].point;
            }

            avgContactPoint /= col.contacts.Length;

            m_water.AddRipple(avgContactPoint, impactForce, collider.bounds.extents.magnitude);
        }

        void OnCollisionStay(Collision col)
        {
        }

        IEnumerator MeshUpdate()
        {
            while (true)
            {
                // Waits until the worker publishes a frame. RequestNewFrame then clears Ready, so
                // each frame is applied to the mesh once.
                while (!m_water.Ready)
                {
                    yield return null;
                }
                MeshGeoUpdate();
                m_water.RequestNewFrame();
            }
        }

        void MeshGeoUpdate()
        {
            for (int i = 0; i < m_mesh.vertexCount; i++)
            {
                m_newVertices[i] = m_vertices[i];
                // Heights go into local z, so the mesh's z axis is treated as up; x and y always
                // come from the original vertices.
                m_newVertices[i].z = m_water.Heights[i];
            }

            m_mesh.vertices = m_newVertices;
            // Bounds and normals are recomputed because the vertices moved, which keeps culling
            // and lighting correct.
            m_mesh.RecalculateBounds();
            m_mesh.RecalculateNormals();
        }


    }
}
