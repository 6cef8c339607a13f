/*
 * In edit mode and play, a tape object on Awake takes its localization key from its QuestItem's
 * ID.
 */
using UnityEngine;
using I2.Loc;

[ExecuteInEditMode]
public class LocalizeObject : MonoBehaviour {
    public string key;
    public bool isTape;
    public bool isAuto = true;
	// Use this for initialization
	private void Awake () {
		if (isTape)
        {
            key = GetComponent<QuestItem>().questItemID.ToString();
        }
	}
}
