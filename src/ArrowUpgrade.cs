/*
 * Gacha card wrapper for the Arrow on the same GameObject. Collecting cards, upgrading a level and
 * loading saved values all feed into that Arrow and the shared GachaManager and UserManager
 * singletons. The first card unlocks the arrow and adds it to the user. Crossing amountNeeded
 * registers an upgradeable ARROWS card, and an upgrade that leaves too few cards withdraws it.
 * Each method fetches the Arrow again if the field is still unset.
 */
using UnityEngine;

[RequireComponent(typeof(Arrow))]
public class ArrowUpgrade : GachaItem
{
    Arrow arrowScript;

    private void Awake()
    {
        if(arrowScript == null)
        {
            arrowScript = GetComponent<Arrow>();
        }
    }

    public override void AddCards(int amount)
    {
        if(arrowScript == null)
        {
            arrowScript = GetComponent<Arrow>();
        }

        // An amount of zero before adding means this is the first card, so the arrow is unlocked
        // and handed to the user.
        if(amountInfo.amount == 0)
        {
            ElementsStore.instance.UnlockElement(arrowScript.type);
            UserManager.instance.AddArrow(arrowScript);
        }

        // Registers only when this addition crosses the threshold, e.g. amount 3 with 5 needed
        // plus 2 reaches 5 and registers; a card already at or past 5 is not registered again.
        if (amountInfo.amount < amountInfo.amountNeeded && amountInfo.amount + amount >= amountInfo.amountNeeded)
        {
            GachaManager.instance.AddUpgradeableCard(GachaManager.ITEM_TYPES.ARROWS);
        }
        base.AddCards(amount);
    }

    public override void UpgradeItem(GachaManager.LEVELS lvl)
    {
        if (arrowScript == null)
        {
            arrowScript = GetComponent<Arrow>();
        }

        PersistentDataObject.instance.SetString(STRING_PARAMS.itemType, "MUNICION");
        // level still holds the pre-upgrade value here, because it is reassigned only after the
        // base upgrade.
        PersistentDataObject.instance.SetString(STRING_PARAMS.itemName, level.ToString() + "-" + arrowScript.arrowType+"-" + arrowScript.damage.damageType);

        base.UpgradeItem(lvl);

        // The upgrade info for the new level and arrow type sets both the user's arrow amount and
        // this arrow's damage.
        GachaManager.ArrowUpgradeInfo result = GachaManager.instance.GetArrowUpgrade(lvl, arrowScript.arrowType);

        UserManager.instance.UpgradeArrowAmount(arrowScript, result.amount);
        arrowScript.damage.damage = result.damage;

        level = lvl;

        RemoveCards();
        // The requirement for the new level is fetched after RemoveCards; if the remaining count
        // falls short, the upgradeable entry is withdrawn.
        amountInfo.amountNeeded = GachaManager.instance.GetCardAmountNeeded(this);

        if (amountInfo.amount < amountInfo.amountNeeded)
        {
            GachaManager.instance.RemoveUpgradeableCard(GachaManager.ITEM_TYPES.ARROWS);
        }
    }

    public override void SetValues(GameData.ItemGacha itemGacha)
    {
        base.SetValues(itemGacha);

        // On load, a card already at or above its threshold is registered as upgradeable.
        if (amountInfo.amount >= amountInfo.amountNeeded)
        {
            GachaManager.instance.AddUpgradeableCard(GachaManager.ITEM_TYPES.ARROWS);
        }

        if (arrowScript == null)
        {
            arrowScript = GetComponent<Arrow>();
        }

        // Restores the saved level's amount and damage the same way UpgradeItem applies a new
        // level, without removing cards.
        GachaManager.ArrowUpgradeInfo result = GachaManager.instance.GetArrowUpgrade(itemGacha.level, arrowScript.arrowType);

        UserManager.instance.UpgradeArrowAmount(arrowScript, result.amount);
        arrowScript.damage.damage = result.damage;
    }
}
