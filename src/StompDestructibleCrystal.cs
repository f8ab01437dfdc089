/*
 * Runs a crystal platform that shatters when a MovableActor with StompEnabled lands on it. Break
 * clears the grounded elements, disables the collider, and starts the explosion particles and
 * sound. Run hides the sprite 0.2 s later. When the explosion reports Disabled, the whole object
 * is deactivated. While enabled, it blocks weapon hits on itself from every weapon except
 * BraveryRodeo.
 */
using UnityEngine;
using FMODUnity;
using System;
using Pankapu.Helper;

namespace Pankapu
{
  public class StompDestructibleCrystal : AbstractInstantBreakingPlatform
  {
    public SpriteRenderer Renderer;
    public Collider2D Collider;
    public ParticleSystemController Explosion;
    public StudioEventEmitter ExplosionEventEmitter;

    /// <summary>
    /// Counts time since Break; the sprite stays visible for the first 0.2 s of the explosion.
    /// </summary>
    protected float m_disableRendererTimer;
    protected bool m_disableRendererTimerEnabled;

    protected override void OnEnable()
    {
      base.OnEnable();
      // Both handlers are added here and removed in OnDisable, so they only act while the object
      // is enabled.
      Explosion.Disabled += OnExplosionDisabledEventHandler;
      EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, OnWeaponHitEventHandler);
    }

    protected override void OnDisable()
    {
      base.OnDisable();
      Explosion.Disabled -= OnExplosionDisabledEventHandler;
      EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, OnWeaponHitEventHandler);
    }

    public override void Run()
    {
      base.Run();
      if (m_disableRendererTimerEnabled)
      {
        m_disableRendererTimer += Time.deltaTime;
        if (m_disableRendererTimer > 0.2f)
        {
          Renderer.enabled = false;
          m_disableRendererTimerEnabled = false;
        }
      }
    }

    private void OnWeaponHitEventHandler(PankapuEventArgs args)
    {
      WeaponHitEvent weaponHitEvent = args.Event as WeaponHitEvent;
      if (weaponHitEvent.Target == this && weaponHitEvent.Weapon.WeaponID != EWeaponID.BraveryRodeo)
      {
        // Set at Modifier priority on the shared WeaponHit event, marking the hit as blocked for
        // later handlers.
        weaponHitEvent.IsBlocked = true;
      }
    }

    public override bool CheckBreak(IGroundedGameElement gameElement)
    {
      var actor = gameElement as MovableActor;
      return actor ? actor.StompEnabled : false;
    }

    public override void Break()
    {
      ClearGroundedElements();
      m_disableRendererTimer = 0;
      m_disableRendererTimerEnabled = true;

      Collider.enabled = false;
      Explosion.gameObject.SetActive(true);
      ExplosionEventEmitter.Play();
    }

    private void OnExplosionDisabledEventHandler(object sender, EventArgs e)
    {
      // Deactivating also runs OnDisable, which detaches both handlers.
      gameObject.SetActive(false);
    }

  }
}
