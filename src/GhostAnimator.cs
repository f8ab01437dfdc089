/*
 * Drives the ghost's Spine animation. A flame overlay loops on track 2, eye open or close plays on
 * track 1 when the moving state flips, and run or idle plays as the base animation. An invoked
 * spawn hides the mesh until a spawn effect signals that the body should show, then ends the
 * spawn. Despawning clears both overlays. A death despawn ends when the death animation finishes.
 * A steal despawn plays the steal animation and sends an effect along a Bezier curve to the
 * ghost's spawn position, and the despawn ends when the effect arrives.
 */
using UnityEngine;
using Spine;

namespace Pankapu
{
	public class GhostAnimator : DizzyActorAnimator 
	{
		private const string EYE_CLOSE = "OK_eyeClose";
		private const string EYE_OPEN = "OK_eyeOpen";
		private const string FLAME_LOOP = "OK_flameLoop";
		private const string STEAL_ANIMATION = "OK_steal";

		/// <summary>
		/// Despawn id shared with Ghost, which starts the steal despawn, and with
		/// GhostSoundManager, which plays the attack sound for it.
		/// </summary>
		public const string DESPAWN_ID_STEAL = "Steal";

		public FlyingActorBehaviour Behaviour;

		[Header("SpawnFX")]
		public Transform SpawnFxPosition;
		public Vector3 SpawnFxScale = Vector3.one;
		/// <summary>
		/// Effect of an invoked spawn, held only until it raises DisplayBody.
		/// </summary>
		private EnemySpawnFx m_spawnFx;

		[Header("Despawn Steal FX")]
		public BezierCurveFollower DespawnStealFX;
		public Vector3 DespawnStealStartPosition = Vector3.up;
		/// <summary>
		/// Distance from the curve's start point to its control point.
		/// </summary>
		public float DespawnStealControlOffset = 4.0f;
		public Vector3 DespawnStartTargetPositionOffset = Vector3.up;

		private Ghost m_actor;
        /// <summary>
        /// Stays false until the first assignment, so the first LateRun always counts as a change,
        /// even when the value stays false.
        /// </summary>
        private bool m_actorIsMovingSetted;
        private bool m_actorIsMoving;



		public bool ActorIsMoving
		{
			get
			{
				return m_actorIsMoving;
			}
			set
			{
                // On a change, the eye animation plays once on track 1 and a refresh of the base
                // animation is requested.
                bool isNew = value != m_actorIsMoving || !m_actorIsMovingSetted;
                m_actorIsMoving = value;

                m_actorIsMovingSetted = true;
                
                if (isNew)
                {
                    NeedAppropriateAnimation = true;

                    if (Skeleton && Skeleton.state != null)
                        Skeleton.state.SetAnimation(1, m_actorIsMoving ? EYE_OPEN : EYE_CLOSE, false);
                }
			}
		}
			


		protected override void Awake()
		{
			Skeleton = Skeletons[0];
			m_actor = Actor as Ghost;

			base.Awake();
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			Behaviour = null;
			
			SpawnFxPosition = null;
			m_spawnFx = null;
			
			DespawnStealFX = null;

			m_actor = null;
		}



		protected override void initializeVars()
		{

		}
			
		public override void LateRun()
		{
			// The ghost counts as moving when it is flagged as moving, or its movement is
			// overridden, and its horizontal speed is above 0.01. Purely vertical drifting counts
			// as still.
			ActorIsMoving = (Behaviour.OverrideMovement || MovableActor.IsMoving) && Mathf.Abs(Behaviour.Velocity.x) > 0.01f;
			
			base.LateRun();
		}

		protected override void PlayAppropriateAnimationImpl()
		{
			if (ActorIsMoving)
			{
				PlayAnimation(RUN);
			}
			else
			{
				PlayAnimation(IdleAnimation);
			}
		}

