/*
 * Runs the finale flight once the player enters this trigger. OnTriggerEnter locks player controls
 * and starts Fly. Fly plays the entity music, waits, explodes the flower and ramps
 * MeshExplosion.globalSpeed up. It then detaches the camera, moves the player along the spline for
 * flightTime seconds while fading brightness, saves a pref and loads the Slitscan scene. isFlying
 * is set on entry and cleared only after loading finishes, so the sequence cannot restart
 * meanwhile.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EntityFly : MonoBehaviour
{
    public float initialWaitTime = 5f;
    public float flightTime = 30f;
    public float fadeTime = 5f;

    public MeshExploder flowerExploder;

    private SplineWalker splineWalker;
    public Transform target;

    private bool isFlying = false;
    
    void Start()
    {
        // Store this to speed up lookup
        splineWalker = GetComponent<SplineWalker>();

        // Disable it until we use it!
        splineWalker.enabled = false;
    }

    IEnumerator Fly()
    {
        Object audioObj = Resources.Load("Prefabs/Audio/Entity Music");
        if (audioObj != null)
        {
            Object.Instantiate(audioObj);
        }

        isFlying = true;

        yield return new WaitForSeconds(initialWaitTime);

        if (flowerExploder != null)
        {
            flowerExploder.gameObject.layer = LayerMask.NameToLayer("Terminal");
            flowerExploder.Explode();

            Transform psObj = flowerExploder.transform.parent.FindChild("Particle Playground System");
            if (psObj != null)
            {
                ParticlePlayground.PlaygroundParticlesC ps = psObj.GetComponent<ParticlePlayground.PlaygroundParticlesC>();
                if (ps != null)
                    ps.Emit(false);
            }

            Transform lightObj = flowerExploder.transform.parent.FindChild("Light");
            if (lightObj != null)
            {
                lightObj.gameObject.SetActive(false);
            }
        }

        // This ramps globalSpeed from 0 towards 1 over two seconds; at t = 1 it is 0.5. The loop
        // can exit slightly below 1, hence the explicit 1 afterwards.
        for (float t = 0; t < 2.0f; t += Time.deltaTime)
        {
            MeshExplosion.globalSpeed = t / 2.0f;
            yield return null;
        }

        MeshExplosion.globalSpeed = 1.0f;

        // Detach the camera from hands
        Player.instance.GetFirstPersonCharacter().AttachCameraRig(false);

        // The player shouldnt be able to have their hands enabled either
        Singleton<HandControls>.instance.SetHandcontols(false);

        // Turn off the whole flower, bye!
        if (flowerExploder != null)
            flowerExploder.transform.parent.gameObject.SetActive(false);
        
        Vector3 origPosition = Player.instance.transform.position;
        // t is advanced after the yield, so it can pass flightTime on the last frame; progress is
        // clamped for that reason.
        for (float t = 0; t < flightTime; )
        {
            yield return null;
            t += Time.deltaTime;

            float progress = Mathf.Clamp01(t / flightTime);
            if (splineWalker != null && splineWalker.Spline != null)
            {
                // The expression 0.5 + 0.5 * x maps an eased value in -1..1 to a spline parameter
                // in 0..1.
                Vector3 target = splineWalker.Spline.Interpolate(0.5f + 0.5f * MathUtils.SmoothStepPow(-1, 1, progress, 1));

                // For the first five seconds, the position blends from where the player stood
                // towards the spline point, which avoids a jump. At t = 2.5 it is halfway.
                if (t < 5.0f)
                {
                    target = Vector3.Slerp(origPosition, target, t / 5.0f);
                }

                Player.instance.SetPosition(target);
            }

            // The brightness argument runs from 0 to 1 over the last fadeTime seconds. With the
            // defaults of 30 and 5, t = 27.5 gives 0.5.
            if (t > flightTime - fadeTime)
            {
                // Turn the brightness off
                Player.instance.SetBrightness((t - (flightTime - fadeTime)) / fadeTime);
            }
        }

        // On the final frame the fade value can exceed 1, so it is pinned to exactly 1 here.
        Player.instance.SetBrightness(1);
        MegaPrefs.SetInt("pollen_p_show_enddemo_option", 1);
        MegaPrefs.Save();

        yield return StartCoroutine(LoadSlitscan());
        isFlying = false;
    }

    IEnumerator LoadSlitscan()
    {
        // Load the slitscan scene
        var asyncLoad = SceneManager.LoadSceneAsync("Slitscan");

        while (!asyncLoad.isDone)
        {
            yield return null;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player" && !isFlying)
        {
            isFlying = true;

            Player.instance.SetControls(false);
            Player.instance.SetMouseLook(true);

            AnalyticsModule.Event("entityFly", "playTime", StatsTracker.totalPlayTime);

            StartCoroutine("Fly");
        }
    }
}
