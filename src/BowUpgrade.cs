/*
 * Gacha card wrapper for a bow, using the same card flow as the other items. The first card
 * unlocks the bow and adds it to the user, and crossing amountNeeded registers an upgradeable BOWS
 * card. Upgrading or loading a level writes GachaManager's bow bonus into the sibling Bow's
 * damageImprove.
 */
using UnityEngine;

[RequireComponent(typeof(Bow))]
public class BowUpgrade : GachaItem
{
    Bow bowScript;

    private void Awake()
    {
        if(bowScript == null)
        {
            bowScript = GetComponent<Bow>();
        }
    }

    public override void AddCards(int amount)
    {
        if (bowScript == null)
        {
            bowScript = GetComponent<Bow>();
        }

        if(amountInfo.amount == 0)
        {
            ElementsStore.instance.UnlockElement(bowScript.type);
            UserManager.instance.AddBow(bowScript);
        }

        // Registers only on the crossing, e.g. 4 of 5 plus 1; a bow already at or past the
        // threshold is not registered again.
        if (amountInfo.amount < amountInfo.amountNeeded && amountInfo.amount + amount >= amountInfo.amountNeeded)
        {
            GachaManager.instance.AddUpgradeableCard(GachaManager.ITEM_TYPES.BOWS);
        }

        base.AddCards(amount);
    }

    public override void UpgradeItem(GachaManager.LEVELS lvl)
    {
        if (bowScript == null)
        {
            bowScript = GetComponent<Bow>();
        }

        PersistentDataObject.instance.SetString(STRING_PARAMS.itemType, "ARCO");
        // Logs the level before the upgrade, since level is reassigned only after the base call.
        PersistentDataObject.instance.SetString(STRING_PARAMS.itemName, level.ToString() + "-" + bowScript.type);

        base.UpgradeItem(lvl);

        bowScript.damageImprove = GachaManager.instance.GetBowUpgrade(lvl);
        level = lvl;

        RemoveCards();
        // Cards are removed first, then the new level's requirement is set; falling below it
        // withdraws the upgradeable entry.
        amountInfo.amountNeeded = GachaManager.instance.GetCardAmountNeeded(this);

        if (amountInfo.amount < amountInfo.amountNeeded)
        {
            GachaManager.instance.RemoveUpgradeableCard(GachaManager.ITEM_TYPES.BOWS);
        }
    }

    public override void SetValues(GameData.ItemGacha itemGacha)
    {
        base.SetValues(itemGacha);

        if (amountInfo.amount >= amountInfo.amountNeeded)
        {
            GachaManager.instance.AddUpgradeableCard(GachaManager.ITEM_TYPES.BOWS);
        }

        if(bowScript == null)
        {
            bowScript = GetComponent<Bow>();
        }

        // Restores the saved level's damage bonus without changing cards.
        bowScript.damageImprove = GachaManager.instance.GetBowUpgrade(itemGacha.level);
    }
}
