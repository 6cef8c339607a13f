/*
 * Runs a height-field ripple simulation on a worker thread over a mesh whose vertex adjacency
 * comes from a text description. Each vertex keeps two heights used in turn: a new value is the
 * average of its neighbours' latest heights minus its own older height, damped, and the two are
 * then swapped. The main thread sets CurrentTime, waits for Ready, reads Heights and calls
 * RequestNewFrame. UpdateSimulation polls every 8 ms and publishes either a full step, once the
 * time step has passed, or an interpolated frame. Border vertices are skipped by the step and by
 * ripples; AddBorders marks extra ones for a single published frame.
 */
using UnityEngine;
using System.Threading;

namespace WaterRipple
{
    /// <summary>
    /// Per-vertex simulation state. Connections holds neighbour positions in the simulation's
    /// vertex array, and FixedBorder marks borders that survive ResetBorders.
    /// </summary>
    public struct WaterVertex
    {
        public int Index
        {
            get { return m_index; }
            set { m_index = value; }
        }
        public int[] Connections
        {
            get { return m_connections; }
            set { m_connections = value; }
        }
        public float Height
        {
            get { return m_height; }
            set { m_height = value; }
        }
        public float OldHeight
        {
            get { return m_oldHeight; }
            set { m_oldHeight = value; }
        }
        public float Velocity
        {
            get { return m_velocity; }
            set { m_velocity = value; }
        }
        public bool Border
        {
            get { return m_border; }
            set { m_border = value; }
        }
        public bool FixedBorder
        {
            get { return m_fixedBorder; }
            set { m_fixedBorder = value; }
        }

        private int m_index;
        private int[] m_connections;

        private float m_oldHeight;
        private float m_height;
        private float m_velocity;
        private bool m_border;
        private bool m_fixedBorder;

        public WaterVertex(int index, int[] connections)
        {
            m_index = index;
            m_connections = connections;

            m_height = 0;
            m_oldHeight = 0;
            m_velocity = 0;

            m_border = false;
            m_fixedBorder = false;
        }
    }

    public class WaterSimulation
    {
        public WaterVertex[] WaterVertices { get { return m_waterVertices; } }
        public bool Ready { get { return m_ready; } set { m_ready = value; } }
        public bool MeshUpdated { get; set; }
        /// <summary>
        /// Heights is filled by the worker and holds a complete frame only while Ready is true;
        /// RequestNewFrame sets it back to zeros.
        /// </summary>
        public float[] Heights { get { return m_heights; } }

        public bool Interpolate { get; set; }

        private WaterVertex[] m_waterVertices;
        private Vector3[] m_wsVertices;
        private float[] m_heights;
        private bool m_quit;
        /// <summary>
        /// volatile because these flags form the handshake between the worker thread and the main
        /// thread.
        /// </summary>
        private volatile bool m_ready = false;
        private float m_currentTime;

        private float m_dampening = 0.95f;
        private float m_updateTimeStart;
        private float m_updateTimeStep;
        private volatile bool m_newFrameRequested = true;

        /// <summary>
        /// dampening multiplies each new height, and updateTimeStep is in the same unit as
        /// CurrentTime. Heights is sized from the world vertices, while the vertex array is sized
        /// from the connection data.
        /// </summary>
        public WaterSimulation(Vector3[] wsVertices, string connectionData, float dampening, float updateTimeStep)
        {
            m_wsVertices = wsVertices;
            m_dampening = dampening;
            m_heights = new float[wsVertices.Length];
            m_waterVertices = ParseConnections(connectionData);
            this.MeshUpdated = true;
            m_updateTimeStep = updateTimeStep;

        }

        /// <summary>
        /// Sets Border back to FixedBorder for every vertex, dropping any marks made by AddBorders.
        /// </summary>
        public void ResetBorders()
        {
            for (int i = 0; i < m_waterVertices.Length; i++)
            {
                if (m_waterVertices[i].FixedBorder)
                {
                    m_waterVertices[i].Border = true;
                }
                else
                {
                    m_waterVertices[i].Border = false;
                }
            }
        }

        /// <summary>
        /// Marks vertices whose world position lies inside the collider's axis-aligned bounds. They
        /// are skipped by the step and by ripples until ResetBorders runs after the next published
        /// frame.
        /// </summary>
        public void AddBorders(Collider c)
        {
            for (int i = 0; i < m_waterVertices.Length; i++)
            {
                if (c.bounds.Contains(m_wsVertices[i]))
                {
                    m_waterVertices[i].Border = true;
                }
            }
        }

        /// <summary>
        /// Sets OldHeight, the latest state that neighbour averaging reads, to strength for
        /// non-border vertices within radius of p. The pulse replaces existing heights rather than
        /// adding to them.
        /// </summary>
        public void AddRipple(Vector3 p, float strength, float radius)
        {
            for (int i = 0, len = m_wsVertices.Length; i < len; i++)
            {
                float dist = Vector3.Distance(p, m_wsVertices[i]);
                if (dist < radius && !m_waterVertices[i].Border)
                {
                    m_waterVertices[i].OldHeight = strength;
                }
            }
        }

