/*
 * Holds a loose wall panel on a hinge until two tapes have been picked up, then swings it open,
 * jams it briefly and releases it as a collectable. InitPersistent records the panel's starting
 * pose, makes sure a hinge exists and registers with SaveManager. GetSaveData and Load store
 * whether the panel is off, its pose when it is off, and the tape count. Load restarts the release
 * if two tapes were counted but the panel was not yet off.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DormLoosePanel : MonoBehaviour, IPersistent {

    public Rigidbody panel;
    public HingeJoint panelHinge;
    private int tearedTapes = 0;
    private Vector3 originalPanelPos;
    private Vector3 originalPanelRot;
    private bool panelOff = false;

	public void InitPersistent()
    {
        if (panel != null)
        {
            originalPanelPos = panel.transform.position;
            originalPanelRot = panel.transform.eulerAngles;
            CreatePanelHinge();
            Singleton<SaveManager>.instance.AddPersistentObject(this);
        }
        else
        {
            // Without a panel, the component logs the error and destroys itself instead of
            // registering.
            Debug.LogError("No panel!", this.gameObject);
            Destroy(this);
        }
    }

    private void CreatePanelHinge()
    {
        if (panelHinge == null)
        {
            panelHinge = panel.gameObject.AddComponent<HingeJoint>();
            // The anchor sits 0.6 units along the panel's local negative forward axis, and the
            // panel turns about its local up axis, which gives the edge it swings on.
            panelHinge.anchor = Vector3.forward * -0.6f;
            panelHinge.axis = Vector3.up;
            panelHinge.autoConfigureConnectedAnchor = true;
        }
    }

    public void TapePickup()
    {
        Sound.PlaySound("wire_puzzle_strap", this.gameObject);

        // Counts pickups; the second pickup, and any after it, starts the release.
        if ((++tearedTapes) >= 2)
        {
            Debug.Log("Drop Panel");
            StartCoroutine("PanelAnimator");
        }
    }

    IEnumerator PanelAnimator()
    {
        // The panel gets a non-kinematic body and a sideways impulse, so it swings on the hinge
        // until the hinge is destroyed 1.7 seconds later and the panel falls free.
        Utils.ChangeLayerForObjectAndChildren(panel.gameObject, "DefaultOnlyCollision");
        panel.isKinematic = false;
        panel.AddForce(1.0f * panel.transform.right, ForceMode.Impulse);

        Sound.PlaySound("wire_puzzle_hatch_open", this.gameObject);
        //wait for it to open a bit and then "jam"
        yield return new WaitForSeconds(0.5f);
        Sound.PlaySound("wire_puzzle_hatch_midway_jam", this.gameObject);

        yield return new WaitForSeconds(1.2f);

        if (panelHinge != null)
        {
            Destroy(panelHinge);
        }
        Sound.PlaySound("wire_puzzle_hatch_move", this.gameObject);

        Collectable collectable = panel.GetComponent<Collectable>();
        if (collectable != null)
        {
            collectable.enabled = true;
        }
        panelOff = true;
    }

    public string GetUniqueID()
    {
        // The ID is a hash of the object's full hierarchy path joined with dots, so renaming or
        // moving the object changes it.
        return "loosepanel_" + Utils.GetFullPathToObject(gameObject, ".").GetStableHashCode();
    }

    public Dictionary<string, string> GetSaveData()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data["off"] = panelOff ? "1" : "0";
        if (panelOff)
        {
            SaveManager.SavePersistentVector3(panel.transform.position, "pos", ref data); 
            SaveManager.SavePersistentVector3(panel.transform.eulerAngles, "rot", ref data);
        }
        SaveManager.SavePersistentInt(tearedTapes, "teared", ref data);
        return data;
    }

    public void Load(Dictionary<string, string> data)
    {
        // Expects the "off" key that GetSaveData always writes.
        panelOff = data["off"].Equals("1");
        tearedTapes = SaveManager.LoadPersistentInt("teared", ref data);
        if (panelOff)
        {
            panel.transform.position = SaveManager.LoadPersistentVector3("pos", ref data);
            panel.transform.eulerAngles = SaveManager.LoadPersistentVector3("rot", ref data);
            panel.isKinematic = true;
            Destroy(panelHinge);
        }
        else
        {
            panel.transform.position = originalPanelPos;
            panel.transform.eulerAngles = originalPanelRot;
            panel.isKinematic = true;
            CreatePanelHinge();
            // A save with two tapes but the panel still attached means the release was under way,
            // so it is replayed from the start.
            if (!panelOff && tearedTapes >= 2)
            {
                StartCoroutine("PanelAnimator");
            }
        }
    }

    public MonoBehaviour GetMonoBehaviour()
    {
        return this;
    }
}
