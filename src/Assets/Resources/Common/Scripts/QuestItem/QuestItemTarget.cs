/*
 * Lets the player interact with this target only while the inventory holds one of the listed quest
 * items; the first held item in array order is used and the base action runs.
 */
using UnityEngine;

public class QuestItemTarget : PlayerInteraction
{
    public QuestItem.ID[] validQuestItems;
    
    public override void Action()
    {
        for (int i = 0; i < validQuestItems.Length; i++)
        {
            // Items are checked in array order.
            if (Inventory.instance.HasItem(validQuestItems[i]))
            {
                //If not carryingObject, drop object in hand.
                if (!Player.instance.IsCarryingQuestItem())
                {
                    Player.instance.DropObject(0f, false);
                }

                Inventory.instance.UseItem(validQuestItems[i]);
                base.Action();
                // Returning here means at most one item is used per action.
                return;
            }
        }
    }

    public override void DrawHighlight(float highlightPower)
    {
        for (int i = 0; i < validQuestItems.Length; i++)
        {
            if (Inventory.instance.HasItem(validQuestItems[i]))
            {
                base.DrawHighlight(highlightPower);
            }
        }
    }
}
