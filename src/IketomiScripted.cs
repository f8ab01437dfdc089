/*
 * Runs a scripted boss pattern on three levels: a controller holds states, each state cycles
 * through action lists, and each list steps through serialized actions. Those actions command the
 * two hands, the boss's projectile thrower and two PlayMaker FSMs. Initialize hands the shared
 * references to every action and must run before the first Run; the controller calls it from
 * OnEnable. Each frame the controller runs only its current state, which runs only its current
 * list, which runs only its current action. An action starts itself on its first Run and finishes
 * by polling the hands' status flags.
 */
using Pankapu.Helper;
using UnityEngine;
using System;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Pankapu
{

  /// <summary>
  /// Plays its actions once, in order, advancing at most one action per Run call, and then stays
  /// finished until Reset or Initialize.
  /// </summary>
  public class IketomiBossActionList : MonoBehaviour
  {  

    [HideInInspector]
    public Action[] Actions = null;

    /// <summary>
    /// Index of the running action. It equals Actions.Length once every action is done, which is
    /// what IsFinished tests.
    /// </summary>
    private int m_currentActionIndex = 0;

    public bool IsFinished
    {
      get
      {
        // An empty Actions array counts as finished from the start.
        return m_currentActionIndex == Actions.Length;
      }
    }
 
    private void OnDestroy()
    {
      Actions = null;
    }

    public void Initialize(IketomiBoss iketomi, IketomiHandController hand1, IketomiHandController hand2, PlayMakerFSM faithPartProjectilesEasy, PlayMakerFSM faithPartProjectilesHard)
    {
      m_currentActionIndex = 0;
      for (int i = 0; i < Actions.Length; ++i)
      {
        Action action = Actions[i];
        action.Iketomi = iketomi;
        action.Hand1 = hand1;
        action.Hand2 = hand2;
        action.FaithPartProjectilesEasy = faithPartProjectilesEasy;
        action.FaithPartProjectilesHard = faithPartProjectilesHard;
        // Reset clears HasStarted so each action's start work runs again on its next Run.
        action.Reset();
      }
    }

    public void Reset()
    {
      m_currentActionIndex = 0;
      for (int i = 0; i < Actions.Length; ++i)
      {
        Action action = Actions[i];
        action.Reset();
      }
    }

    public void Run(float deltaTime)
    {
      if (IsFinished)
        return;
      Action action = Actions[m_currentActionIndex];
      // When an action finishes, the next one is only reset here and first runs on the following
      // call, so each instant action still takes one frame.
      action.Run(deltaTime);
      if (action.IsFinished)
      {
        m_currentActionIndex++;
        if (!IsFinished)
          Actions[m_currentActionIndex].Reset();         
      }
    }

    /// <summary>
    /// One scripted step. What FloatParam1/2, BoolParam1-3 and EasingParam1 mean depends on Type;
    /// for example, Wait treats FloatParam1 as seconds to wait.
    /// </summary>
    [Serializable]
    public class Action
    {
      /// <summary>
      /// Unity stores enum fields as their numeric value, so inserting or reordering entries would
      /// change the Type of actions already saved.
      /// </summary>
      public enum EType
      {
        Wait,
        HorizontalMovement,
        FollowTarget,
        Stomp,
        StartHorizontalProjectileAttack,
        EndHorizontalProjectileAttack,
        ThrowHorizontalProjectile,
        ThrowMeteor,
        ClearMeteorPuddle,
        EnableIketomiAutoShoot,
        DisableIketomiAutoShoot,
        Unused_03,
        Unused_04,
        Unused_05,
        Unused_06,
        Regroup,
        GoToGround,
        EnableFaithProjectiles,
        BackToAir
      }

      public EType Type = EType.Wait;
      public float FloatParam1 = 1.0f;
      public float FloatParam2 = 1.0f;
      public bool BoolParam1 = false;
      public bool BoolParam2 = false;
      public bool BoolParam3 = false;
      public Helper.Math.EEasingType EasingParam1 = Helper.Math.EEasingType.CubicInOut;

      public IketomiBoss Iketomi { get; set; }
      public IketomiHandController Hand1 { get; set; }
      public IketomiHandController Hand2 { get; set; }
      public PlayMakerFSM FaithPartProjectilesEasy { get; set; }
      public PlayMakerFSM FaithPartProjectilesHard { get; set; }
      public bool HasStarted { get; private set; }
      public bool IsFinished { get; private set; }

      /// <summary>
      /// Elapsed seconds for Wait. Start zeroes it, Reset does not, so it restarts only when the
      /// action starts again.
      /// </summary>
      private float m_timer = 0.0f;

      public void Reset()
      {
        HasStarted = false;
        IsFinished = false;
      }

      public void Start()
      {
        // Run calls Start every frame, and this guard keeps the start work to once per activation.
        if (HasStarted)
          return;
        HasStarted = true;
        IsFinished = false;
        switch (Type)
        {
          case EType.Wait:
            m_timer = 0.0f;
            break;
          case EType.HorizontalMovement:
            Hand1.HorizontalMove(FloatParam1, FloatParam2, EasingParam1);
            Hand2.HorizontalMove(FloatParam1, FloatParam2, EasingParam1);
            break;
          case EType.FollowTarget:
            // The hand nearer the player gets 0 as FollowTarget's second argument and the other
            // gets 180. On equal distances Hand2 is treated as the nearer one.
            float length1 = Vector3.Distance(Hand1.Position, Player.Singleton.Position);
            float length2 = Vector3.Distance(Hand2.Position, Player.Singleton.Position);
            if (length1 < length2)
            {
              Hand1.FollowTarget(FloatParam1, 0.0f);
              Hand2.FollowTarget(FloatParam1, 180.0f);
            }
            else
            {
              Hand2.FollowTarget(FloatParam1, 0.0f);
              Hand1.FollowTarget(FloatParam1, 180.0f);
            }
            break;
          case EType.Stomp:
            // The argument order differs from the field order: BoolParam2 is passed first and
            // BoolParam1 third.
            Hand1.Stomp(BoolParam2, FloatParam1, BoolParam1, FloatParam2, BoolParam3);
            Hand2.Stomp(BoolParam2, FloatParam1, BoolParam1, FloatParam2, BoolParam3);
            break;
          case EType.StartHorizontalProjectileAttack:
            Hand1.StartCircleProjectileLaserAttack();
            Hand2.StartCircleProjectileLaserAttack();
            break;
          case EType.EndHorizontalProjectileAttack:
            Hand1.EndCircleProjectileLaserAttack();
            Hand2.EndCircleProjectileLaserAttack();
            break;
          case EType.ThrowHorizontalProjectile:
            Hand1.ThrowCircleProjectile(FloatParam1, FloatParam2, false);
            Hand2.ThrowCircleProjectile(FloatParam1, FloatParam2, false);
            break;
          case EType.ThrowMeteor:
            Hand1.ThrowMeteor();
            Hand2.ThrowMeteor();
            break;
          case EType.ClearMeteorPuddle:
            Hand1.ClearMeteorPuddle();
            Hand2.ClearMeteorPuddle();
            break;
          case EType.Regroup:
            Hand1.HorizontalMove(FloatParam1, FloatParam2, EasingParam1);
            // Regroup moves the hands by opposite amounts, unlike HorizontalMovement, which moves
            // both by the same FloatParam1.
            Hand2.HorizontalMove(-FloatParam1, FloatParam2, EasingParam1);
            break;
          case EType.GoToGround:
            // Only Hand2 is passed true.
            Hand1.GoToGround(false);
            Hand2.GoToGround(true);
            break;
          case EType.EnableFaithProjectiles:
            // DeltaAngle gives the signed shortest difference, so the midpoint survives the 0/360
            // wrap. Hands at 350 and 10 give a delta of 20 and a midpoint of 360; adding 180 sets
            // the thrower to 540, which equals 180.
            float deltaAngleBetweenHands = Mathf.DeltaAngle(Hand1.EulerAngles.z, Hand2.EulerAngles.z);
            Iketomi.ProjectileThrower.EulerAngles = new Vector3(0.0f, 0.0f, (Hand1.EulerAngles.z + deltaAngleBetweenHands * 0.5f) + 180.0f);
            if (BoolParam1)
              FaithPartProjectilesHard.enabled = true;
            else
              FaithPartProjectilesEasy.enabled = true;
            break;
          case EType.BackToAir:
            Hand1.BackToAir();
            Hand2.BackToAir();
            break;
          case EType.EnableIketomiAutoShoot:
             Iketomi.ProjectileThrower.StartAutoShoot(-1, 3, 0.5f);
            break;
          case EType.DisableIketomiAutoShoot:
            Iketomi.ProjectileThrower.EndAutoShoot();
            break;
        }

      }

      public void Run(float deltaTime)
      {
        // Start and the completion check run in the same call, so instant actions finish on their
        // first Run.
        Start();
        switch (Type)
        {
          case EType.Wait:
            m_timer += deltaTime;
            IsFinished = m_timer >= this.FloatParam1;
            break;
          case EType.HorizontalMovement:
            IsFinished = !Hand1.HorizontalMovementEnabled && !Hand2.HorizontalMovementEnabled;
            break;
          case EType.FollowTarget:
            IsFinished = !Hand1.IsFollowingTarget && !Hand2.IsFollowingTarget;
            break;
          case EType.Stomp:
            IsFinished = !Hand1.StompEnabled && !Hand2.StompEnabled;
            break;
          case EType.StartHorizontalProjectileAttack:
            // Finishes once both lasers report activated, not when they stop.
            IsFinished = Hand1.Actor.CircleProjectileLaser.IsActivated && Hand2.Actor.CircleProjectileLaser.IsActivated;
            break;
          case EType.EndHorizontalProjectileAttack:
          case EType.ThrowHorizontalProjectile:
            IsFinished = true;
            break;
          case EType.ThrowMeteor:
            IsFinished = !Hand1.Actor.MeteorThrower.IsAttacking && !Hand2.Actor.MeteorThrower.IsAttacking;
            break;
          case EType.ClearMeteorPuddle:
            IsFinished = true;
            break;
          case EType.Regroup:
            IsFinished = !Hand1.HorizontalMovementEnabled && !Hand2.HorizontalMovementEnabled;
            break;
          case EType.GoToGround:
            IsFinished = !Hand1.GoToGroundEnabled && !Hand2.GoToGroundEnabled;
            break;
          case EType.EnableFaithProjectiles:
            // Finishes only when the chosen FSM has been disabled again by other code, such as the
            // controller's Clear.
            if (BoolParam1)
            {
              IsFinished = !FaithPartProjectilesHard.enabled;
            }
            else
            {
              IsFinished = !FaithPartProjectilesEasy.enabled;
            }
            break;
          case EType.BackToAir:
            IsFinished = !Hand1.BackToAirEnabled && !Hand2.BackToAirEnabled;
            break;
          case EType.EnableIketomiAutoShoot:
            IsFinished = true;
            break;
          case EType.DisableIketomiAutoShoot:
            IsFinished = true;
            break;
        }
      }
    }
  }

  /// <summary>
  /// Loops its action lists without end: after the last list finishes it wraps to the first.
  /// </summary>
  public class IketomiBossState : MonoBehaviour
  {
    [HideInInspector]
    public IketomiBossActionList[] ActionLists = null;
    private int m_currentListIndex = 0;

    private void OnDestroy()
    {
      ActionLists = null;
    }

    public void Initialize(IketomiBoss iketomi, IketomiHandController hand1, IketomiHandController hand2, PlayMakerFSM faithPartProjectilesEasy, PlayMakerFSM faithPartProjectilesHard)
    {   
      m_currentListIndex = 0;
      for (int i = 0; i < ActionLists.Length; ++i)
      {
        IketomiBossActionList list = ActionLists[i];
        list.Initialize(iketomi, hand1, hand2, faithPartProjectilesEasy, faithPartProjectilesHard);
      }
    }

    public void Reset()
    {
      m_currentListIndex = 0;
      for (int i = 0; i < ActionLists.Length; ++i)
      {
        IketomiBossActionList list = ActionLists[i];
        list.Reset();
      }
    }

    public void Run(float deltaTime)
    {
      // Assumes ActionLists holds at least one list.
      IketomiBossActionList list = ActionLists[m_currentListIndex];
      list.Run(deltaTime);
      if (list.IsFinished)
      {
        m_currentListIndex++;
        if (m_currentListIndex == ActionLists.Length)
          m_currentListIndex = 0;
        // Resetting the next list before it runs restarts its actions, even when a single list
        // repeats itself.
        ActionLists[m_currentListIndex].Reset();
      }
    }
  }

  public class IketomiBossStateController : GameElement
  {
    public IketomiBoss Iketomi = null;
    public IketomiHandController Hand1 = null;
    public IketomiHandController Hand2 = null;
    public PlayMakerFSM FaithPartProjectilesEasy = null;
    public PlayMakerFSM FaithPartProjectilesHard = null;
    public IketomiBossState[] States = null;
    /// <summary>
    /// Index into States; it starts at 0 and only moves forward through NextState.
    /// </summary>
    public int CurrentState { get; private set; }


    protected override void OnDestroy()
    {
      base.OnDestroy();
      Iketomi = null;
      Hand1 = null;
      Hand2 = null;
      FaithPartProjectilesEasy = null;
      FaithPartProjectilesHard = null;
      States = null;      
    }

    protected override void OnEnable()
    {
      base.OnEnable();
      // Runs on every enable, so each state's list index and each action are reset. CurrentState
      // is not reset.
      for (int i = 0; i < States.Length; ++i)
      {
        IketomiBossState state = States[i];
        state.Initialize(Iketomi, Hand1, Hand2, FaithPartProjectilesEasy, FaithPartProjectilesHard);
      }
    }

    /// <summary>
    /// Stops both faith FSMs, the boss's auto-shoot and every active circle projectile in the
    /// scene. Disabling the FSMs also lets a running EnableFaithProjectiles action finish.
    /// </summary>
    public void Clear()
    {
      FaithPartProjectilesEasy.enabled = false;
      FaithPartProjectilesHard.enabled = false;
      Iketomi.ProjectileThrower.EndAutoShoot();
      var circleProjArray = GameObject.FindObjectsOfType<IketomiHandCircleProjectile>();
      for (int i = 0; i < circleProjArray.Length; ++i)
      {
        circleProjArray[i].EndAttack(false);
      }
    }

    public void NextState()
    {
      CurrentState++;
    }

    public override void Run()
    {
      base.Run();
      // The script pauses while either hand's target is out of the game. Frame time is not passed
      // on during the pause, so Wait timers freeze.
      if (!Hand1.Target.IsInGame || !Hand2.Target.IsInGame)
        return;
      States[CurrentState].Run(Time.deltaTime);
    }
  }
}
