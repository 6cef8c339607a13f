/*
 * Runs a wire-terminal puzzle: it compares which wire sockets are reserved against a set of
 * boolean patterns, and it sends each matching pattern's message to that pattern's target object.
 * It also opens the study door, plays timed sound and light effects for two test sequences, and
 * saves and restores its own state through the SaveManager. InitPersistent must run first, because
 * it registers the component for saving and turns the diagnostic lights off. Two flags stop each
 * effect coroutine from being started again while it is still running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This script has been modified from some already existing door code for the wire terminal puzzles.
/// Checks the wire terminal panel combinations and handles all the individual sockets corresponding to the combinations
/// It also handles the door.
/// </summary>
public class WireBoxPanelPuzzle : MonoBehaviour, IPersistent
{
    public WireTarget[] wireTargets;

    public Combination[] combinations;

    public Transform hydraulicsAudioPos;

    public Light[] generalDiagnosticsLights;

    public Door studyDoor;

    private bool doorOpened;

    private bool performingHydraulicsTest;

    private bool performingGeneralDiagnostics;

    public void InitPersistent()
    {
        // Registration happens before the door check, so the component is added to SaveManager
        // even when it is then destroyed.
        Singleton<SaveManager>.instance.AddPersistentObject(this);

        if (studyDoor == null)
        {
            Debug.LogError(GetType() + ": DoorInteraction reference not set!");
            Destroy(this);
            return;
        }

        foreach (Light light in generalDiagnosticsLights)
        {
            light.enabled = false;
        }
    }

    /// <summary>
    /// Checks if the WireBoxPanel Combinations match
    /// </summary>
    public void CheckAllCombinations()
    {
        for (int i = 0; i < combinations.Length; i++)
        {
            // Combination is a struct, so it is written back through the array index; this keeps
            // the triggered flag on the stored element.
            if (CheckCombination(combinations[i]))
            {
                combinations[i].triggered = true;

                // Triggered is already set at this point; returning here also skips every later
                // combination on this call.
                if (combinations[i].targetObject == null || combinations[i].message == null)
                {
                    Debug.LogError("Combination target or message is null.", gameObject);
                    return;
                }

                (combinations[i].targetObject.transform).SendMessage(combinations[i].message);
            }
        }
    }

    /// <summary>
    /// Checks if a certain combination of wires matches the points
    /// </summary>
    /// <param name="combination"></param>
    /// <returns></returns>
    private bool CheckCombination(Combination combination)
    {
        // The pattern is indexed by socket, so each combination array needs at least as many
        // entries as wireTargets.
        for (int i = 0; i < wireTargets.Length; i++)
        {
            // A combination with onlyOnce that has already fired is rejected even when the wiring
            // matches.
            if ((wireTargets[i].IsReserved() != combination.combination[i]) || (combination.triggered && combination.onlyOnce))
            {
                return false;
            }
        }

        return true;
    }

    public void OpenDoor()
    {
        if (doorOpened == false)
        {
            studyDoor.frontState = Door.State.OPEN;
            studyDoor.backState = Door.State.OPEN;
            studyDoor.OpenFront();
            // The flag is set before AutoSave so that the save written here already records the
            // door as opened.
            doorOpened = true;
            StatsTracker.doorRewired = true;
            Singleton<SaveManager>.instance.AutoSave();
        }
    }

    public void GeneralDiagnostics()
    {
        if (performingGeneralDiagnostics == true)
            return;

        performingGeneralDiagnostics = true;
        StartCoroutine(PerformGeneralDiagnostics());
    }

    public void HydraulicsTestCycle()
    {
        if (performingHydraulicsTest == true)
            return;

        performingHydraulicsTest = true;
        StatsTracker.doorSelfTest = true;
        StartCoroutine(PerformHydraulicsTest());
    }

    private IEnumerator PerformHydraulicsTest()
    {
        // Each sound is offset from hydraulicsAudioPos by a random point scaled by a factor
        // between -0.15 and 0.15, and it gets random values in the 0.2 to 1.0 and 0.9 to 1.1
        // ranges.
        Sound.SoundRef air1 = Sound.PlaySoundDelayed("hydrophonics_air", Random.value * 1.1f, hydraulicsAudioPos.position + Random.insideUnitSphere * (Random.value * .3f - .15f), .2f + Random.value * .8f, .9f + Random.value * .2f);
        Sound.SoundRef air2 = Sound.PlaySoundDelayed("small_gas_leak", Random.value * .4f, hydraulicsAudioPos.position + Random.insideUnitSphere * (Random.value * .3f - .15f), .2f + Random.value * .8f, .9f + Random.value * .2f);
        Sound.SoundRef air3 = Sound.PlaySoundDelayed("small_gas_leak", Random.value * .4f, hydraulicsAudioPos.position + Random.insideUnitSphere * (Random.value * .3f - .15f), .2f + Random.value * .8f, .9f + Random.value * .2f);

        // The waits add up to between 7 and 10.3 seconds before another test can start, for
        // example 4 + 1.5 + 3 = 8.5.
        yield return new WaitForSeconds(3 + Random.value * 2);

        air1.Fadeout(Random.value * 4);
        yield return new WaitForSeconds(1f + Random.value * 1.3f);
        air2.Fadeout(Random.value * 2);
        air3.Fadeout(Random.value * 2);
        yield return new WaitForSeconds(3);
        performingHydraulicsTest = false;
    }

    private IEnumerator PerformGeneralDiagnostics()
    {
        for (int i = 0; i < generalDiagnosticsLights.Length; i++)
        {
            yield return new WaitForSeconds(1f + Random.value * 1);

            Color color = generalDiagnosticsLights[i].GetComponent<Light>().color;
            // A light whose colour has more green than red plays the granted sound, and any other
            // light plays the spark sound.
            if (color.r < generalDiagnosticsLights[i].GetComponent<Light>().color.g)
                Sound.PlaySound("console_access_granted", generalDiagnosticsLights[i].transform.position);
            else
                Sound.PlaySound("light_spark", generalDiagnosticsLights[i].transform.position);

            // Lights come on one at a time, each after a wait of 1 to 2 seconds, and all of them
            // stay lit for 3 more seconds.
            generalDiagnosticsLights[i].enabled = true;
        }
        yield return new WaitForSeconds(3);

        foreach (Light light in generalDiagnosticsLights)
        {
            light.enabled = false;
        }
        performingGeneralDiagnostics = false;
    }

    public string GetUniqueID()
    {
        return "wirepuzzle";
    }

    public Dictionary<string, string> GetSaveData()
    {
        Dictionary<string, string> save = new Dictionary<string, string>();

        SaveManager.SavePersistentBool(doorOpened, "doorOpened", ref save);
        // The door's current open state is written but not read back by Load.
        SaveManager.SavePersistentBool(studyDoor.GetIsOpen(), "doorIsOpen", ref save);

        for (int i = 0; i < combinations.Length; i++)
        {
            // Keys are c0, c1 and so on, in array order, so reordering the combinations changes
            // which saved flag each one gets.
            save["c" + i] = (combinations[i].triggered) ? "1" : "0";
        }

        return save;
    }

    public void Load(Dictionary<string, string> data)
    {
        doorOpened = SaveManager.LoadPersistentBool("doorOpened", ref data);

        for (int i = 0; i < combinations.Length; i++)
        {
            // Every combination needs its c key in the data, as GetSaveData writes it.
            combinations[i].triggered = data["c" + i].Equals("1");
        }
    }

    public MonoBehaviour GetMonoBehaviour()
    {
        return this;
    }

    [System.Serializable]
    public struct Combination
    {
        /// <summary>
        /// One flag per wire target, true meaning that socket must be reserved.
        /// </summary>
        public bool[] combination;

        public GameObject targetObject;

        public string message;

        public bool onlyOnce;

        public bool triggered;
    }
}
