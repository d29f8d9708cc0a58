/*
 * A panel for the placed tower held in towerUpgrade. Each time it opens it offers an upgrade to
 * that tower's levelUpObject, priced and enabled by ectoplasm in the same way as the build panel,
 * plus a destroy button labelled with half of totalPrize. A tower with no next level gets the
 * noElement sprite, an empty price and no click handler.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeTowerPanel : MonoBehaviour
{
    public Button upgradeButton;
    Text upgradeText;

    public Button destroyButton;
    Text destroyText;

    public Sprite noElement;

    [HideInInspector]
    public Towers towerUpgrade;

    private void Awake() {
        upgradeText = upgradeButton.transform.Find("Prize").GetComponent<Text>();
        destroyText = destroyButton.transform.Find("Reward").GetComponent<Text>();
    }

    private void OnEnable() {
        UpdateButtons();
    }

    void UpdateButtons() {
        //upgradeButton

        Towers tower = towerUpgrade.levelUpObject;

        if (tower != null) {
            ItemInfo towerData = tower.GetComponent<ItemInfo>();
            upgradeButton.image.sprite = towerData.gameIcon;
            SpriteState spriteState = new SpriteState();
            spriteState.disabledSprite = towerData.gameIconDisabled;
            spriteState.pressedSprite = towerData.gameIconPushed;
            upgradeButton.spriteState = spriteState;
            upgradeText.text = tower.prize.ToString();

            upgradeButton.onClick.RemoveAllListeners();

            if (UserManager.instance.GetEctoplasm() >= tower.prize) {
                upgradeText.color = Color.green;
                upgradeButton.interactable = true;
                upgradeButton.onClick.AddListener(() => UpgradeTower());
            }
            else {
                upgradeButton.interactable = false;
                upgradeText.color = Color.grey;
            }
        }
        else {
            upgradeButton.onClick.RemoveAllListeners();
            // Without a next level the button gets the placeholder sprites and no listener, and
            // its interactable flag keeps whatever value it had before.
            upgradeButton.image.sprite = noElement;
            SpriteState spriteState = new SpriteState();
            spriteState.disabledSprite = noElement;
            spriteState.pressedSprite = noElement;
            upgradeButton.spriteState = spriteState;
            upgradeText.text = string.Empty;
        }

        //destroyButton
        destroyText.text = (towerUpgrade.totalPrize / 2).ToString();

        // Cleared on every opening so destroy handlers do not accumulate.
        destroyButton.onClick.RemoveAllListeners();

        destroyButton.onClick.AddListener(() => DestroyTower());
    }

    void UpgradeTower() {
        towerUpgrade.UpgradeTower();
        gameObject.SetActive(false);
    }

    void DestroyTower() {
        // At tutorial STEP12 a destroy click does nothing and the panel stays open.
        if (!TutorialManager.instance.currentStep.Equals(TutorialManager.TUTORIAL_STEPS.STEP12)) {
            towerUpgrade.DestroyTower();
            gameObject.SetActive(false);
        }
    }
}
