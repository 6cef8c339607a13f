/*
 * Toggles a prop light's GameObject with the secondary use. When a button animation is set, the
 * light switches halfway through that animation and further presses are ignored until it finishes.
 */
using UnityEngine;

public class FlashlightPropUse : SecondaryUse
{
    public string soundOff;

    public GameObject lightObject;
    public AnimateLocalPosition button;

    bool lightOn;

    public override void Awake()
    {
        isDefault = false;
    }

    void Start()
    {
        // Without a light object the component disables itself.
        if (lightObject == null)
        {
            Debug.LogError("FlashlightPropUse has no lightObject attached.");
            enabled = false;
            return;
        }

        lightOn = lightObject.activeSelf;
    }

    public override void Use()
    {
        if (button != null && button.IsAnimating())
        {
            return;
        }

        if (button != null)
        {
            button.StartAnimating();
            // Half of the button's duration means the light flips at the midpoint of the press.
            Invoke("TriggerLight", 0.5f * button.duration);
        }
        else
        {
            TriggerLight();
        }

        // The sound choice reads lightOn at this moment, and the volume is fixed at 0.03.
        Sound.PlaySound(lightOn ? sound : soundOff, gameObject, 0.03f);
    }

    private void TriggerLight()
    {
        lightOn = !lightOn;
        lightObject.SetActive(lightOn);
    }
}
