/*
 * Defines a boss actor whose life is split into phases. The amounts in PhaseLifePoints add up to
 * its full life, and on each phase change of the controller the life minimum is set to the total
 * of the later phases. Dispatcher handlers cancel lethal-zone damage and block weapon hits
 * depending on the phase and the controller's stun timer. Each hit that is not blocked spawns five
 * thrown Gelath at a point on the right edge of the weapon-hit collider, computed from the
 * collider's outline.
 */
using Pankapu.Helper;
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Pankapu
{
  public class KingGelato : Actor, IBoss
  {
    public KingGelatoLaserBeam LaserBeam = null;
    public KingGelatoController Controller = null;
    public int[] PhaseLifePoints = null;

    public override EActorType ActorType
    {
      get
      {
        return EActorType.Enemy;
      }
    }

    public override EActorID ActorID
    {
      get
      {
        return EActorID.KingGelato;
      }
    }

    public override bool IsDead
    {
      get
      {
        return LifePointsFeature.Value <= 0;      
      }
    }

    public LifePointsFeature LifePointsFeature
    {
      get;
      private set;
    }

    public int MaxLifePoints
    {
      get
      {
        return LifePointsFeature.MaxValue;
      }
    }

    public float LifeBarProgress
    {
      get
      {
        // Fraction of life left: 150 out of 300 gives 0.5.
        return (float)LifePointsFeature.Value / (float)LifePointsFeature.MaxValue;
      }
    }
    private DizzinessInvulnerabilityAction m_invulnerabilityToDizziness = null;
    private Transform m_weaponHitTransform = null;

    protected override void Awake()
    {
      base.Awake();
      LifePointsFeature = new LifePointsFeature(this);
      // The min-value update in OnControllerCurrentPhaseChanged is driven by this subscription.
      Controller.CurrentPhaseChanged += new EventHandler(OnControllerCurrentPhaseChanged);
      m_invulnerabilityToDizziness = new DizzinessInvulnerabilityAction();
      m_invulnerabilityToDizziness.Target = this;
      // Cached so ComputeRightestPoint can map the collider paths with it.
      m_weaponHitTransform = MainWeaponHitCollider.GetComponent<Transform>();
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      LaserBeam = null;
      Controller = null;
      PhaseLifePoints = null;
      m_invulnerabilityToDizziness = null;
      m_weaponHitTransform = null;
      LifePointsFeature.Uninitialize();
      LifePointsFeature = null;
    }
    
    protected override void OnEnable()
    {
      base.OnEnable();
      EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Validator, new PankapuEventHandler(onLifePointsChangeEventHandler));
      EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, new PankapuEventHandler(onWeaponHitEventHandler));
      // Registered twice: the Modifier pass blocks hits and sets the hit position, and the
      // Condition pass reacts to hits left unblocked.
      EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onWeaponHitEventHandler));
    }

    protected override void OnDisable()
    {
      base.OnDisable();
      EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Validator, new PankapuEventHandler(onLifePointsChangeEventHandler));
      EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, new PankapuEventHandler(onWeaponHitEventHandler));
      EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, new PankapuEventHandler(onWeaponHitEventHandler));
    }

    protected override void Initialize()
    {
      // With PhaseLifePoints {100, 80, 50}, the life starts at 230 and the second argument is 130.
      // That second value sums every phase after the first, the same value the phase-change
      // handler computes for phase 0.
      int maxLifePoints = 0;
      int maximum = 0;
      for (int i = 0; i < PhaseLifePoints.Length; ++i)
      {
        maxLifePoints += PhaseLifePoints[i];
        if (i > 0)
          maximum += PhaseLifePoints[i];
      }
      LifePointsFeature.Initialize(maxLifePoints, maximum, maxLifePoints);    
       // Dizziness invulnerability lasts from initialization until despawnEndImpl stops it.
       m_invulnerabilityToDizziness.Start();
    }

    protected override void despawnEndImpl(DespawnEndEvent e)
    {
      base.despawnEndImpl(e);
      LifePointsFeature.Uninitialize();
      m_invulnerabilityToDizziness.Stop();
    }

    /// <summary>
    /// Callback executed after the current phase of the Controller is changed.
    /// Updates the minimum value of the Life Points feature, depending on the current phase.
    /// </summary>
    private void OnControllerCurrentPhaseChanged(object sender, EventArgs e)
    {
      // Minimum value of the current phase is the sum of the Life Points of the next phases
      int minValueNextPhase = 0;
      // With {100, 80, 50}, phase 0 gives 130, phase 1 gives 50, and the last phase gives 0.
      for (int i = Controller.CurrentPhase + 1; i < PhaseLifePoints.Length; ++i)
      {
        minValueNextPhase += PhaseLifePoints[i];
      }

      FeatureMinValueChangeAction actionChangeMin = new FeatureMinValueChangeAction(this);
      actionChangeMin.FeatureType = EFeatureType.LifePoints;
      // Set replaces the previous minimum instead of adding to it.
      actionChangeMin.Operation = EOperationType.Set;
      actionChangeMin.Modifier = minValueNextPhase;
      actionChangeMin.Start();
    }

    /// <summary>
    /// Cancels LifePointsChangeEvents caused by a LethalZone after the first phase, depending on the current phase.
    /// </summary>
    private void onLifePointsChangeEventHandler(PankapuEventArgs args)
    {
      LifePointsChangeEvent lifePointsChangeEvent = args.Event as LifePointsChangeEvent;
      if (lifePointsChangeEvent.Target.Equals(this) && lifePointsChangeEvent.Reason == EFeatureChangeReason.LethalZone && this.Controller.CurrentPhase > 0)
      {
        // Phase 2 cancels every lethal-zone change. Phase 1 lets one through only while the stun
        // timer runs and the source either is not a LethalZone (the cast gives null) or has the
        // Bravery aegis.
        if (Controller.CurrentPhase == 2)
        {
          lifePointsChangeEvent.IsCancelled = true;
        }
        else if (Controller.CurrentPhase == 1)
        {
          LethalZone lifethalZone = lifePointsChangeEvent.Source as LethalZone;

          if (!Controller.MudjinStunTimerEnabled || (lifethalZone != null && lifethalZone.SourceAegis != EAegisType.Bravery))
            lifePointsChangeEvent.IsCancelled = true;
        }
      }
    }

    private void onWeaponHitEventHandler(PankapuEventArgs args)
    {
      WeaponHitEvent weaponHitEvent = args.Event as WeaponHitEvent;
      if (args.Priority == EventDispatcher.EPriority.Modifier)
      {
        if (weaponHitEvent.Target == this)
        {
          // Hits are blocked always in phase 2, and in phase 1 unless the stun timer runs and the
          // source aegis is not Ardour. Phase 0 never blocks.
          if ((Controller.CurrentPhase == 1 && (!Controller.MudjinStunTimerEnabled || weaponHitEvent.SourceAegis == EAegisType.Ardour)) || Controller.CurrentPhase == 2)
            weaponHitEvent.IsBlocked = true;
          // The hit position is set even for blocked hits: the weapon's height on the collider's
          // right edge.
          weaponHitEvent.WeaponHitPositionSetted = true;
          weaponHitEvent.WeaponHitPosition = new Vector2(ComputeRightestPoint(weaponHitEvent.Weapon.Position.y), weaponHitEvent.Weapon.Position.y);
        }
      }
      else if (weaponHitEvent.Target == this && !weaponHitEvent.IsBlocked)
      {
        // A Bravery sword throw makes the boss invulnerable for 10 seconds to that weapon's attack
        // ID.
        if (weaponHitEvent.Weapon.WeaponID == EWeaponID.BraverySwordThrow)
        {
          WeaponHitInvulnerabilityAction weaponHitInvulnerabilityAction = ActionPool<WeaponHitInvulnerabilityAction>.GetAction();
          weaponHitInvulnerabilityAction.Target = this;
          weaponHitInvulnerabilityAction.Weapon = weaponHitEvent.Weapon;
          weaponHitInvulnerabilityAction.AttackId = weaponHitEvent.AttackID;
          weaponHitInvulnerabilityAction.Duration = 10.0f;
          weaponHitInvulnerabilityAction.Reason = EInvulnerabilityReason.Other;
          weaponHitInvulnerabilityAction.Start();
        }
        // Five Gelath spawn at the hit point. They deal no contact damage, ignore platforms and
        // are killed on landing. Each is thrown with a random first argument between 20 and 30 and
        // an angle of 10 to 75 degrees, converted to radians.
        for (int i = 0; i < 5; ++i)
        {
          Gelath gelath = GelathManager.Singleton.Spawn(weaponHitEvent.WeaponHitPosition, true, true, string.Empty, false, false) as Gelath;
          gelath.KillWhenGrounded = true;
          gelath.ActorHitDamages = 0;
          gelath.Activator.ResetAutoActivation = true;
          gelath.Activator.ResetAutoActivationDuration = 10.0f;
          gelath.Activator.ActorsActivated = true;
          gelath.InteractWithPlatforms = false;
          gelath.StartThrow(UnityEngine.Random.Range(20.0f, 30.0f), UnityEngine.Random.Range(10.0f, 75.0f) * Mathf.Deg2Rad, true, 0.0f);
        }
      }
    }

    /// <summary>
    /// Returns the furthest X position of the main weapon hit collider at the specified Y position.
    /// </summary>
    private float ComputeRightestPoint(float verticalPosition)
    {
      // Get the paths of the collider
      ColliderUtils.ColliderPaths paths = ColliderUtils.GetColliderPathsInstance();
      bool allPathsAreClosed;
      // Paths are read through the cached weapon-hit transform, and the pooled instance is handed
      // back with FreeColliderPathsInstance afterwards.
      ColliderUtils.GetColliderPaths(MainWeaponHitCollider.CurrentCollider, ref paths, out allPathsAreClosed, m_weaponHitTransform);

      // For each path
      float rightestPoint = float.NegativeInfinity;
      for (int i = 0; i < paths.Count; ++i)
      {
        List<Vector2> path = paths.GetPath(i);
        for (int j = 0; j < path.Count; ++j)
        {
          // If the vertical position is between these two points, calculate their linear intersection with the position and update the maximum if necessary
          Vector2 a = path[j];
          // The last vertex pairs with the first, so each path is treated as closed.
          Vector2 b = path[j == path.Count - 1 ? 0 : j + 1];
          Vector2 up;
          Vector2 down;

          // Orders the edge's ends by height; up holds the smaller y.
          if (a.y < b.y)
          {
            up = a;
            down = b;
          }
          else
          {
            up = b;
            down = a;
          }

          if (up.y <= verticalPosition && down.y >= verticalPosition)
          {
            // The edge (0,0)-(4,10) at height 5 gives t = 0.5 and x = 2; the largest x over all
            // crossing edges is kept.
            float t = (verticalPosition - up.y) / (down.y - up.y);
            rightestPoint = Mathf.Max(Mathf.Lerp(up.x, down.x, t), rightestPoint);
          }
        }
      }

      ColliderUtils.FreeColliderPathsInstance(paths);

      // When no edge spans the given height, the right side of the collider's bounds is used
      // instead.
      if (rightestPoint == float.NegativeInfinity)
        rightestPoint = MainWeaponHitCollider.Bounds.max.x;

      return rightestPoint;
    }
  }
}
