/*
 * Bracer skill that turns on the character's particles when executed and ends ten seconds later,
 * clearing the bracer flag and turning them off; Bracer.UpdatePower sets percentage.
 */
using UnityEngine;
using System.Collections;

public class SkillImproveArrowDamage : Skill 
{
    public float percentage;

    public override void ExecuteSkill()
    {
        base.ExecuteSkill();

        LevelSettings.instance.characterController.ActivateParticles();
        StartCoroutine(WaitForEndSkill());
    }

    public override void End()
    {
        base.End();
        LevelSettings.instance.characterController.DeactivateParticles();

    }

    IEnumerator WaitForEndSkill()
    {
        yield return new WaitForSeconds(10f);

        End();
    }
}
