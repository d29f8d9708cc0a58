/*
 * One segment of a poison wave. Every half second it steps along its local -Z by speed, sets its
 * height to one unit above ground found by a downward raycast on the PotionTerrain layer, and
 * reports enemies it touches to its PoisonWave. The step repeats until End sets stopFlag; the next
 * step then clears particles and deactivates the object.
 */
using UnityEngine;
using System.Collections;

public class PoisonMiniWave : MonoBehaviour
{
    public Vector3 initPos;

    private float speed;
    private bool initFlag = false;
    private bool stopFlag = false;

    private PoisonWave poisonWave;

    void Awake()
    {
        useGUILayout = false;
    }

    public void Init(float s, PoisonWave pw)
    {
        if (initFlag == false)
        {
            poisonWave = pw;
            // Only the first Init records the start position, so every later Init restarts from
            // that same spot.
            initPos = transform.position;
            initFlag = true;
        }

        transform.position = initPos;
        speed = s;
        StartCoroutine(MoveWave());
    }

    IEnumerator MoveWave()
    {
        yield return new WaitForSeconds(0.5f);
        if (stopFlag)
        {
            stopFlag = false;
            GetComponent<ParticleSystem>().Clear();
            gameObject.SetActive(false);
        }
        else
        {
            int terrainLayer = LayerMask.NameToLayer("PotionTerrain");
            int terrainMask = 1 << terrainLayer;

            // The ray starts 20 units above and reaches 30 down, finding terrain from 20 above to
            // 10 below the wave.
            Vector3 rayOrigin = new Vector3(transform.position.x, transform.position.y + 20.0f, transform.position.z);
            Vector3 step = new Vector3(0,0, -speed);

            RaycastHit hit;

            if (Physics.Raycast(rayOrigin, Vector3.down, out hit, 30.0f, terrainMask))
            {
                // e.g. ground at y 2 and the wave at y 5 give step.y -2, landing it at 3 when the
                // object is unrotated, since Translate moves in local space.
                step.y = (hit.point.y + 1) - transform.position.y;
            }

            transform.Translate(step);
            // Each step starts a new coroutine; stopFlag is checked after the half-second wait, so
            // End takes effect at the next step.
            StartCoroutine(MoveWave());
        }
    }

    public void End()
    {
        stopFlag = true;
    }

    void OnTriggerEnter(Collider other)
    {
        if(poisonWave != null && other.CompareTag("Enemy"))
        {
            // Reads the EnemyController from the collider's root object.
            poisonWave.AddEnemy(other.transform.root.GetComponent<EnemyController>());
        }
    }
}
