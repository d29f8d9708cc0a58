/*
 * A construction menu that fills its buttons with the user's towers or strategic objects, chosen
 * by its base type, each time it is enabled. Each button shows the item's icons and price and can
 * be clicked only when ectoplasm covers the price. A click forwards the item to the BaseElement
 * held in baseElement and then hides the panel, so baseElement must be set before any button is
 * clicked.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BaseElementPanel : MonoBehaviour
{
    /// <summary>
    /// Buttons are matched to list entries by index, so there must be at least as many buttons as
    /// items, and each button needs a child named Prize that carries a Text.
    /// </summary>
    public Button[] buttons;
    Text[] texts;

    public enum BASE_TYPE {
        TOWER,
        STRATEGIC
    }

    public BASE_TYPE baseType;

    [HideInInspector]
    public BaseElement baseElement;

    private void Awake() {
        texts = new Text[buttons.Length];
        for (int i = 0; i < buttons.Length; i++) {
            texts[i] = buttons[i].gameObject.transform.Find("Prize").GetComponent<Text>();
            // Prices start empty, so a button that no unlocked item fills shows no price.
            texts[i].text = string.Empty;
        }
    }

    private void OnEnable() {
        UpdateButtons();
    }

    void UpdateButtons() {
        if (baseType.Equals(BASE_TYPE.TOWER)) {
            List<Towers> towersList = UserManager.instance.towers;
            for (int i = 0; i < towersList.Count; i++) {
                // Items that are not UNLOCKED are skipped and their button index is left as it
                // was; later items do not shift into the gap.
                if (ElementsStore.instance.GetTower(towersList[i].type).state.Equals(ELEMENT_STATE.UNLOCKED)) {
                    // A local copy for each iteration, so each click lambda captures its own item
                    // rather than the loop variable.
                    Towers tower = towersList[i];
                    ItemInfo towerData = tower.GetComponent<ItemInfo>();
                    buttons[i].image.sprite = towerData.gameIcon;
                    SpriteState spriteState = new SpriteState();
                    spriteState.disabledSprite = towerData.gameIconDisabled;
                    spriteState.pressedSprite = towerData.gameIconPushed;
                    buttons[i].spriteState = spriteState;
                    texts[i].text = tower.prize.ToString();
                    // Listeners are cleared first because this runs on every OnEnable; without it,
                    // handlers would stack up across openings.
                    buttons[i].onClick.RemoveAllListeners();
                    // Equality is enough: with 100 ectoplasm, an item priced 100 is buyable.
                    if (UserManager.instance.GetEctoplasm() >= tower.prize) {
                        texts[i].color = Color.green;
                        buttons[i].interactable = true;
                        buttons[i].onClick.AddListener(() => CreateTower(tower));
                    }
                    else {
                        texts[i].color = Color.gray;
                        buttons[i].interactable = false;
                    }
                }
            }
        }
        else {
            List<StrategicObject> strategicList = UserManager.instance.strategics;
            for (int i = 0; i < strategicList.Count; i++) {
                if (ElementsStore.instance.GetStrategic(strategicList[i].type).state.Equals(ELEMENT_STATE.UNLOCKED)) {
                    StrategicObject strategic = strategicList[i];
                    ItemInfo strategicData = strategic.GetComponent<ItemInfo>();
                    buttons[i].image.sprite = strategicData.gameIcon;
                    SpriteState spriteState = new SpriteState();
                    spriteState.disabledSprite = strategicData.gameIconDisabled;
                    spriteState.pressedSprite = strategicData.gameIconPushed;
                    buttons[i].spriteState = spriteState;
                    texts[i].text = strategic.prize.ToString();
                    buttons[i].onClick.RemoveAllListeners();
                    if (UserManager.instance.GetEctoplasm() >= strategic.prize) {
                        texts[i].color = Color.green;
                        buttons[i].interactable = true;
                        buttons[i].onClick.AddListener(() => CreateStrategic(strategic));
                    }
                    else {
                        texts[i].color = Color.gray;
                        buttons[i].interactable = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Construction happens before the panel hides itself, and only through the slot that opened
    /// it.
    /// </summary>
    void CreateTower(Towers tower) {
        baseElement.ConstructTower(tower);
        gameObject.SetActive(false);
    }

    void CreateStrategic(StrategicObject strategic) {
        baseElement.ConstructStrategic(strategic);
        gameObject.SetActive(false);
    }
}
