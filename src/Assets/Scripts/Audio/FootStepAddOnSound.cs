/*
 * Trigger zone that registers itself with the player while the player's object is inside, and
 * unregisters on exit, disable or destroy. Play then adds this sound at a given source with chance
 * probability.
 */
using System;
using UnityEngine;
using MoonSharp.Interpreter;

public class FootStepAddOnSound : MonoBehaviour
{
    public string sound;
    public float volume = 1f;
    public float probability = 1f;
    public float normalFootStepVolume = 1f;

    void Start()
    {
        // Forces the object onto the Trigger layer at start, whatever layer it was set to.
        gameObject.layer = LayerMask.NameToLayer("Trigger");
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject == Player.instance.gameObject)
        {
            Player.instance.AddFootStepAddOn(this);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.gameObject == Player.instance.gameObject)
        {
            Player.instance.RemoveFootStepAddOn(this);
        }
    }

    void OnDisable()
    {
        // Player.instance may be null here, so it is checked before unregistering.
        if (Player.instance != null)
        {
            Player.instance.RemoveFootStepAddOn(this);
        }
    }
    void OnDestroy()
    {
        if (Player.instance != null)
        {
            Player.instance.RemoveFootStepAddOn(this);
        }
    }

    public void Play(GameObject source)
    {
        // Probability 0.3 plays on about 30% of calls, and 0 never plays.
        if (UnityEngine.Random.value < probability)
        {
            Sound.PlaySound(sound, source, volume);
        }
    }
}
