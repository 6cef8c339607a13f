/*
 * Every frame, casts a ray straight down from above each of the player's feet onto this object's
 * collider. Each hit point is passed to OnAddRipple listeners, so a frame can raise the event
 * zero, one or two times.
 */
using UnityEngine;

namespace WaterRipple
{
    public class PlayerInteraction : MonoBehaviour
    {

        public delegate void OnAddRippleHandler(Vector3 position);

        public event OnAddRippleHandler OnAddRipple;

        Collider m_collider;
        Player m_player;


        void Start()
        {
            // Player.instance must already be set when Start runs, or the foot lookups in Update
            // fail.
            m_player = Player.instance;
            m_collider = GetComponent<Collider>();
        }

        void Update()
        {
            RaycastHit hit;

            Vector3 leftFootPos = m_player.leftFootAudioPos.transform.position;
            // Starting 10 units higher keeps the ray origin above the surface even when a foot
            // sinks into it.
            leftFootPos.y += 10;
            Vector3 rightFootPos = m_player.rightFootAudioPos.transform.position;
            rightFootPos.y += 10;

            Ray leftRay = new Ray(leftFootPos, Vector3.down);
            Ray rightRay = new Ray(rightFootPos, Vector3.down);

            if (m_collider != null)
            {

                if (m_collider.Raycast(leftRay, out hit, 10000f))
                {
                    // The null check skips the call when nothing has subscribed.
                    if (OnAddRipple != null)
                    {
                        OnAddRipple(hit.point);
                    }
                }

                if (m_collider.Raycast(rightRay, out hit, 10000f))
                {
                    if (OnAddRipple != null)
                    {
                        OnAddRipple(hit.point);
                    }
                }
            }
        }
    }
}