        /// <summary>
        /// Clears Ready and zeroes Heights before raising the request, so the main thread waits for
        /// new data instead of reusing the previous frame.
        /// </summary>
        public void RequestNewFrame()
        {
            m_ready = false;
            for (int i = 0; i < m_heights.Length; i++)
            {
                m_heights[i] = 0;
            }
            m_newFrameRequested = true;
        }

        public void StopSimulation()
        {
            m_quit = true;
        }

        public float CurrentTime { set { m_currentTime = value; } }
        public float UpdateTimeStart { set { m_updateTimeStart = value; } }

        /// <summary>
        /// The signature matches a thread-pool work item. The loop runs until StopSimulation and
        /// sleeps 8 ms between polls, whether or not a frame was produced.
        /// </summary>
        public void UpdateSimulation(System.Object o)
        {
            while (true)
            {
                if (m_quit)
                {
                    break;
                }

                if (m_newFrameRequested)
                {
                    float elapsed = m_currentTime - m_updateTimeStart;

                    // A full step runs only after more than updateTimeStep has passed since the
                    // last one. For example, with a step of 0.02 and elapsed 0.025 it steps and
                    // restarts the clock at CurrentTime.
                    if (elapsed > m_updateTimeStep)
                    {
                        m_updateTimeStart = m_currentTime;
                        m_newFrameRequested = false;

                        for (int i = 0; i < m_waterVertices.Length; i++)
                        {
                            if (!m_waterVertices[i].Border)
                            {
                                // New height = (average of neighbours' OldHeight − own Height) ×
                                // dampening. For example, neighbours 0.4 and 0.2, own 0.1 and
                                // dampening 0.95 give (0.3 − 0.1) × 0.95 = 0.19.
                                float sum = GetNeighborsHeight(m_waterVertices[i]);
                                sum -= m_waterVertices[i].Height;
                                m_waterVertices[i].Height = sum * m_dampening;
                            }
                        }

                        // After the swap, OldHeight holds the value just computed and Height the
                        // previous one, so the next step reads the newest heights from OldHeight.
                        for (int i = 0; i < m_waterVertices.Length; i++)
                        {
                            float tmp = m_waterVertices[i].Height;
                            m_waterVertices[i].Height = m_waterVertices[i].OldHeight;
                            m_waterVertices[i].OldHeight = tmp;
                        }

                        // Publishing Height means the output lags the newest state by one step;
                        // interpolation below moves from Height toward OldHeight.
                        for (int i = 0; i < m_waterVertices.Length; i++)
                        {
                            m_heights[i] = m_waterVertices[i].Height;
                        }

                        m_ready = true;

                        // Borders are reset after each published frame, so AddBorders must be
                        // called again to keep a collider's vertices held.
                        ResetBorders();
                    }
                    else if (Interpolate)
                    {

                        // t is the elapsed fraction of the step, so 0.005 of 0.02 gives 0.25. With
                        // Interpolate off, the request stays pending until the next full step.
                        float t = (float)elapsed / m_updateTimeStep;
                        m_newFrameRequested = false;

                        for (int i = 0; i < m_waterVertices.Length; i++)
                        {
                            float height = Mathf.Lerp(m_waterVertices[i].Height, m_waterVertices[i].OldHeight, t);
                            m_heights[i] = height;

                        }

                        m_ready = true;

                        ResetBorders();
                    }
                }

                System.Threading.Thread.Sleep(8);
            }
        }

        float GetNeighborsHeight(WaterVertex wv)
        {
            float sum = 0;

            for (int i = 0; i < wv.Connections.Length; i++)
            {
                sum += m_waterVertices[wv.Connections[i]].OldHeight;
            }

            // A vertex with no connections divides 0 by 0 here and gets NaN.
            sum /= wv.Connections.Length;

            return sum;
        }

        /// <summary>
        /// The first line lists fixed border positions; each further line is a vertex index
        /// followed by its neighbours' positions, all separated by spaces. For example, the lines
        /// "0 2", "0 1", "1 0 2" and "2 1" give three vertices: the first and last are fixed
        /// borders, and the middle one connects to both.
        /// </summary>
        WaterVertex[] ParseConnections(string connectionData)
        {
            string[] vertices = connectionData.Split('\n');
            int length = vertices.Length - 1;

            WaterVertex[] waterVertices = new WaterVertex[length];
            for (int i = 1; i < vertices.Length; ++i)
            {
                // Trim drops a trailing \r from Windows line ends. An empty line, such as one left
                // by a trailing newline, makes Convert.ToInt32 throw a FormatException.
                string t = vertices[i].Trim();
                string[] y = t.Split(' ');

                int wsIndex = System.Convert.ToInt32(y[0]);
                int[] connections = new int[y.Length - 1];

                for (int j = 1; j < y.Length; j++)
                {
                    connections[j - 1] = System.Convert.ToInt32(y[j]);
                }
                // Entries are stored in line order, and the other methods treat position i as mesh
                // vertex i; the leading number is only kept in Index.
                waterVertices[i - 1] = new WaterVertex(wsIndex, connections);
            }
            string b = vertices[0].Trim();
            var borders = b.Split(' ');

            foreach (var border in borders)
            {
                int index = System.Convert.ToInt32(border);
                // Border indices address array positions, not Index values. Both flags are set so
                // that ResetBorders keeps these vertices as borders.
                waterVertices[index].FixedBorder = true;
                waterVertices[index].Border = true;
            }

            return waterVertices;
        }
    }
}
