/*
 * Drives the sound and ray visuals of one hitting weapon's laser attack by listening to dispatcher
 * attack events at Display priority. Preparation start plays the sound and spawns two rays, weapon
 * activation switches those rays on, and attack end switches them off, empties the list and stops
 * the sound. Each handler ignores events for any other weapon, so the tracked weapon is expected
 * to raise the three events in that order.
 */
using FMODUnity;
using UnityEngine;
using System.Collections.Generic;

namespace Pankapu
{
  public class IketomiLaserDisplay : GameElement
  {
    public HittingWeapon Weapon = null;
    public StudioEventEmitter SoundEmitter = null;
    /// <summary>
    /// Holds the rays spawned by the current attack, from preparation start until attack end.
    /// </summary>
    private List<IketomiBossRayDisplay> m_rayDisplay = new List<IketomiBossRayDisplay>();

    protected override void OnDestroy()
    {
      base.OnDestroy();
      Weapon = null;
      SoundEmitter = null;
      m_rayDisplay = null;
    }

    protected override void OnEnable()
    {
      base.OnEnable();
      EventDispatcher.Singleton.addEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Display, new PankapuEventHandler(onAttackPreparationStartEventHandler));
      EventDispatcher.Singleton.addEventHandler(EEventType.WeaponActivation, EventDispatcher.EPriority.Display, new PankapuEventHandler(onWeaponActivationEventHandler));
      EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, new PankapuEventHandler(onAttackEndEventHandler));
    }

    protected override void OnDisable()
    {
      base.OnDisable();
      EventDispatcher.Singleton.removeEventHandler(EEventType.AttackPreparationStart, EventDispatcher.EPriority.Display, new PankapuEventHandler(onAttackPreparationStartEventHandler));
      EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponActivation, EventDispatcher.EPriority.Display, new PankapuEventHandler(onWeaponActivationEventHandler));
      EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Display, new PankapuEventHandler(onAttackEndEventHandler));
    }

    private void onAttackPreparationStartEventHandler(PankapuEventArgs args)
    {
      AttackPreparationStartEvent attackEv = args.Event as AttackPreparationStartEvent;
      // Only events whose weapon is the assigned Weapon trigger the display.
      if (attackEv.Weapon == Weapon)
      {
        SoundEmitter.Play();
        // The two rays start 50 units up-left and up-right of this element, at offsets (-50,50)
        // and (50,50). Their directions (1,-1) and (-1,-1) point them diagonally down toward each
        // other, and each lasts as long as the weapon's preparation.
        m_rayDisplay.Add(IketomiBossRayDisplayManager.Singleton.Spawn(this.Position + new Vector3(-1.0f, 1.0f) * 50.0f, new Vector2(1.0f, -1.0f), new Vector2(100.0f, 3.0f), this.Weapon.Preparation.Duration, 0, 2.0f));
        m_rayDisplay.Add(IketomiBossRayDisplayManager.Singleton.Spawn(this.Position + new Vector3(1.0f, 1.0f) * 50.0f, new Vector2(-1.0f, -1.0f), new Vector2(100.0f, 3.0f), this.Weapon.Preparation.Duration, 1, 2.0f));
      }
    }

    private void onWeaponActivationEventHandler(PankapuEventArgs args)
    {
      WeaponActivationEvent weaponActiveEv = args.Event as WeaponActivationEvent;
      // The rays switch on only at activation, not at preparation start.
      if (weaponActiveEv.Weapon == this.Weapon)
      {
        for (int i = 0; i < m_rayDisplay.Count; ++i)
        {
          m_rayDisplay[i].Activate();        
        }
      }
    }

    private void onAttackEndEventHandler(PankapuEventArgs args)
    {
      AttackEndEvent attackEndEv = args.Event as AttackEndEvent;
      if (attackEndEv.Weapon == this.Weapon)
      {
        for (int i = 0; i < m_rayDisplay.Count; ++i)
        {
          m_rayDisplay[i].Deactivate();
        }
        // Clearing after deactivation means the next preparation works only with its own two rays.
        // Without it, activation would also reach rays left from earlier attacks.
        m_rayDisplay.Clear();
        SoundEmitter.Stop();
      }
    }
  }
}
