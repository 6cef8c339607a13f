/*
 * Runs a timed decontamination sequence on request. Decontaminate spawns a particle prefab under
 * this object and starts DecontaminationAnim, which steps through three LED groups, blinks the red
 * and then the green lights, and switches particle emission and a looping sound on and off. The
 * isDecontaminating flag is set when the coroutine begins and cleared at its end, which blocks a
 * second run. OnDisable stops the coroutine and turns every light, emitter and sound off.
 */
using UnityEngine;
using System.Collections;
using ParticlePlayground;

public class DecontaminationUnit : MonoBehaviour
{
    public GameObject[] redLights;
    public GameObject[] greenLights;
    private bool isDecontaminating = false;
    public LedLight[] p1Light;
    public LedLight[] p2Light;
    public LedLight[] p3Light;
    public GameObject soundPos;
    private PlaygroundParticlesC particleEffect;
    private Sound.SoundRef loopSound;

    public void Decontaminate()
    {
        // StartCoroutine runs the coroutine up to its first yield before returning, so the flag is
        // already true when this call returns. Repeat calls during the run of roughly 23.6 seconds
        // (1.8 + 2 + 8 + 1.8 + 10) are ignored.
        if (!isDecontaminating)
        {
            // If the prefab is missing, only the particles are skipped: the light sequence still
            // runs and the null checks skip the emission steps.
            Object o = Resources.Load("Prefabs/Effects/Decontamination Particles");
            if (o != null)
            {
                GameObject prefab = (GameObject)Object.Instantiate(o);
                prefab.transform.parent = transform;
                prefab.transform.position = transform.position;
                particleEffect = prefab.GetComponent<PlaygroundParticlesC>();
            }
            StartCoroutine("DecontaminationAnim");
        }
    }

    void OnDisable()
    {
        if (isDecontaminating)
        {
            StopAllCoroutines();
            SetLeds(p1Light, false);
            SetLeds(p2Light, false);
            SetLeds(p3Light, false);
            Utils.SetGameObjectsActive(redLights, false);
            Utils.SetGameObjectsActive(greenLights, false);
            if (particleEffect != null)
                particleEffect.emit = false;
            isDecontaminating = false;

            if (loopSound != null)
            {
                loopSound.Stop();
                loopSound = null;
            }
        }
    }

    IEnumerator DecontaminationAnim()
    {
        isDecontaminating = true;

        loopSound = Sound.PlaySound("small_gas_leak", soundPos);
        Sound.PlaySound("pod_landing_exhaust", soundPos, 1, null, "pod_landing_exhaust_03");

        //prepare alert
        SetLeds(p1Light, true);
        bool set = true;
        // Nine toggles that start from on leave the red lights on after 1.8 seconds, because the
        // ninth pass sets them on again.
        for (int i = 0; i < 9; i++)
        {
            Utils.SetGameObjectsActive(redLights, set);
            set = !set;
            yield return new WaitForSeconds(0.2f);
        }

        //start
        if (particleEffect != null)
            particleEffect.emit = true;

        //hold 8 secs - first one is turned off by running it down
        SetLeds(p1Light, false);
        SetLeds(p2Light, true);

        //run down
        yield return new WaitForSeconds(2);

        //hold
        SetLeds(p2Light, false);
        SetLeds(p3Light, true);
        yield return new WaitForSeconds(8);
        loopSound.Stop();

        if (particleEffect != null)
            particleEffect.emit = false; //particle emitters kill themselves when they're done

        Utils.SetGameObjectsActive(redLights, false);

        //done alert
        set = true;
        for (int i = 0; i < 9; i++)
        {
            Utils.SetGameObjectsActive(greenLights, set);
            set = !set;
            yield return new WaitForSeconds(0.2f);
        }
        SetLeds(p3Light, false);

        // The green lights stay lit for ten more seconds before the unit can run again.
        yield return new WaitForSeconds(10);
        Utils.SetGameObjectsActive(greenLights, false);
        isDecontaminating = false;
    }

    void SetLeds(LedLight[] lights, bool isOn)
    {
        for (int i = 0; i < lights.Length; ++i)
        {
            if (isOn)
                lights[i].SetOn();
            else
                lights[i].SetOff();
        }
    }
}
