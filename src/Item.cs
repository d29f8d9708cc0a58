/*
 * Tags a scene object with an element or equipment kind; the enum mixes element variants with bow,
 * bracer and slot entries.
 */
using UnityEngine;

public class Item : MonoBehaviour {

    /// <summary>
    /// Values are explicit and 1 and 2 are unused; Unity serializes enum fields as integers, so
    /// renumbering a member changes what existing saved type fields mean.
    /// </summary>
    public enum ELEMENT_TYPE { 
        NORMAL = 0,
        FIRE = 3,               FIRE_RADIOUS = 4,           FIRE_MULTIPLE = 5,
        ELECTRIC = 6,           ELECTRIC_RADIOUS = 7,       ELECTRIC_MULTIPLE = 8,
        ICE = 9,                ICE_RADIOUS = 10,           ICE_MULTIPLE = 11,
        STUN = 12,              STUN_RADIOUS = 13,          STUN_MULTIPLE = 14,
        POISON = 15,            POISON_RADIOUS = 16,        POISON_MULTIPLE = 17,
        EXPLOSIVE = 18,         EXPLOSIVE_RADIOUS = 19,     EXPLOSIVE_MULTIPLE = 20,        BONE_BOW = 21,          
        HUNTER_BOW = 22,        DARK_ELVEN_BOW = 23,        BONE_CRUSHER_BOW = 24,          MITHRIL_BOW = 25,
        ELVEN_BOW = 26,         SOFT_LEATHER_BRACER = 27,   HARD_LEATHER_BRACER = 28,       DARK_ELVEN_BRACER = 29,
        MITHRIL_BRACER = 30,    ELVEN_BRACER = 31,          GOBLIN_BRACER = 32,             GUARDIAN_BRACER = 33,
        DRAGON_BOW = 34,        DRAGON_BRACER = 35,         DARK_IRON_BOW = 36,             ADAMANTIUM_BRACER = 37,
        GOBLIN_BOW = 38,        HORUS_BOW = 39,             GUARDIAN_BOW = 40,              VOODOO_BRACER = 41,
        ALL_BOWS = 42,          ALL_BRACERS = 43,           QUIVER_SLOT = 44    }

    /// <summary>
    /// Set in the Inspector; defaults to NORMAL, value 0.
    /// </summary>
    public ELEMENT_TYPE type;
}
