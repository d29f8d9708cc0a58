/*
 * Gacha card wrapper for a bracer. The first card unlocks the bracer and adds it to the user, and
 * crossing amountNeeded registers an upgradeable BRACERS card. Upgrading or loading a level asks
 * GachaManager for bracer power from the level and the sibling ItemInfo, then passes it to
 * Bracer.UpdatePower. Components are fetched again wherever the fields are still unset.
 */
using UnityEngine;

[RequireComponent(typeof(Bracer))]
public class BracerUpgrade : GachaItem
{
    Bracer bracerScript;
    ItemInfo itemInfo;

    private void Awake()
    {
        if (bracerScript == null)
        {
            bracerScript = GetComponent<Bracer>();
        }

        if(itemInfo == null)
        {
            itemInfo = GetComponent<ItemInfo>();
        }
    }

    public override void AddCards(int amount)
    {
        if (bracerScript == null)
        {
            bracerScript = GetComponent<Bracer>();
        }

        if (amountInfo.amount == 0)
        {
            ElementsStore.instance.UnlockElement(bracerScript.type);
            UserManager.instance.AddBracer(bracerScript);
        }

        // Registers only on the crossing, e.g. 2 of 3 plus 1; nothing is registered when the count
        // is already at or over the threshold.
        if (amountInfo.amount < amountInfo.amountNeeded && amountInfo.amount +amount >= amountInfo.amountNeeded)
        {
            GachaManager.instance.AddUpgradeableCard(GachaManager.ITEM_TYPES.BRACERS);
        }
        base.AddCards(amount);
    }

    public override void UpgradeItem(GachaManager.LEVELS lvl)
    {
        if (bracerScript == null)
        {
            bracerScript = GetComponent<Bracer>();
        }

        if(itemInfo == null)
        {
            itemInfo = GetComponent<ItemInfo>();
        }

        PersistentDataObject.instance.SetString(STRING_PARAMS.itemType, "BRAZAL");
        // Records the pre-upgrade level, because level is reassigned after the base upgrade.
        PersistentDataObject.instance.SetString(STRING_PARAMS.itemName, level.ToString() + "-" + bracerScript.type);

        base.UpgradeItem(lvl);

        // UpdatePower sends the new power to whichever skill matches the bracer type.
        bracerScript.UpdatePower(GachaManager.instance.GetBracerUpgrade(lvl, itemInfo));
        level = lvl;

        RemoveCards();
        // The requirement for the new level is set after RemoveCards; if the leftover count is
        // below it, the upgradeable entry is removed.
        amountInfo.amountNeeded = GachaManager.instance.GetCardAmountNeeded(this);

        if (amountInfo.amount < amountInfo.amountNeeded)
        {
            GachaManager.instance.RemoveUpgradeableCard(GachaManager.ITEM_TYPES.BRACERS);
        }
    }

    public override void SetValues(GameData.ItemGacha itemGacha)
    {
        base.SetValues(itemGacha);

        // On load, cards already at or over the threshold mark the bracer upgradeable.
        if (amountInfo.amount >= amountInfo.amountNeeded)
        {
            GachaManager.instance.AddUpgradeableCard(GachaManager.ITEM_TYPES.BRACERS);
        }

        if (bracerScript == null)
        {
            bracerScript = GetComponent<Bracer>();
        }

        if(itemInfo == null)
        {
            itemInfo = GetComponent<ItemInfo>();
        }

        // Restores power for the saved level without removing cards.
        bracerScript.UpdatePower(GachaManager.instance.GetBracerUpgrade(itemGacha.level, itemInfo));
    }
}
