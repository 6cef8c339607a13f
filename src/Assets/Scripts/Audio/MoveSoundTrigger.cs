/*
 * Trigger zone that plays a sound at the player while the player stays inside faster than
 * velocityLimit, then blocks repeats for a random interval.
 */
using UnityEngine;

public class MoveSoundTrigger : MonoBehaviour
{
    public string sound;
    public float velocityLimit = 0.3f;
    public float soundMinInterval = 0.5f;
    public float soundMaxInterval = 0.7f;
    public float volume = 1f;

    private float soundBlockedTimer = 0f;

    private void Update()
    {
        // MoveTowards stops at exactly 0, which the equality check below relies on.
        soundBlockedTimer = Mathf.MoveTowards(soundBlockedTimer, 0f, Time.deltaTime);
    }

    private void OnTriggerStay(Collider other)
    {
        if (other.gameObject == Player.instance.gameObject && soundBlockedTimer == 0f)
        {
            if (Player.instance.GetVelocity().magnitude > velocityLimit)
            {
                Sound.PlaySound(sound, Player.instance.gameObject, volume);
                soundBlockedTimer = Random.Range(soundMinInterval, soundMaxInterval);
            }
        }
    }
}
