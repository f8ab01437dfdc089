/*
 * Drives the Gelath's Spine skeleton from its physics state and from dispatcher events. Each
 * LateRun picks an airborne phase from vertical velocity, or the idle loop when the Gelath stands
 * still on the ground. Attack-start events play attacks, and ground-change events play the landing
 * recovery. The Spine events "startMoving", "endMoving" and "startJumping" call back into the
 * actor, so the clips decide when the body moves or jumps. An invoked spawn hides the mesh until
 * the spawn effect shows the body, and a finished death clip ends the despawn.
 */
#region using directives

using Spine;
using System;
using UnityEngine;

#endregion

namespace Pankapu
{
public class GelathAnimator : DizzyActorAnimator
{
	/// <summary>
	/// Death clip used when the actor's KillWhenGrounded is set; despawnStartImpl picks it ahead of
	/// the ground and air death clips.
	/// </summary>
	private const string DEATH_CRUSH = "OK_death_crush";
	/// <summary>
	/// Spine event names handled in onAnimationEvent; they must match the event names in the
	/// skeleton data.
	/// </summary>
	private const string EVENT_NAME_START_MOVING = "startMoving";
	private const string EVENT_NAME_END_MOVING = "endMoving";
	private const string EVENT_NAME_START_JUMPING = "startJumping";
	
	#region public fields

	public GravityActorMovementBehaviour Behaviour;
	public GelathController Controller;

	public Spine.Unity.SkeletonAnimation Body;
	
	[Header("SpawnFX")]
	public Transform SpawnFxPosition;
	public Vector3 SpawnFxScale = Vector3.one;
	#endregion
	
	#region private fields

	/// <summary>
	/// Spawn effect of an invoked spawn, held only until its DisplayBody event fires.
	/// </summary>
	private EnemySpawnFx m_spawnFx;

	/// <summary>
	/// Actor cast to Gelath, read for KillWhenGrounded; null if the actor is another type.
	/// </summary>
	private Gelath m_actor;

	#endregion
	
	#region protected methods

	protected override void initializeVars() {}

	protected override void Awake()
	{
		base.Awake();
		
		m_actor = this.Actor as Gelath;
		// Skeleton is set from Body here, so inherited methods that use Skeleton work only after
		// Awake.
		Skeleton = Body;
	}

