/*
 * Saves under saveName on enter, then clears isActive so later entries skip saving.
 */
using UnityEngine;

public class SaveTrigger : TriggerBase
{
    public string saveName;

	public override void TriggerEnter(Collider other)
    {
        if (GetActive())
        {
            isActive = false;
            SaveManager.instance.Save(saveName);
        }
    }
}
