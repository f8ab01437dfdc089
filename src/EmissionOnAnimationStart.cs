/*
 * Ties the emission of every ParticleSystem on this GameObject to the Spine animations named in
 * Animations. Emission is switched off at Start. The skeleton's state events then turn it on when
 * a listed animation starts, and off when a listed non-looping animation completes or a listed
 * looping one is interrupted. Only emission is toggled, so particles already alive finish their
 * lifetime.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

namespace Pankapu
{
public class EmissionOnAnimationStart : MonoBehaviour
{
    public SkeletonAnimation Skeleton;
    public string[] Animations;

    private ParticleSystem[] m_particleSystems;

	/// <summary>
	/// Skeleton's animation state must exist by now, since the three handlers are attached to it
	/// here.
	/// </summary>
	private void Start()
    {
        m_particleSystems = GetComponents<ParticleSystem>();
        for (int i = 0; i < m_particleSystems.Length; i++)
        {
            ParticleSystem particleSystem = m_particleSystems[i];
            ParticleSystem.EmissionModule emission = particleSystem.emission;
            emission.enabled = false;
        }

        this.Skeleton.state.Start += OnAnimationStart;
        this.Skeleton.state.Complete += OnAnimationComplete;
        this.Skeleton.state.Interrupt += OnAnimationInterrupt;
    }

    private void OnAnimationStart(TrackEntry trackEntry)
    {
        // Matching is by exact animation name; animations not in Animations leave emission as it
        // is.
        if(System.Array.IndexOf(Animations, trackEntry.Animation.Name) != -1)
        {
            for (int i = 0; i < m_particleSystems.Length; i++)
            {
                ParticleSystem particleSystem = m_particleSystems[i];
                ParticleSystem.EmissionModule emission = particleSystem.emission;
                emission.enabled = true;
            }
        }
    }

    private void OnAnimationComplete(TrackEntry trackEntry)
    {
        // Turns emission off on Complete, except for looping animations, for which Spine raises
        // Complete at the end of each loop; those are handled on Interrupt.
        if (!trackEntry.Loop && System.Array.IndexOf(Animations, trackEntry.Animation.Name) != -1)
        {
            for (int i = 0; i < m_particleSystems.Length; i++)
            {
                ParticleSystem particleSystem = m_particleSystems[i];
                ParticleSystem.EmissionModule emission = particleSystem.emission;
                emission.enabled = false;
            }
        }
    }

    private void OnAnimationInterrupt(TrackEntry trackEntry)
    {
        // Only looping tracks are handled here; non-looping ones are switched off on Complete.
        if (trackEntry.Loop && System.Array.IndexOf(Animations, trackEntry.Animation.Name) != -1)
        {
            for (int i = 0; i < m_particleSystems.Length; i++)
            {
                ParticleSystem.EmissionModule emission = m_particleSystems[i].emission;
                emission.enabled = false;
            }
        }
    }
}
}