	protected override void OnDestroy () 
	{
		base.OnDestroy();
		
		Behaviour = null;
		Controller = null;
		
		Body = null;
		
		m_spawnFx = null;
		
		m_actor = null;
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		
		EventDispatcher.Singleton.addEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
		EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Display, OnGroundChangeEventHandler);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		
		EventDispatcher.Singleton.removeEventHandler(EEventType.AttackStart, EventDispatcher.EPriority.Display, OnAttackStartEventHandler);
		EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Display, OnGroundChangeEventHandler);
	}
	
	public override void LateRun()
	{
		base.LateRun();
		
		// While despawning or dizzy no clip is chosen here, so death and dizzy clips are not
		// overwritten.
		if (!MovableActor.IsDespawning && !MovableActor.IsDizzy)
		{
			if (!MovableActor.IsGrounded)
			{
				// Airborne phases by vertical local velocity: below -2 falls (looped), -2 up to 2
				// is the zenith, 2 and above rises. For example, y = -0.5 plays JUMP_ZENITH once.
				// The name check keeps the clip from restarting every frame.
				if (Behaviour.LocalVelocity.y < -2f)
				{
					if (Skeleton.AnimationName != JUMP_FALL)
					{
						PlayAnimation(JUMP_FALL, true, 0f, 0f);
					}
				}
				else if (Behaviour.LocalVelocity.y < 2f)
				{	
					if (Skeleton.AnimationName != JUMP_ZENITH)
					{
						PlayAnimation(JUMP_ZENITH, false, 0f, 0f);
					}
				}
				else
				{
					if (Skeleton.AnimationName != JUMP_RISE)
					{
						PlayAnimation(JUMP_RISE, false, 0f, 0f);
					}
				}
			}
			else 
			{
				// On the ground, IdleAnimation is restarted only when there is no horizontal
				// velocity, the controller is neither running nor jumping, and the current track
				// is missing or is not STATIC.
				if (Behaviour.LocalVelocity.x == 0f && !Controller.IsRunning && !Controller.IsJumping)
				{
					if (CurrentTrackEntry == null || CurrentTrackEntry.Animation.Name != STATIC)
					{
						PlayAnimation(IdleAnimation, true, 0f, 0f);
					}
				}
			}
		}
	}
	
	private void OnAttackStartEventHandler(PankapuEventArgs args)
	{
		AttackStartEvent e = args.Event as AttackStartEvent;
		// Attack-start events are dispatched for every weapon; only a weapon owned by this actor
		// plays an attack here.
		if (e.Weapon.Owner == this.Actor)
		{
			PlayBaseAttack(e.AttackId, e.Combo, false);
		}
	}

	private void OnGroundChangeEventHandler(PankapuEventArgs args)
	{
		GroundChangeEvent e = args.Event as GroundChangeEvent;
		// Landing means a non-null new ground for this actor, not set during the spawn frame. The
		// recover clip is skipped while despawning or dizzy, but movement ends in every case.
		if (e.Target.Equals(this.Actor) && e.NewGround != null && !e.FromSpawnFrame)
		{
			if (!this.Actor.IsDespawning && !this.Actor.IsDizzy)
			{
				PlayAnimation(JUMP_RECOVER, false, 0f, 0f);
			}
			MovableActor.EndMovement();
		}
	}

	protected override void startSpawnImpl(SpawnStartEvent e)
	{
		base.startSpawnImpl(e);
		
		// For invoked spawns the mesh stays hidden while the effect plays; the actor's spawn ends
		// only when the effect raises DisplayBody.
		if (e.SpawnID == SPAWN_ID_INVOKED)
		{
			Skeleton.GetComponent<MeshRenderer>().enabled = false;
			
			m_spawnFx = EnemySpawnFxManager.Singleton.Display(SpawnFxPosition.position, SpawnFxScale, Actor);
			m_spawnFx.DisplayBody += onSpawnFxDisplayBodyEventHandler;
			m_spawnFx.gameObject.SetActive(true);
		}	
	}
	
	private void onSpawnFxDisplayBodyEventHandler(object sender, EventArgs e)
	{
		// Unsubscribes and drops the reference before showing the mesh, so this handler ends the
		// spawn once per effect.
		m_spawnFx.DisplayBody -= onSpawnFxDisplayBodyEventHandler;
		m_spawnFx = null;
		
		Skeleton.GetComponent<MeshRenderer>().enabled = true;
		
		Actor.EndSpawn();
	}

	protected override void despawnStartImpl (DespawnStartEvent e)
	{
		// Only death despawns are handled, and the base method is not called.
		// BlockingAnimationCount is raised first. Then the crush clip is chosen if
		// KillWhenGrounded is set, else DEATH when grounded, else DEATH_AIR.
		if (e.DespawnID.Equals(DESPAWN_ID_DEATH))
		{
			BlockingAnimationCount++;
			
			if (m_actor.KillWhenGrounded)
			{
				PlayAnimation(DEATH_CRUSH, false, 0f, 0f);
			}
			else if (Actor.IsGrounded)
			{
				PlayAnimation(DEATH, false, 0f, 0f);
			}
			else
			{
				PlayAnimation(DEATH_AIR, false, 0f, 0f);
			}
		}
	}

	protected override void onAnimationEndEventHandler (TrackEntry trackEntry)
	{
		base.onAnimationEndEventHandler(trackEntry);
		
		string animation = trackEntry.Animation.Name;
		// If it's a death animation
		if (animation.Equals(DEATH) || animation.Equals(DEATH_AIR) || animation.Equals(DEATH_CRUSH))
		{
			Actor.EndDespawn();
		}
	}
	
	protected override void onAnimationEvent (TrackEntry trackEntry, Spine.Event e)
	{
		base.onAnimationEvent(trackEntry, e);
		
		if (e.Data.Name.Equals(EVENT_NAME_START_MOVING))
		{
			MovableActor.StartMovement();
		}
		else if (e.Data.Name.Equals(EVENT_NAME_END_MOVING))
		{
			MovableActor.EndMovement();
		}
		
		// The physical jump starts at this skeleton event, so it lines up with the clip started by
		// the controller's jump startup.
		if (e.Data.Name.Equals(EVENT_NAME_START_JUMPING))
		{
			MovableActor.StartJump(true);
		}
	}
	#endregion
}
}
