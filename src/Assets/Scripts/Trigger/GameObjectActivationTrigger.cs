/*
 * Sets all targets active on enter, or inactive when deactivate is set. On exit it applies the
 * opposite state, but only with resetOnExit.
 */
using UnityEngine;

public class GameObjectActivationTrigger : TriggerBase
{
    public GameObject[] targets;
    public bool deactivate;
    public bool resetOnExit;

    public override void TriggerEnter(Collider other)
    {
        foreach (GameObject go in targets)
        {
            go.SetActive(!deactivate);
        }
    }

    public override void TriggerExit(Collider other)
    {
        if (resetOnExit)
        {
            foreach (GameObject go in targets)
            {
                go.SetActive(deactivate);
            }
        }
    }
}
