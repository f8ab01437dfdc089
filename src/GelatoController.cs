/*
 * Keeps the Gelato running. Whenever it is not running and can move, it plays "OK_run" and sets
 * the running flag; the animator's AnimationEnd clears the flag when that clip ends. A weapon hit
 * requests a turn toward the enemy target before the next run. While the Gelato is dizzy, the
 * movement speed factor is zeroed.
 */
#region using directives

using Spine;
using UnityEngine;

#endregion

namespace Pankapu
{
public class GelatoController : RunnerBasicController<Gelato>
{
	public GelatoAnimator Animator;
	
	protected bool m_isRunning;
	
	private bool m_turnToTarget;
	
	public bool IsRunning	
	{ 
		get { return m_isRunning; } 
	}
	
	protected override void OnDestroy () 
	{ 
		base.OnDestroy();
		
		Animator = null;
	}
	
	protected override void initializeVars()
	{
		m_isRunning = false;
		
		m_turnToTarget = false;
	}
	
	protected override void OnEnable ()
	{
		base.OnEnable();
		
		// Subscribed on enable and removed on disable, so each enable adds exactly one handler.
		Animator.AnimationEnd += OnAnimationEnded;
		
		EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler);
	}
	
	protected override void OnDisable ()
	{
		base.OnDisable();
		
		Animator.AnimationEnd -= OnAnimationEnded;
		
		EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, OnWeaponHitEventHandler);
	}
	
	protected override void compute (float deltaTime)
	{	
		if (!this.Actor.IsDizzy)
		{
			// The turn is applied only between runs.
			if (m_turnToTarget && !m_isRunning)
			{
				LookingToTheRight = InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x > this.Position.x;
				m_turnToTarget = false;
			}
			
			if (this.Actor.IsMoving)
			{
				Move();
			}

			if (!m_isRunning && this.Actor.CanMove())
			{
				Animator.PlayAnimation("OK_run", false, 0f, 0f);
				m_isRunning = true;
			}		
		}
		else
		{
			// While dizzy, the speed factor is zeroed and no run starts.
			Behaviour.SpeedFactor = 0.0f;
		}
	}	

	private void OnWeaponHitEventHandler(PankapuEventArgs args)
	{
		WeaponHitEvent e = args.Event as WeaponHitEvent;
		if (e.Target == this.Actor)
		{
			m_turnToTarget = true;
		}
	}
	
	private void OnAnimationEnded(TrackEntry trackEntry)
	{
		string animation = trackEntry.Animation.Name;

		if (animation == "OK_run")
		{
			m_isRunning = false;
		}
	}
}
}
