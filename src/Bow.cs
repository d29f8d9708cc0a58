/*
 * Bow data: animation clips whose names are cached on Awake for lookup by string, plus element
 * type, an upgradeable damage bonus, aim offsets, launch velocity and tense time. The nested
 * BowShotModify produces a drifting aim point. It sums two sine/cosine oscillations per axis over
 * Time.time and eases toward the result each frame.
 */
using UnityEngine;

public class Bow : MonoBehaviour
{
    /// <summary>
    /// The four name strings are filled from the clips in Awake, so every clip must be assigned or
    /// GetAnimations fails.
    /// </summary>
    [HideInInspector]
    public string aimAnim = string.Empty;
    [HideInInspector]
    public string shootAnim = string.Empty;
    [HideInInspector]
    public string idleAnim = string.Empty;
    [HideInInspector]
    public string tenseAnim = string.Empty;

    [Header("Bow Animations")]
    public AnimationClip aim;
    public AnimationClip shoot;
    public AnimationClip idle;
    public AnimationClip tense;

    [Header("")]
    public ELEMENT_TYPE type;

    /// <summary>
    /// Overwritten by BowUpgrade with GachaManager.GetBowUpgrade for the bow's level.
    /// </summary>
    public int damageImprove = 5;
    public float percentageEffect = 25;
    public float offsetY_general = 0.2f;
    public float offsetY_shot = 0.5f;
    
    public float velocityArrow = 70;

    public float performanceTimeTense = 2;

    [SerializeField]
    public BowShotModify bowShowModify;

    [System.Serializable]
    public class BowShotModify
    {
        public float velocityMove = 1;

        public float angleDelay_x1 = 0.3f;
        public float angleDelay_x2 = 0.7f;

        public float angleDelay_y1 = 0.5f;
        public float angleDelay_y2 = 0.13f;

        public float amplitude_x1 = 1;
        public float amplitude_x2 = 0.5f;

        public float amplitude_y1 = 0.5f;
        public float amplitude_y2 = 0.25f;

        /// <summary>
        /// Returns v moved a fraction deltaTime*velocityMove of the way toward v plus the
        /// oscillation offset, e.g. about 1/60 per frame at 60 fps with velocityMove 1. With the
        /// defaults at Time.time 0 the offset is (1, 0.25). The z component is always 0.
        /// </summary>
        public Vector3 updateBowModify(Vector2 v)
        {
            Vector3 center = Vector3.zero;

            float radius_x1 = (Mathf.Cos(angleDelay_x1 * Time.time * Mathf.PI) * amplitude_x1);
            float radius_x2 = (Mathf.Sin(angleDelay_x2 * Time.time * Mathf.PI) * amplitude_x2);

            float radius_y1 = (Mathf.Sin(angleDelay_y1 * Time.time * Mathf.PI) * amplitude_y1);
            float radius_y2 = (Mathf.Cos(angleDelay_y2 * Time.time * Mathf.PI) * amplitude_y2);

            float radius_x = radius_x1 + radius_x2;
            float radius_y = radius_y1 + radius_y2;

            center = new Vector2(v.x+radius_x, v.y+radius_y);
            center = Vector2.Lerp(v, center, Time.deltaTime * velocityMove);
            return center;
        }
    }

    void Awake()
    {
        GetAnimations();
    }

    void GetAnimations()
    {
        aimAnim = aim.name;
        shootAnim = shoot.name;
        idleAnim = idle.name;
        tenseAnim = tense.name;
    }
}
