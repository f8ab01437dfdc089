/*
 * Drives the Gelato's Spine skeleton. It restarts the idle loop when the Gelato stands still on
 * the ground and is not running. A death despawn plays a single death clip that ends the despawn
 * when it finishes. Invoked spawns stay hidden behind the spawn effect until it shows the body,
 * and the "startMoving" and "endMoving" Spine events start and stop movement.
 */
#region using directives

using Spine;
using System;
using UnityEngine;

#endregion

namespace Pankapu
{
public class GelatoAnimator : DizzyActorAnimator
{
	private const string EVENT_NAME_START_MOVING = "startMoving";
	private const string EVENT_NAME_END_MOVING = "endMoving";

	#region public fields

	public GravityActorMovementBehaviour Behaviour;
	public GelatoController Controller;

	public Spine.Unity.SkeletonAnimation Body;
	
	[Header("SpawnFX")]
	public Transform SpawnFxPosition;
	public Vector3 SpawnFxScale = Vector3.one;
	#endregion
	
	#region public properties

	/// <summary>
	/// Actor cast to Gelato in Awake; null if the actor is another type.
	/// </summary>
	public Gelato Gelato
	{
		get; set;
	}
	
	#endregion
	
	#region private fields

	private EnemySpawnFx m_spawnFx;
	
	#endregion

	#region protected methods

	protected override void initializeVars() {}

	protected override void Awake()
	{
		base.Awake();
		
		// Skeleton is set from Body here, so inherited methods that use Skeleton work only after
		// Awake.
		Skeleton = Body;
		Gelato = Actor as Gelato;
	}

	protected override void OnDestroy () 
	{
		base.OnDestroy();
		
		Behaviour = null;
		Controller = null;
		
		Body = null;
		Gelato = null;
	
		SpawnFxPosition = null;
		m_spawnFx = null;
	}
	
	public override void LateRun()
	{
		base.LateRun();
		
		// There are no airborne clips here; idle is chosen only on the ground, and not while
		// despawning or dizzy.
		if (!MovableActor.IsDespawning && !MovableActor.IsDizzy && MovableActor.IsGrounded)
		{
			if (Behaviour.LocalVelocity.x == 0f && !Controller.IsRunning)
			{
				if (CurrentTrackEntry == null || CurrentTrackEntry.Animation.Name != STATIC)
				{
					PlayAnimation(IdleAnimation, true, 0f, 0f);
				}
			}
		}
	}
	
	protected override void startSpawnImpl(SpawnStartEvent e)
	{
		base.startSpawnImpl(e);
		
		// Invoked spawns hide the mesh; the spawn ends when the effect raises DisplayBody.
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
		// Unsubscribes and drops the reference before showing the mesh, so each effect ends the
		// spawn once.
		m_spawnFx.DisplayBody -= onSpawnFxDisplayBodyEventHandler;
		m_spawnFx = null;
		
		Skeleton.GetComponent<MeshRenderer>().enabled = true;
		
		Actor.EndSpawn();
	}
	
	protected override void despawnStartImpl (DespawnStartEvent e)
	{
		if (e.DespawnID.Equals(DESPAWN_ID_DEATH))
		{
			// Only death despawns are handled, and the base method is not called;
			// BlockingAnimationCount is raised before the death clip plays.
			BlockingAnimationCount++;
			
			PlayAnimation(DEATH, false, 0f, 0f);
		}
	}
	
	protected override void onAnimationEndEventHandler (TrackEntry trackEntry)
	{
		base.onAnimationEndEventHandler(trackEntry);
		
		string animation = trackEntry.Animation.Name;
		// If it's a death animation
		if (animation == DEATH)
		{
			Actor.EndDespawn();
		}
	}
	
	protected override void onAnimationEvent (TrackEntry trackEntry, Spine.Event e)
	{
		base.onAnimationEvent(trackEntry, e);
		
		if (e.Data.Name == EVENT_NAME_START_MOVING)
		{
			MovableActor.StartMovement();
		}
		else if (e.Data.Name == EVENT_NAME_END_MOVING)
		{
			MovableActor.EndMovement();
		}
	}
	#endregion
}
}
