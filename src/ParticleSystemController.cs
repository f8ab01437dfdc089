/*
 * Drives a group of particle systems as one: play, stop, emit, toggle emission, and pause or
 * resume on the game's pause events while enabled. With AutoDisable set, Run raises Disabled and
 * deactivates the GameObject once none of the systems is alive. Pausing stops the simulation and
 * disables sub emitters, remembering which ones it turned off so that Resume re-enables only
 * those. A linked actor overrides IsPlaying and keeps the systems running through a cutscene pause
 * that targets it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pankapu
{
[ExecuteInEditMode]
public class ParticleSystemController : GameElement 
{
    public ParticleSystem[] ParticleSystems;

    [Tooltip("Don't pause this particle system if actor is targeted by a cutscene")]
    public Actor LinkedActor;

    public bool AutoDisable = true;

    public event System.EventHandler Disabled;
    /// <summary>
    /// A single args instance is reused for every Disabled raise.
    /// </summary>
    private System.EventArgs m_eventArgs = new System.EventArgs();

    private List<ParticleSystem> m_particleSystemsWithSubEmitters = new List<ParticleSystem>();

    public override bool IsPlaying
    {
        get
        {
            if(LinkedActor)
                return LinkedActor.IsPlaying;
            return base.IsPlaying;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        ParticleSystems = null;
        LinkedActor = null;
        m_particleSystemsWithSubEmitters.Clear();
        m_particleSystemsWithSubEmitters = null;
    }

    [ContextMenu("Populate")]
    public void Populate()
    {
        // Includes inactive children; run from the inspector context menu.
        ParticleSystems = GetComponentsInChildren<ParticleSystem>(true);
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        EventDispatcher.Singleton.addEventHandler(EEventType.PauseStart, EventDispatcher.EPriority.Display, OnPauseStartEventHandler);
        EventDispatcher.Singleton.addEventHandler(EEventType.PauseEnd, EventDispatcher.EPriority.Display, OnPauseEndEventHandler);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        EventDispatcher.Singleton.removeEventHandler(EEventType.PauseStart, EventDispatcher.EPriority.Display, OnPauseStartEventHandler);
        EventDispatcher.Singleton.removeEventHandler(EEventType.PauseEnd, EventDispatcher.EPriority.Display, OnPauseEndEventHandler);
    }

    public override void Run()
    {
        base.Run();

        if (AutoDisable)
        {
            // Any live system ends the check for this frame; with an empty array, the object is
            // disabled on the first Run.
            for (int i = 0; i < this.ParticleSystems.Length; i++)
            {
                ParticleSystem part = this.ParticleSystems[i];
                if(part.IsAlive())
                {
                    return;
                }
            }
            if(this.Disabled != null)
            {
                this.Disabled(this, m_eventArgs);
            }
            this.gameObject.SetActive(false);
        }
    }

    public bool EnableEmission 
    {
        set 
        {
            for (int i = 0; i < ParticleSystems.Length; i++)
            {
                ParticleSystem particleSystem = ParticleSystems[i];
                // Null or destroyed entries are skipped here.
                if (particleSystem)
                {
                    ParticleSystem.EmissionModule emission = particleSystem.emission;
                    emission.enabled = value;
                }
            }
        }
    }

    public void Emit(int count)
    {
        for (int i = 0; i < ParticleSystems.Length; i++)
        {
            ParticleSystem particleSystem = ParticleSystems[i];
            particleSystem.Emit(count);
        }
    }

    public void Pause()
    {
        for (int i = 0; i < ParticleSystems.Length; i++)
        {
            ParticleSystem particleSystem = ParticleSystems[i];
            ParticleSystem.MainModule main = particleSystem.main;
            main.simulationSpeed = 0f;

            // Sub emitters
            ParticleSystem.SubEmittersModule subEmitters = particleSystem.subEmitters;
            // Only sub emitters that were on are disabled and recorded, so pausing twice does not
            // record a system twice.
            if (subEmitters.enabled)
            {
                subEmitters.enabled = false;
                this.m_particleSystemsWithSubEmitters.Add(particleSystem);
            }
        }
    }

    public void Resume()
    {
        for (int i = 0; i < ParticleSystems.Length; i++)
        {
            ParticleSystem particleSystem = ParticleSystems[i];
            ParticleSystem.MainModule main = particleSystem.main;
            // Speed goes back to 1, not to any value set before the pause.
            main.simulationSpeed = 1f;
        }

        for (int i = 0; i < this.m_particleSystemsWithSubEmitters.Count; i++)
        {
            ParticleSystem particleSystem = this.m_particleSystemsWithSubEmitters[i];
            ParticleSystem.SubEmittersModule subEmitters = particleSystem.subEmitters;
            subEmitters.enabled = true;
        }
        this.m_particleSystemsWithSubEmitters.Clear();
    }

    public void Play()
    {
        for (int i = 0; i < ParticleSystems.Length; i++)
        {
            ParticleSystem particleSystem = ParticleSystems[i];
            particleSystem.Play();
        }
    }

    public void Stop()
    {
        for (int i = 0; i < ParticleSystems.Length; i++)
        {
            ParticleSystem particleSystem = ParticleSystems[i];
            particleSystem.Stop();
        }
    }

    private void OnPauseStartEventHandler(PankapuEventArgs args)
    {
        PauseStartEvent e = args.Event as PauseStartEvent;
        // PauseType is tested as bit flags against AffectedByPause.
        if ((e.PauseType & this.AffectedByPause) != 0)
        {
            // Pauses unless this is a cutscene pause and the linked actor is targeted by that
            // cutscene.
            if(!LinkedActor || e.PauseType != EPauseType.CutScene || (LinkedActor && e.PauseType == EPauseType.CutScene && !LinkedActor.TargetedByCutScene))
                this.Pause();
        }
    }

    private void OnPauseEndEventHandler(PankapuEventArgs args)
    {
        PauseEndEvent e = args.Event as PauseEndEvent;
        // Resumes for any matching pause type, without the actor check used when pausing.
        if ((e.PauseType & this.AffectedByPause) != 0)
        {
            this.Resume();
        }
    }
}
}
