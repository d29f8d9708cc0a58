/*
 * An item quest that, on start, targets the bracer UserManager reports unlocked.
 */
using UnityEngine;

public class BracersQuest : ItemQuest {

    #region Methods

    public override void StartQuest()
    {
        base.StartQuest();
        itemType = UserManager.instance.GetUnlockedBracer();
    }
    #endregion
}
