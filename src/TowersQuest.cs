using UnityEngine;
using DG.Tweening;

public class TowersQuest : ItemQuest{

    /// <summary>
    /// Start the quest. Calls we comes from base Quest class.
    /// </summary>
    public override void StartQuest()
    {
        base.StartQuest();
        itemType = UserManager.instance.GetUnlockedTower();
    }

    /// <summary>
    /// Add progression to the quest only for the type of the quest, AWAKE, FIRE, BONE OR THUNDER tower. From base Quest class.
    /// /// </summary>
    /// <param name="amount"></param>
    /// <param name="type"></param>
    public override void AddProgression(int amount, ELEMENT_TYPE type,bool tower=false)
    {
        Utils.Log("ADDPROGRESIONITEM2: " + type.ToString());
        // Accepts itemType and the next three enum values. If itemType is FIRE, say, FIRE through
        // FIRE+3 all count, relying on the enum order.
        if (type==itemType || type==itemType+1 || type == itemType+2 || type == itemType+3)
        {
            // Passes true for the tower flag so the base class treats this as tower progress.
            base.AddProgression(amount, type,true);
        }
    }
}
