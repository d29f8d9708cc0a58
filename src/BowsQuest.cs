/*
 * An item quest that, on start, targets UserManager's unlocked bow.
 */
using UnityEngine;

public class BowsQuest : ItemQuest
{

    #region methods

    public override void StartQuest()
    {
        base.StartQuest();
        itemType = UserManager.instance.GetUnlockedBow();
    }

    #endregion
}
