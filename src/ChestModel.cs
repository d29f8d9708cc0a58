using UnityEngine;
using DG.Tweening;

public class ChestModel : MonoBehaviour {

    public ParticleSystem auraParticles;
    public Animation chestAnim;
    public LightAnimation lightAnimation;
    public EjectParts ejectParts;
    public SkinnedMeshRenderer model;
    public MeshRenderer[] chains;

    /// <summary>
    /// Assigning .material gives each chain its own material instance built from material.
    /// </summary>
    public void UpdateChainsMaterial(Material material)
    {
        for(int i=0;i<chains.Length;++i)
        {
            chains[i].material = material;
        }
    }
}
