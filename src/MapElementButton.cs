/*
 * Sets a level marker on the map to either a not-completed peon button or a completed flag button.
 * Both paths reset the element first, wire their button to open the level-selected panel with this
 * element, and show the level number as the enum value plus one. ActivateFlag also picks the flag
 * sprites and lights one to three stars from the level's difficulty state. The state field records
 * which of the two modes was applied last.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

public class MapElementButton : MonoBehaviour {
    public enum MAP_ITEM_STATE { NOT_COMPLETED, COMPLETED }
    public MAP_ITEM_STATE state;

    public Text levelNumberText;

    [HideInInspector]
    public int levelIndex;

    [Header("Not Completed Button")]
    public Button notCompletedButton;
    public ParticleSystem glowPeon;
    public ParticleSystem smokePeon;
    public ParticleSystem eyesPeon;
    public ParticleSystem dustPeon;

    [Header("Completed Button")]
    public Button completedButton;
    public Sprite easyFlagNormal;
    public Sprite easyFlagPushed;
    public Sprite normalFlagNormal;
    public Sprite normalFlagPushed;
    public Sprite hardFlagNormal;
    public Sprite hardFlagPushed;
    public Image[] stars;
    public ParticleSystem[] starsEffect;
    public Sprite starOn;
    public ParticleSystem dustFlag;
    public ParticleSystem easyFlagParticles;
    public ParticleSystem normalFlagParticles;
    public ParticleSystem hardFlagParticles;

	// Use this for initialization
    void Awake()
    {

        // Only NOT_COMPLETED elements are hidden on wake, so an element already marked COMPLETED
        // keeps its editor setup until one of the Activate methods runs.
        if (state.Equals(MAP_ITEM_STATE.NOT_COMPLETED))
        {
            ResetMapElement();
        }
    }

    /// <summary>
    /// Hides both buttons and the number, so each Activate method starts from a blank element
    /// before showing its own parts.
    /// </summary>
    public void ResetMapElement()
    {
        notCompletedButton.gameObject.SetActive(false);
        completedButton.gameObject.SetActive(false);
        levelNumberText.gameObject.SetActive(false);
    }

    public void ActivateFlag(LevelManager.LevelInfoData levelInfoData)
    {
        ResetMapElement();
        completedButton.gameObject.SetActive(true);
        completedButton.onClick.RemoveAllListeners();
        completedButton.onClick.AddListener(() => { GUIManagerMenu.instance.OpenLevelSelectedPanel(this); });
        levelNumberText.gameObject.SetActive(true);
        // The level enum is zero-based, so a levelName of 0 is shown as "1".
        levelNumberText.text = (((int)(levelInfoData.levelName)) + 1).ToString();
        state = MAP_ITEM_STATE.COMPLETED;

        // A new SpriteState sets only the pressed sprite, so the button's other state sprites are
        // left unassigned.
        SpriteState buttonSpriteState = new SpriteState();

        // EASY lights one star, MEDIUM two and HARD three, with the TRILOGY variants treated the
        // same. Only the effect of the highest lit star plays. Any other state leaves the default
        // sprites and stars.
        switch (levelInfoData.levelState)
        {
            case LevelManager.LEVEL_STATE.EASY:
            case LevelManager.LEVEL_STATE.TRILOGY_EASY:
                completedButton.image.sprite = easyFlagNormal;
                buttonSpriteState.pressedSprite = easyFlagPushed;
                completedButton.spriteState = buttonSpriteState;
                stars[0].sprite = starOn;
                starsEffect[0].Play();
                break;
            case LevelManager.LEVEL_STATE.MEDIUM:
            case LevelManager.LEVEL_STATE.TRILOGY_MEDIUM:
                completedButton.image.sprite = normalFlagNormal;
                buttonSpriteState.pressedSprite = normalFlagPushed;
                completedButton.spriteState = buttonSpriteState;
                stars[0].sprite = starOn;
                stars[1].sprite = starOn;
                starsEffect[1].Play();
                break;
            case LevelManager.LEVEL_STATE.HARD:
            case LevelManager.LEVEL_STATE.TRILOGY_HARD:
                completedButton.image.sprite = hardFlagNormal;
                buttonSpriteState.pressedSprite = hardFlagPushed;
                completedButton.spriteState = buttonSpriteState;
                stars[0].sprite = starOn;
                stars[1].sprite = starOn;
                stars[2].sprite = starOn;
                starsEffect[2].Play();
                break;
        }
    }

    public void ActivatePeon(LevelManager.LEVEL_NAME lvlName)
    {
        ResetMapElement();
        notCompletedButton.gameObject.SetActive(true);
        notCompletedButton.onClick.RemoveAllListeners();
        notCompletedButton.onClick.AddListener(() => { GUIManagerMenu.instance.OpenLevelSelectedPanel(this); });
        levelNumberText.gameObject.SetActive(true);
        // Uses the same zero-based to one-based conversion as ActivateFlag.
        levelNumberText.text = ((int)lvlName + 1).ToString();
        state = MAP_ITEM_STATE.NOT_COMPLETED;
    }
}
