/*
 * Drives a pooled Spine spawn effect through a startup, loop and end animation, and then
 * deactivates itself. startAnimation runs once per enable, but only after Start has happened, and
 * hooks the Spine start and complete callbacks. When the loop animation starts, a timer and
 * electric particles start, and Run switches to the end animation after LoopDuration seconds.
 * Starting the end animation stops the particles and raises DisplayBody. Completing it deactivates
 * the object, and OnDisable then unhooks the callbacks, resets state for reuse and raises
 * Disabled.
 */
using UnityEngine;
using Pankapu;
using Spine.Unity;

namespace Pankapu
{
public class EnemySpawnFx : GameElement
{
	public SkeletonAnimation Target;
  public SkeletonAnimationController TargetController;
  public ParticleSystemController ElectricParticles;

  private const string STARTUP_ANIMATION = "OK_01_startup";
  private const string LOOP_ANIMATION = "OK_02_loop";
  private const string END_ANIMATION = "OK_03_end";

  // Internal
  private bool m_animationStarted;
  /// <summary>
  /// Unity calls OnEnable before the first Start. This flag stops that first OnEnable from starting
  /// the animation, and Start starts it instead.
  /// </summary>
  private bool m_hasStarted;
  private bool m_loopTimerEnabled;
  private float m_loopTimer;

  // Public
  public float LoopDuration = 0.5f;

	public event System.EventHandler Disabled;
	public event System.EventHandler DisplayBody;
	
	private System.EventArgs m_eventArgs = new System.EventArgs();
  /////////////////////////////////////////////////////////////////////////////
  public override bool IsPlaying
  {
    get
    {
      // Also true while the pause type is CutScene and the linked actor is targeted by that
      // cutscene. With no linked actor, only the base result counts.
      return base.IsPlaying || (TargetController.LinkedActor && (InSceneSingleton<GameManager>.Singleton.PauseEnabled == EPauseType.CutScene && TargetController.LinkedActor.TargetedByCutScene));
    }
  }
  /////////////////////////////////////////////////////////////////////////////
  protected override void OnEnable()
  {
    base.OnEnable();

    startAnimation();
  }

  protected override void OnDisable ()
  {
    base.OnDisable ();
    
    // Reinitialize for next call
    m_animationStarted = false;
    // Unhooked here so the next enable does not subscribe the handlers twice.
    Target.state.Start -= onAnimationStartEventHandler;
    Target.state.Complete -= onAnimationCompleteEventHandler;
    
    // Callback
    if (Disabled!=null)
    {
      Disabled(this, m_eventArgs);
    }
  }

  protected override void Start()
  {
    base.Start();
    
    // First start call
    m_hasStarted = true;
    startAnimation();
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();
    
    Target = null;
    TargetController = null;
    ElectricParticles = null;
  }
  /////////////////////////////////////////////////////////////////////////////
  public override void Run()
  {
    base.Run();

    // Animation duration
    if (m_loopTimerEnabled)
    {
      m_loopTimer += Time.deltaTime;
      // The comparison is strictly greater. With LoopDuration 0.5 and 0.2 s frames, the end
      // animation starts on the third frame, at 0.6 s.
      if (m_loopTimer > LoopDuration)
      {
        Target.state.SetAnimation(0, END_ANIMATION, false);
        m_loopTimerEnabled = false;
      }
    }
  }
  /////////////////////////////////////////////////////////////////////////////
  ///////////
	// PRIVATE //
  ///////////
  private void startAnimation()
  {
    if (m_hasStarted && !m_animationStarted)
    {
      m_animationStarted = true;
      
      // Clearing tracks drops anything left from a previous use. The loop is queued with zero
      // delay right after the one-shot startup.
      Target.state.ClearTracks();
      Target.state.Start += onAnimationStartEventHandler;
      Target.state.Complete += onAnimationCompleteEventHandler;
      Target.state.SetAnimation(0, STARTUP_ANIMATION, false);
      Target.state.AddAnimation(0, LOOP_ANIMATION, true, 0f);
    }
  }
  /////////////////////////////////////////////////////////////////////////////

  // SPINE //
  private void onAnimationCompleteEventHandler(Spine.TrackEntry trackEntry)
  {
    if (trackEntry.Animation.Name == END_ANIMATION)
    {
      // Unhooked before deactivation. OnDisable removes both handlers again, so this is a repeat
      // for Complete.
      Target.state.Complete -= onAnimationCompleteEventHandler;
      gameObject.SetActive(false);
    }
  }

  private void onAnimationStartEventHandler(Spine.TrackEntry trackEntry)
  {
    switch (trackEntry.Animation.Name)
    {
      case LOOP_ANIMATION:
      {
        m_loopTimerEnabled = true;
        m_loopTimer = 0;
        ElectricParticles.Play();
        break;
      }
      case END_ANIMATION:
      {
        ElectricParticles.Stop();
        if (DisplayBody!=null)
        {
          DisplayBody(this, m_eventArgs);
        }
        break;
      }
    }
  }
}
}
