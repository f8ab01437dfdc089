/*
 * Runs a boss cycle. The boss hides by despawning with "Jump", a timer picks a target platform and
 * warns with a light and a sound, and the boss then respawns above that platform, falls and
 * attacks. After each attack it hides again. After the AttacksCountToStun-th attack it is instead
 * stunned and hittable for StunDuration, then hides. The jump-startup animation end starts an
 * upward movement, and that movement's end finishes the despawn and turns every platform light
 * off. compute handles hiding and the stun, and Run advances the lights and the attack timer.
 */
using UnityEngine;
using System;
using Pankapu;
using Pankapu.Helper;

namespace Pankapu
{
public class ZoldaBillyController : ActorController
{
  [Serializable]
  public class PlatformInfo
  {
    public Transform Transform;
    public SpriteRenderer Light;
    public GameObject Ground;

    private float m_switchStartAlpha;
    private float m_switchAlphaModifier;
    private bool m_switchTimerEnabled;
    private float m_switchTimerDuration;
    private float m_switchTimer;

    public void Run(float deltaTime)
    {
      // Switch
      if (m_switchTimerEnabled)
      {
        m_switchTimer += deltaTime;
        Color color = Light.color;
        // Start alpha plus modifier is the target alpha. Starting at 0.3, TurnOn sets modifier 0.7
        // over 0.2 s, so the light eases to 1.
        color.a = Helper.Math.Ease(Helper.Math.EEasingType.CubicOut, m_switchTimer, m_switchStartAlpha, m_switchAlphaModifier, m_switchTimerDuration, true);
        Light.color = color;
        if (m_switchTimer > m_switchTimerDuration)
        {
          m_switchTimerEnabled = false;
        }
      }
    }

    public void TurnOn()
    {
      m_switchTimerEnabled = true;
      m_switchStartAlpha = Light.color.a;
      m_switchAlphaModifier = 1f - m_switchStartAlpha;
      m_switchTimerDuration = 0.2f;
      m_switchTimer = 0;
    }

    public void TurnOff()
    {
      m_switchTimerEnabled = true;
      m_switchStartAlpha = Light.color.a;
      m_switchAlphaModifier = 0 - m_switchStartAlpha;
      // Turning off takes 1 s, five times slower than the 0.2 s turn-on.
      m_switchTimerDuration = 1f;
      m_switchTimer = 0;
    }
  }

  public GravityActorMovementBehaviour Behaviour;
  public ZoldaBillyAnimator Animator;

  public bool PlatformMode = true;
  public PlatformInfo[] Platforms;

  /// <summary>
  /// Offset from the chosen platform's position to the respawn point.
  /// </summary>
  public Vector2 AttackOffset = new Vector2(-1, 5);
  public float AttackFallSpeed = 35;

  public float JumpSpeed = 35;
  public float JumpDuration = 0.5f;

  public float DurationBetweenAttacks = 5f;
  public float WarningDuration = 1f;

  public int AttacksCountToStun = 3;
  public float StunDuration = 5f;
  /// <summary>
  /// True while stunned. This is the only state in which weapon hits on the boss are not blocked.
  /// </summary>
  public bool StuckTimerEnabled { get; private set; }

  [Header("Sounds")]
  public FMODUnity.StudioEventEmitter SpotEmitter;

  // Private
  private ZoldaBilly m_zoldaBilly;
  private bool m_attackTimerEnabled;
  private float m_attackTimer;
  /// <summary>
  /// Index into Platforms for the current cycle; -1 means none has been chosen yet.
  /// </summary>
  private int m_attackSelectedPosition;
  private int m_attackCount;
  private float m_stuckTimer;
  private bool m_launchHide;
  private SpawnAction m_respawn;

  protected override void Awake()
  {
    base.Awake();

    // Spawn
    m_respawn = new SpawnAction();
    // One reused spawn action that places the boss instantly at a set position without snapping it
    // to the ground.
    m_respawn.InstantSpawn = true;
    m_respawn.Target = Target;
    m_respawn.WarpToGround = false;

    // Cached
    m_zoldaBilly = Target as ZoldaBilly;

    // Animator
    Animator.AnimationEnd += OnAnimationEndedEventHandler;
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();

    m_respawn = null;
    m_zoldaBilly = null;
    if(Animator)
    {
      Animator.AnimationEnd -= OnAnimationEndedEventHandler;
    }
    Animator = null;
    Behaviour = null;
    Platforms = null;
    SpotEmitter = null;
  }

  // ActorController
  protected override void initializeVars()
  {
    // State
    m_attackTimerEnabled = false;
    m_attackTimer = 0;
    m_attackSelectedPosition = -1;
    m_attackCount = 0;
    StuckTimerEnabled = false;
    m_stuckTimer = 0;
    m_launchHide = false;
  }

