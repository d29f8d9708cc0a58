/*
 * Wrist item with a reloading skill. During the action stage, each GameManager.OnUpdate tick
 * advances a reload timer and reports progress to the GUI until the timer reaches the fixed reload
 * time. After that, ActiveSkills can fire the sibling Skill once and restart the reload. A hunter
 * bow cuts the reload to 75% at Awake. The OnUpdate subscription lasts only while the component is
 * enabled. UpdatePower routes upgrade power into the skill component that matches the bracer type.
 */
using UnityEngine;

public class Bracer : MonoBehaviour
{
    public float reloadTimeSkill;

    public float currentTimeReload;

    /// <summary>
    /// Set by the attached Skill on execute and cleared on Init or End.
    /// </summary>
    public bool skillActived =false;

    /// <summary>
    /// Effective reload time fixed in Awake; changes to reloadTimeSkill afterwards have no effect.
    /// </summary>
    private float reloadTimeSkillFixed;


	public int power;
    /// <summary>
    /// Starts true, so the skill must reload fully before its first use.
    /// </summary>
    private bool reloadingSkill = true;

	public ELEMENT_TYPE type;

    private Skill bracerSkill;
    private SkillRain skillRain;
    [HideInInspector]
    public SkillImproveArrowDamage skillImproveArrowDamage;
    [HideInInspector]
    public SkillImproveTowerDamage skillImproveTowerDamage;

    void Awake()
    {
        useGUILayout = false;
        bracerSkill = GetComponent<Skill>();
        skillRain = GetComponent<SkillRain>();
        skillImproveArrowDamage = GetComponent<SkillImproveArrowDamage>();
        skillImproveTowerDamage = GetComponent<SkillImproveTowerDamage>();

        // e.g. reloadTimeSkill 20 becomes 15 with a hunter bow; LevelSettings and its character
        // controller must exist when this Awake runs.
        if (!LevelSettings.instance.characterController.HasHunterBow())
        {
            reloadTimeSkillFixed = reloadTimeSkill;
        }
        else
        {
            reloadTimeSkillFixed = reloadTimeSkill * 0.75f;
        }
    }

    void OnEnable()
    {
        GameManager.OnUpdate += DoUpdate;
    }

    void OnDisable()
    {
        GameManager.OnUpdate -= DoUpdate;
    }

    /// <summary>
    /// Returns false while reloading; otherwise restarts the reload from zero and runs the effect,
    /// giving one activation per full reload.
    /// </summary>
    public virtual bool ActiveSkills()
    {
        if (reloadingSkill == false)
        {
            reloadingSkill = true;
            currentTimeReload = 0.0f;
            EffectSkill();
            return true;
        }

        return false;
    }

	public void DoUpdate()
	{
		// Time accrues only while the stage is in action, so other stage states hold the timer
		// where it is.
		if (reloadingSkill && LevelSettings.instance.stageInfo.IsAction())
		{
			currentTimeReload += Time.deltaTime;
			
			if (currentTimeReload >= reloadTimeSkillFixed)
			{
				// Clamped so the GUI shows exactly full, e.g. 15.02 becomes 15.
				currentTimeReload = reloadTimeSkillFixed;
				Utils.Log("Puedo usar la Skill " + Time.time);
				reloadingSkill = false;
				LevelSettings.instance.guiManager.UpdateBracerSkill(currentTimeReload, reloadTimeSkillFixed);
				LevelSettings.instance.guiManager.SkillPrepared();
                // Starts the bracer tutorial when the main tutorial is done but the bracer
                // tutorial is not.
                if (!GameManager.instance.tutorialBracerDone && GameManager.instance.tutorialDone)
                {
                    TutorialManager.instance.StartBracerTutorial();
                    TutorialManager.instance.StartStepBracer(TutorialManager.TUTORIAL_STEPS.BRACER_STEP0);
                }
            }
			else
			{
				LevelSettings.instance.guiManager.UpdateBracerSkill(currentTimeReload, reloadTimeSkillFixed);
			}
		}	
	}

	public bool IsDamageBracer()
	{
		return type.Equals(ELEMENT_TYPE.BRACER_MITHRIL) || type.Equals(ELEMENT_TYPE.BRACER_DRAGON) || 
            type.Equals(ELEMENT_TYPE.BRACER_ADAMANTIUM) || type.Equals(ELEMENT_TYPE.BRACER_DARK_ELVEN);
	}

	public bool IsPercentageBracer()
	{
		return type.Equals(ELEMENT_TYPE.BRACER_ELVEN) || type.Equals(ELEMENT_TYPE.BRACER_GOBLIN) 
            || type.Equals(ELEMENT_TYPE.BRACER_VOODOO);
	}

    /// <summary>
    /// Reload progress from 0 to 1, e.g. 7.5 of 15 gives 0.5.
    /// </summary>
    public float GetPercReloadSkill()
    {
        return currentTimeReload / reloadTimeSkillFixed;
    }

    /// <summary>
    /// Reports the use to quests and executes only when a Skill component is present.
    /// </summary>
    public virtual void EffectSkill()
    {
        if(bracerSkill != null)
        {
            QuestManager.instance.CastUseBracer(type);
            
            bracerSkill.ExecuteSkill();
        }
    }

    /// <summary>
    /// Skill components are otherwise looked up only in Awake, so they are fetched again here if
    /// unset.
    /// </summary>
    public void UpdatePower(int pw)
    {
        if(skillRain == null)
        {
            skillRain = GetComponent<SkillRain>();
        }

        if(skillImproveArrowDamage == null)
        {
            skillImproveArrowDamage = GetComponent<SkillImproveArrowDamage>();
        }

        if(skillImproveTowerDamage == null)
        {
            skillImproveTowerDamage = GetComponent<SkillImproveTowerDamage>();
        }

        power = pw;

        // MITHRIL, DRAGON and ADAMANTIUM take power as rain damage per element. ELVEN takes it as
        // the arrow damage percentage and GOBLIN as the tower damage percentage. DARK_ELVEN,
        // VOODOO and any other type only store power.
        switch (type)
        {
            case ELEMENT_TYPE.BRACER_DARK_ELVEN:
                break;
            case ELEMENT_TYPE.BRACER_MITHRIL:
                skillRain.damagePerElement.damage = power;
                break;
            case ELEMENT_TYPE.BRACER_ELVEN:
                skillImproveArrowDamage.percentage = power;
                break;
            case ELEMENT_TYPE.BRACER_GOBLIN:
                skillImproveTowerDamage.percentage = power;
                break;
            case ELEMENT_TYPE.BRACER_DRAGON:
                skillRain.damagePerElement.damage = power;
                break;
            case ELEMENT_TYPE.BRACER_ADAMANTIUM:
                skillRain.damagePerElement.damage = power;
                break;
            case ELEMENT_TYPE.BRACER_VOODOO:
                break;
            default:
                break;
        }
    }
}
