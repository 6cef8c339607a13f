/*
 * Turns on fog with this volume's color and density and hides the sky while the player is inside
 * the trigger, then shows the sky and fades the fog out on exit; both events are ignored while
 * Player.instance.IsUpdatingPhysicsMatrix() is true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InsideCave : MonoBehaviour
{

    public GameObject sky;
    public Color fogColor = Color.white;
    public float fogDensity = 0.01f;

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player" && !Player.instance.IsUpdatingPhysicsMatrix())
        {
            // Cancels a running Defog so it cannot keep thinning the fog or switch it off after
            // re-entry.
            StopAllCoroutines();
            RenderSettings.fog = true;
            RenderSettings.fogColor = fogColor;
            RenderSettings.fogDensity = fogDensity;
            sky.SetActive(false);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player" && !Player.instance.IsUpdatingPhysicsMatrix())
        {
            StartCoroutine(Defog());
            sky.SetActive(true);
        }
    }

    IEnumerator Defog()
    {
        // Each step multiplies density by 0.75 every 0.1 s, so 0.01 takes 17 steps, about 1.7 s,
        // to fall to 0.0001.
        while (RenderSettings.fogDensity > 0.0001f)
        {
            yield return new WaitForSeconds(0.1f);
            RenderSettings.fogDensity = 0.75f * RenderSettings.fogDensity;
        }
        RenderSettings.fog = false;
    }
}
