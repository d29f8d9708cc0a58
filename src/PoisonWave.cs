/*
 * Spreads a poison wave from a point. Init places the wave, starts each child PoisonMiniWave, and
 * after t seconds tells them to stop, turns off the character's particles and forgets the enemies
 * hit. Mini-waves report contacts through AddEnemy, which damages each enemy once per wave.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PoisonWave : MonoBehaviour
{
    public float speedWave = 1f;
    public PoisonMiniWave[] poisonMiniWaves;

    public List<EnemyController> enemies;

    Damage damage;

    void Awake()
    {
        useGUILayout = false;
    }

    void InitChilds()
    {
        poisonMiniWaves = new PoisonMiniWave[transform.childCount];
        int i = 0;
        
        foreach(Transform child in transform)
        {
            poisonMiniWaves[i] = child.GetComponent<PoisonMiniWave>();
            i++;
        }
    }

    public void Init(Vector3 p, Damage d, float t)
    {
        transform.position = p;
        damage = d;
        // Children are collected only when the array is empty, so mini-waves assigned in the
        // inspector are kept.
        if(poisonMiniWaves.Length == 0)
        {
            InitChilds();
        }
        for(int i = 0; i < poisonMiniWaves.Length; i++)
        {
            poisonMiniWaves[i].gameObject.SetActive(true);
            poisonMiniWaves[i].Init(speedWave, this);
        }

        StartCoroutine(EndWave(t));
    }

    public IEnumerator EndWave(float t)
    {
        yield return new WaitForSeconds(t);

        for (int i = 0; i < poisonMiniWaves.Length; i++)
        {
            poisonMiniWaves[i].End();
        }
        LevelSettings.instance.characterController.DeactivateParticles();

        // Clearing the list lets the same enemies be damaged again after the next Init.
        enemies.Clear();
    }

    public void AddEnemy(EnemyController e)
    {
        // Repeat contacts from several mini-waves are ignored until EndWave clears the list.
        if (!enemies.Contains(e))
        {
            e.GetDamageNormal(damage, ELEMENT_TYPE.NO_ITEM);
            enemies.Add(e);
        }
    }
}