  protected override void OnEnable()
  {
    base.OnEnable();

    EventDispatcher.Singleton.addEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, OnAttackEndEventHandler);
    EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, OnWeaponHitEventHandler);
  }

  protected override void OnDisable()
  {
    base.OnDisable();

    EventDispatcher.Singleton.removeEventHandler(EEventType.AttackEnd, EventDispatcher.EPriority.Condition, OnAttackEndEventHandler);
    EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Modifier, OnWeaponHitEventHandler);
  }

  protected override void compute(float deltaTime)
  {
    // Hide if necessary
    if (m_launchHide && !Target.IsDead)
    {
      Hide();
      m_launchHide = false;
    }

    // Stun
    if (StuckTimerEnabled && !Target.IsDead)
    {
      m_stuckTimer += deltaTime;
      // Hide clears StuckTimerEnabled, so the stun ends exactly once.
      if (m_stuckTimer > StunDuration)
      {
        Hide();
      }
    }
  }
  /////////////////////////////////////////////////////////////////////////////
  public override void Run()
  {
    base.Run();

    // Platforms
    for (int i = 0; i < Platforms.Length; ++i)
    {
      Platforms[i].Run(Time.deltaTime);
    }

    // Timer Attack
    if (m_attackTimerEnabled && !Target.IsDead)
    {
      m_attackTimer += Time.deltaTime;
      // The warning phase starts WarningDuration before the attack. With defaults 5 and 1, the
      // platform is chosen and lit once the timer passes 4 s, and Attack runs after 5 s.
      if (m_attackTimer > DurationBetweenAttacks - WarningDuration)
      {
        // Choose a platform
        if (m_attackSelectedPosition == -1)
        {
          // Player on a ground?
          if (PlatformMode && InSceneSingleton<GameManager>.Singleton.EnemyTarget.IsGrounded)
          {
            // Picks the platform whose Ground is the object the enemy target stands on, or -1 if
            // none matches.
            m_attackSelectedPosition = Array.FindIndex(Platforms, x => x.Ground == InSceneSingleton<GameManager>.Singleton.EnemyTarget.Ground);
          }

          // Nearest platform to player
          if (m_attackSelectedPosition == -1)
          {
            // Falls back to the smallest horizontal distance. On a tie, the earlier platform wins
            // because the comparison is strict.
            float distMin = float.PositiveInfinity;
            for (int i = 0; i < Platforms.Length; ++i)
            {
              float dist = Mathf.Abs(Platforms[i].Transform.position.x - InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x);
              if (dist < distMin)
              {
                m_attackSelectedPosition = i;
                distMin = dist;
              }
            }
          }

          // Show
          SpotEmitter.transform.position = Platforms[m_attackSelectedPosition].Transform.position;
          SpotEmitter.Play();

          // Turn lights on
          Platforms[m_attackSelectedPosition].TurnOn();
        }

        if (m_attackTimer > DurationBetweenAttacks)
        {
          // Attack turns the timer off, so this fires once per cycle.
          Attack(m_attackSelectedPosition);
        }
      }
    }
  }
  /////////////////////////////////////////////////////////////////////////////
  public void Hide()
  {
    // Restarts the cycle. It ends any stun, restarts the attack timer from zero and despawns with
    // ID "Jump", which ZoldaBillySoundManager answers with the jump sound.
    StuckTimerEnabled = false;

    // Timer Attack Reinitialize
    m_attackTimer = 0;
    m_attackTimerEnabled = true;

    // Pass through platforms
    Target.StartDespawn("Jump");
  }
  /////////////////////////////////////////////////////////////////////////////
  public void Attack(int positionIndex)
  {
    // Spawn
    Vector3 position = Platforms[m_attackSelectedPosition].Transform.position;
    m_respawn.Position = new Vector3(position.x + AttackOffset.x, position.y + AttackOffset.y, Target.Position.z);
    m_respawn.Start();

    // Block attack
    m_attackTimerEnabled = false;

    // Leave platform
    Behaviour.StartOverrideVerticalMovement(-AttackFallSpeed, -AttackFallSpeed, 200, true, Helper.Math.EEasingType.Linear);

    // Attack (with animation)
    m_zoldaBilly.Weapon.Use();

    // Counted toward the stun; OnAttackEndEventHandler compares the count and resets it.
    ++m_attackCount;
  }

  private void OnAnimationEndedEventHandler(Spine.TrackEntry trackEntry)
  {
    // Jump Forward
    if (trackEntry.Animation.Name == "OK_jump_01_startup")
    {
      // Subscribed once per jump and removed in OnJumpEndedEventHandler, so handlers do not pile
      // up.
      Behaviour.OverrideVerticalMovementEnd += OnJumpEndedEventHandler;
      Behaviour.StartOverrideVerticalMovement(JumpSpeed, JumpSpeed, JumpDuration, false, Helper.Math.EEasingType.Linear);
    }
  }

  private void OnJumpEndedEventHandler(object sender, EventArgs e)
  {
    // Next cycle
    Behaviour.OverrideVerticalMovementEnd -= OnJumpEndedEventHandler;
    // Completes the "Jump" despawn started in Hide, once the upward movement is over.
    Target.EndDespawn();

    for (int i = 0; i < Platforms.Length; ++i)
    {
      PlatformInfo platform = Platforms[i];
      platform.TurnOff();
      // Clearing the selection lets the next warning phase choose a platform again.
      m_attackSelectedPosition = -1;
    }
  }

  private void OnAttackEndEventHandler(PankapuEventArgs args)
  {
    AttackEndEvent e = args.Event as AttackEndEvent;
    if (e.Weapon.Owner == Target)
    {
      // Stun
      if (m_attackCount == AttacksCountToStun)
      {
        StuckTimerEnabled = true;
        m_stuckTimer = 0f;
        m_attackCount = 0;
      }
      // Exit
      else
      {
        m_launchHide = true;
      }
    }
  }

  private void OnWeaponHitEventHandler(PankapuEventArgs args)
  {
    WeaponHitEvent e = args.Event as WeaponHitEvent;
    // Every hit on the boss is blocked unless it is stunned, which also silences the base hit
    // sound.
    if (e.Target == Target && !StuckTimerEnabled)
    {
      e.IsBlocked = true;
    }
  }
}
}