		protected override void startSpawnImpl(SpawnStartEvent e)
		{
			base.startSpawnImpl(e);
			
			// The flame loops on track 2, on top of whatever plays on the base track.
			Skeleton.state.SetAnimation(2, FLAME_LOOP, true);

			if (e.SpawnID == SPAWN_ID_INVOKED)
			{
				// The mesh stays hidden until the effect's DisplayBody callback, which is also
				// where the spawn is ended.
				Skeleton.GetComponent<MeshRenderer>().enabled = false;
				
				m_spawnFx = EnemySpawnFxManager.Singleton.Display(SpawnFxPosition.position, SpawnFxScale, Actor);
				m_spawnFx.DisplayBody += onSpawnFxDisplayBodyEventHandler;
				m_spawnFx.gameObject.SetActive(true);
			}
		}

		private void onSpawnFxDisplayBodyEventHandler(object sender, System.EventArgs e)
		{
			// The handler unsubscribes first and drops the reference, so a reused effect does not
			// call back into this animator.
			m_spawnFx.DisplayBody -= onSpawnFxDisplayBodyEventHandler;
			m_spawnFx = null;
			
			Skeleton.GetComponent<MeshRenderer>().enabled = true;
			
			Actor.EndSpawn();
		}

		protected override void despawnStartImpl(DespawnStartEvent e)
		{
			base.despawnStartImpl(e);
			
			// Removes the eye and flame overlays so that only the despawn animation shows.
			Skeleton.state.ClearTrack(1);
			Skeleton.state.ClearTrack(2);

			if (e.DespawnID.Equals(DESPAWN_ID_DEATH))
			{
				// The counter stays raised while the death animation runs.
				// onAnimationEndEventHandler lowers it and ends the despawn.
				++BlockingAnimationCount;
				PlayAnimation(DEATH);
			}
			else if (e.DespawnID.Equals(DESPAWN_ID_STEAL))
			{
				++BlockingAnimationCount;
				PlayAnimation(STEAL_ANIMATION);

				DespawnStealFX.StartPosition = DespawnStealStartPosition;
				// The target is converted into this transform's local space, matching the local
				// start point, and then offset.
				DespawnStealFX.TargetPosition = CachedTransform.InverseTransformPoint(m_actor.SpawnPosition) + DespawnStartTargetPositionOffset;

				Vector3 distance = DespawnStealFX.TargetPosition - DespawnStealFX.StartPosition;

				// Control point: the start-to-target angle is shifted by 45 degrees to a side
				// chosen by direction, then used as (sin, cos) times the offset. Example: start
				// (0,1), target (4,1) and offset 4 give theta 0, which becomes −π/4. The control
				// point is then (0,1)+(−0.71,0.71)·4 ≈ (−2.83,3.83).
				float theta = Mathf.Atan2(distance.y, distance.x);
				theta += DespawnStealFX.StartPosition.x > DespawnStealFX.TargetPosition.x ? Mathf.PI / 4.0f : -Mathf.PI / 4.0f;
				
				Vector3 controlPosition = DespawnStealFX.StartPosition + new Vector3(Mathf.Sin(theta), Mathf.Cos(theta)) * DespawnStealControlOffset;
				
				DespawnStealFX.ControlPosition = controlPosition;
				
				// The despawn ends in onDespawnStealEndReachedEventHandler when the effect reaches
				// the end of its curve.
				DespawnStealFX.EndReached += onDespawnStealEndReachedEventHandler;
				DespawnStealFX.gameObject.SetActive(true);
			}
		}
		
		protected override void onAnimationEndEventHandler(TrackEntry trackEntry)
		{
			base.onAnimationEndEventHandler(trackEntry);
			
			string animationName = trackEntry.Animation.Name;

			if (animationName == DEATH)
			{
				--BlockingAnimationCount;
				Actor.EndDespawn();
			}
		}

		private void onDespawnStealEndReachedEventHandler(object sender, System.EventArgs e)
		{
			// The handler unsubscribes and hides the effect before ending the despawn, so a reused
			// effect does not repeat the call.
			DespawnStealFX.EndReached -= onDespawnStealEndReachedEventHandler;
			DespawnStealFX.gameObject.SetActive(false);
			
			Actor.EndDespawn();
		}
	}
}
