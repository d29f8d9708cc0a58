/*
 * Shows the player's gold, gems and energy, and handles buying an energy refill. The Update
 * methods only write numbers into texts. OpenBuyMoreEnergy prices a refill up to the current
 * level's energy cap and opens the buy-more panel with two actions. One pays with gems, or sends
 * the player to the gems shop when they have too few. The other requests a rewarded video.
 * RechargeEnergy fills energy to the cap and refreshes the level panel if it is open.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PlayerInfoPanel : MonoBehaviour
{
    public Text goldAmount;
    public Text gemsAmount;
    public Text energyAmount;
    public Button buyEnergyButton;
    public GameObject timerObject;
    public Text timerText;
    public AudioClip buyEnergySound;


    static Action toDoOnVideoActions;

    private void Awake()
    {
        // Clearing listeners first keeps the handler from being added twice if Awake's wiring is
        // repeated.
        buyEnergyButton.onClick.RemoveAllListeners();
        buyEnergyButton.onClick.AddListener(OpenBuyMoreEnergy);
    }

    public void UpdateGoldAmount(int gold)
    {
        goldAmount.text = gold.ToString();
    }

    public void UpdateGemsAmount(int gems)
    {
        gemsAmount.text = gems.ToString();
    }

    public void UpdateEnergyAmount(int energy, int maxEnergy)
    {
        // Writes energy as current over maximum, for example "12/30".
        energyAmount.text = energy.ToString() + "/" + maxEnergy;
    }

    public void OpenBuyMoreEnergy()
    {
        PersistentDataObject.instance.SetString(STRING_PARAMS.guiInteractor, "muestra_refillEnergia");
        AnalyticsManager.instance.UseGUI();
        // Cost is the missing energy times gems per energy. For a cap of 30, current energy 12 and
        // 2 gems per energy, the cost is (30 - 12) * 2 = 36. At full energy the cost is zero.
        int cost = ((UserManager.instance.playerLevels[UserManager.instance.level].energy - UserManager.instance.GetEnergy()) * UserManager.instance.gemsPerEnergy);


        GUIManagerMenu.instance.buyMorePanelScript.OpenBuyItem("REFILL_ENERGY_LABEL", "REFILL_ENERGY_QUESTION", cost);

        GUIManagerMenu.instance.buyMorePanelScript.AddAction(() => {
            GUIManagerMenu.instance.CloseBuyMore();
            // Cost is fixed when the panel opens, but the gem balance is read at click time.
            if (UserManager.instance.GetGems() >= cost)
            {
                PersistentDataObject.instance.SetString(STRING_PARAMS.itemType, "ENERGY");
                PersistentDataObject.instance.SetString(STRING_PARAMS.itemName, "ENERGY");
                PersistentDataObject.instance.SetInt(INT_PARAMS.productAmount, UserManager.instance.playerLevels[UserManager.instance.level].energy);
                PersistentDataObject.instance.SetInt(INT_PARAMS.productCost, cost);
                AnalyticsManager.instance.BuyEnergy();

                // The analytics values and BuyEnergy event are recorded before gems are deducted
                // and energy is refilled.
                UserManager.instance.ModifyGems(-cost);

                RechargeEnergy();
            }
            else {
                // The level-selected panel is closed first when it is open, and then the gems shop
                // opens.
                if (GUIManagerMenu.instance.levelSelectedPanel.activeSelf)
                {
                    GUIManagerMenu.instance.CloseLevelSelectedPanel();
                }
                GUIManagerMenu.instance.OpenShopPanel(ShopPanel.ZONE.GEMS);
            }
        });

        // The reward request is prepared when the panel opens, before the player picks the video
        // option.
        AdsManager.instance.PrepareRewardRequest(AD_TYPES.REFILL_ENERGY);
        GUIManagerMenu.instance.buyMorePanelScript.AddVideoAction(() => {
            AdsManager.instance.RequestReward(AD_TYPES.REFILL_ENERGY);
            GUIManagerMenu.instance.CloseBuyMore();
        });
        
    }

    public void RechargeEnergy()
    {
        SoundManager.instance.PlayClip(buyEnergySound);
        // Sets energy to the cap for the player's current level, the same amount used to price the
        // refill.
        UserManager.instance.SetEnergy(UserManager.instance.playerLevels[UserManager.instance.level].energy, false, false);
        if (GUIManagerMenu.instance.levelSelectedPanel.activeSelf)
        {
            GUIManagerMenu.instance.levelSelectedPanelScript.UpdateInfo();
        }
    }

    /// <summary>
    /// The buy button and the timer are always shown and hidden together.
    /// </summary>
    public void ActivateEnergyTimer()
    {
        buyEnergyButton.gameObject.SetActive(true);
        timerObject.SetActive(true);
    }

    public void DeactivateEnergyTimer()
    {
        buyEnergyButton.gameObject.SetActive(false);
        timerObject.SetActive(false);
    }
}
