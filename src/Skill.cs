/*
 * Base bracer skill: ExecuteSkill sets the linked Bracer's skillActived flag, and Init and End
 * clear it, with subclasses overriding these.
 */
using UnityEngine;

public class Skill : MonoBehaviour 
{
    public Bracer bracer;

    void Awake()
    {
        useGUILayout = false;
    }

    public virtual void Init()
    {
        bracer.skillActived = false;
    }

	public virtual void ExecuteSkill()
    {
        bracer.skillActived = true;
    }

    public virtual void End()
    {
        bracer.skillActived = false;
    }
}
