/*
 * Chooses the Gelath's next action on each compute. When grounded and idle, it starts a jump about
 * a quarter of the time if it can jump and time trial is off; otherwise it runs if it can move.
 * The running and jumping flags are set when a clip starts and cleared from the animator's
 * AnimationEnd callback, so the clips bound each action. A weapon hit sets a request to face the
 * enemy target, applied once the Gelath is idle.
 */
#region using directives

using Spine;
using System;
using UnityEngine;

#endregion

namespace Pankapu
{
public class GelathController : RunnerBasicController<Gelath>
{
	public GelathAnimator Animator;
	
	/// <summary>
	/// Set when a jump startup plays or when the actor spawns in the air; cleared in
	/// OnAnimationEnded.
	/// </summary>
	private bool m_isJumping;
	private bool m_turnToTarget;
	
	public bool IsRunning
	{ 
		get; 
		private set; 
	}
	/// <summary>
	/// True while the jump flag is set or while the actor is off the ground.
	/// </summary>
	public bool IsJumping
	{ 
		get 
      	{
        	if (m_isJumping)
	        {
	          return m_isJumping;
        	}
	        return !this.Actor.IsGrounded;
      	} 
	}
	
	protected override void initializeVars()
	{
		IsRunning = false;
		m_isJumping = false;
		m_turnToTarget = false;
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		// Animator is used here in Awake, so it must be assigned beforehand; a null field throws.
		Animator.AnimationEnd += OnAnimationEnded;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		
		EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Display, OnSpawnStartEventHandler);
		EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, OnWeaponHitEventHandler);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		
		EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Display, OnSpawnStartEventHandler);
		EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, OnWeaponHitEventHandler);
	}
	
	protected override void compute (float deltaTime)
	{
		if (!this.Actor.IsDizzy)
		{
			// The turn waits until the actor is neither jumping nor running, so it never flips
			// facing mid-action.
			if (m_turnToTarget && !IsJumping && !IsRunning)
			{
				LookingToTheRight = InSceneSingleton<GameManager>.Singleton.EnemyTarget.Position.x > this.Position.x;
				m_turnToTarget = false;
			}
			
			if (this.Actor.IsMoving)
			{
				this.Move();
			}

			if (!IsJumping && !IsRunning)
			{
				// Random.Range(0f, 1f) >= 0.75 gives about a 25% chance per idle compute. Only the
				// startup clip plays here; the jump itself comes from the animator's startJumping
				// event.
				if (!GameManager.TimeTrialEnabled && UnityEngine.Random.Range(0f, 1f) >= 0.75f && this.Actor.CanJump())
				{			
					Animator.PlayAnimation("OK_jump_00_startup", false, 0f, 0f);
					
					// We store directly (instead on the spawn event) because if not, we will trigger the landing animation...
					m_isJumping = true;
				}
				else if (this.Actor.CanMove())
				{
					Animator.PlayAnimation("OK_run", false, 0f, 0f);
					
					IsRunning = true;
				}
			}
		}
	}

	private void OnSpawnStartEventHandler(PankapuEventArgs args)
	{
		SpawnStartEvent e = args.Event as SpawnStartEvent;
		// A Gelath spawned in the air counts as jumping, so its landing clears the jump state
		// through OnAnimationEnded.
		if (e.Target == this.Actor && !this.Actor.IsGrounded)
		{
			m_isJumping = true;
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
			IsRunning = false;
		}

		if (m_isJumping)
		{
			// The jump ends when the recover clip ends, or when a hit, air-hit or startup clip
			// ends on the ground. A startup that ends grounded also stops movement. Any spawn
			// still pending ends here as well.
			if (animation.Equals("OK_jump_04_recover") || 
					((animation.Equals("OK_hit") || animation.Equals("OK_hit_air") || animation.Equals("OK_jump_00_startup")) && this.Actor.IsGrounded))
			{
				if (animation.Equals("OK_jump_00_startup"))
				{
					this.Actor.EndMovement();
				}
				m_isJumping = false;
				if (this.Actor.IsSpawning)
				{
					this.Actor.EndSpawn();
				}
			}
		}
	}
}
}
