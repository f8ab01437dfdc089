/*
 * A hitting weapon that draws a beam from its position toward the Direction transform, out to the
 * edge of the camera view. It also stretches a box collider horizontally to the view edge on the
 * side it faces. Activation resets every line body to the normal material, width and tiling,
 * restarts the attack effects and starts a timer. After Duration seconds, Run calls Desactivate,
 * which switches the bodies to the end material. While attacking, the beam and hitbox are
 * recomputed every Run so they follow the camera. For an air bow, dispatcher events decide whether
 * the combo resets at the end of the attack or on landing.
 */
using UnityEngine;
using Pankapu.Helper;
using Spine.Unity;

namespace Pankapu
{
	public class ArdourBowUspewa : HittingWeapon
	{
		#region Fields

		/// <summary>
		/// Only an air bow subscribes to the attack-start and external-force events that adjust
		/// combo reset.
		/// </summary>
		public bool IsAirBow;
		public AnimatedLineRenderer[] Bodies;
		public BoxCollider2D Collider;
		public Transform Direction;
		/// <summary>
		/// Seconds from activation to the automatic Desactivate, accumulated by Run from
		/// Time.deltaTime.
		/// </summary>
		public float Duration = 0.1f;
		public Material NormalMaterial;
		public Material EndMaterial;
		public Vector2 NormalTiles = Vector2.one;
		public Vector2 EndTiles;
		public float NormalWidth = .3f;
		public float EndWidth = .5f;

		[Header ("FXs")]
		public SkeletonAnimation BowAttackFX;
		public GameObject BowAttackSmokeFX;

		/// <summary>
		/// Runs only between onWeaponActivationImpl and onWeaponDesactivationImpl.
		/// </summary>
		bool m_timerEnabled;
		float m_timer;
		MovableActor m_owner;

		const string ATTACK_ANIMATION = "OK_attack";

		#endregion

		#region Weapon

		protected override void Awake ()
		{
			base.Awake ();
			// Cached for the air-bow handlers, which read ExternalForceComboAsGrounded from it.
			m_owner = Owner as MovableActor;
		}
		protected override void OnDestroy ()
		{
			base.OnDestroy ();
			Bodies = null;
			Collider = null;
			Direction = null;
			NormalMaterial = null;
			EndMaterial = null;
			BowAttackFX = null;
			BowAttackSmokeFX = null;
			m_owner = null;
		}
		protected override void OnEnable ()
		{
			base.OnEnable ();	
			if (IsAirBow)
			{
				EventDispatcher.Singleton.addEventHandler (EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
				EventDispatcher.Singleton.addEventHandler (EEventType.ActorExternalForceZoneApply, EventDispatcher.EPriority.Condition, onActorExternalForceZoneApplyEventHandler);
			}
		}
		protected override void OnDisable ()
		{
            base.OnDisable();
			if (IsAirBow)
			{
				EventDispatcher.Singleton.removeEventHandler (EEventType.AttackStart, EventDispatcher.EPriority.Condition, onAttackStartEventHandler);
                EventDispatcher.Singleton.removeEventHandler(EEventType.ActorExternalForceZoneApply, EventDispatcher.EPriority.Condition, onActorExternalForceZoneApplyEventHandler);
			}
		}
		public override void Run()
        {
			base.Run ();
			if (IsAttacking)
			{
				resizeHitbox ();
			}
			if (m_timerEnabled)
			{
				m_timer += Time.deltaTime;
				// The comparison is strict, so deactivation happens on the first frame on which
				// the accumulated time exceeds Duration.
				if (m_timer > Duration)
				{
					Desactivate ();
				}
			}
		}
		protected override void onWeaponActivationImpl ()
		{
			base.onWeaponActivationImpl ();
			resizeHitbox ();
			for (int i = 0; i < Bodies.Length; i++)
			{
				var body = Bodies [i];
				body.Renderer.material = NormalMaterial;
				body.Renderer.widthMultiplier = NormalWidth;
				body.Tiles = NormalTiles;
				body.CurrentFrame = 0;
				body.DisableAtEnd = false;
				body.gameObject.SetActive (true);
			}
			// Toggling the object off and on restarts the skeleton even if the previous shot left
			// it active. The attack animation is then set on track 0 without looping.
			BowAttackFX.gameObject.SetActive (false);
			BowAttackFX.gameObject.SetActive (true);
			BowAttackFX.state.SetAnimation (0, ATTACK_ANIMATION, false);
			if (BowAttackSmokeFX)
			{
				// The smoke effect is optional and is restarted the same way when present.
				BowAttackSmokeFX.SetActive (false);
				BowAttackSmokeFX.SetActive (true);
			}
			m_timerEnabled = true;
			m_timer = 0;
		}
		protected override void onWeaponDesactivationImpl ()
		{
            base.onWeaponDesactivationImpl();
			for (int i = 0; i < Bodies.Length; i++)
			{
				var body = Bodies [i];
				body.Renderer.material = EndMaterial;
				body.Renderer.widthMultiplier = EndWidth;
				body.Tiles = EndTiles;
				body.CurrentFrame = 0;
				// Unlike activation, the bodies are not set active or inactive here. Only their
				// look changes, with the frame reset to 0 and DisableAtEnd set.
				body.DisableAtEnd = true;
			}
			m_timerEnabled = false;
		}
		#endregion

		#region Additional Methods

		/// <summary>
		/// Finds the world-space corners of the orthographic view from orthographicSize, which is
		/// the half height, and the aspect ratio. For example, a size of 5 at 16:9 gives halfY 5
		/// and halfX ≈ 8.89.
		/// </summary>
		void resizeHitbox ()
		{
			var camera = InSceneSingleton<GameManager>.Singleton.MainCamera;
			var cam = camera.Camera;
			var halfY = cam.orthographicSize;
			var halfX = halfY * cam.aspect;
			var dir = (Direction.position - Position).normalized;
			var leftP = (Vector2)camera.CachedTransform.TransformPoint (new Vector3 (-halfX, halfY));
			var rightP = (Vector2)camera.CachedTransform.TransformPoint (new Vector3 (halfX, halfY));
			var leftB = (Vector2)camera.CachedTransform.TransformPoint (new Vector3 (-halfX, -halfY));
			var rightB = (Vector2)camera.CachedTransform.TransformPoint (new Vector3 (halfX, -halfY));
			// point receives the first hit among the left, right, bottom and top edges. If no edge
			// is hit, the fallback is the left or right view edge, chosen by facing, at the
			// weapon's height.
			Vector2 point;
			// We don't know what wall we will touch so we have to check them all.
			if (!
			(Pankapu.Helper.Math.RayIntersectionWithSegment ((Vector2)Position, (Vector2)dir, leftP, leftB, out point)
			|| Pankapu.Helper.Math.RayIntersectionWithSegment ((Vector2)Position, (Vector2)dir, rightP, rightB, out point)
			|| Pankapu.Helper.Math.RayIntersectionWithSegment ((Vector2)Position, (Vector2)dir, leftB, rightB, out point)
			|| Pankapu.Helper.Math.RayIntersectionWithSegment ((Vector2)Position, (Vector2)dir, leftP, rightP, out point)
			))
			{
				// If none of them returned true, the direction is probably inverted (the archer is looking back)
				point = new Vector2 (LookingToTheRight ? camera.Position.x + halfX : camera.Position.x - halfX, Position.y);
			}

			var distance = (point - (Vector2)Position).magnitude;
			// Lengthens the beam by 26%. For example, a distance of 10 becomes 12.6.
			distance += distance * .26f;		//Traverse the whole screen
			for (int i = 0; i < Bodies.Length; i++) 
			{
				var r = Bodies [i].Renderer;
				// Every body gets the same two endpoints.
				r.SetPosition (0, Position);
				r.SetPosition (1, Position + dir * distance);
			}
			// The collider width is the horizontal distance from the weapon to the view edge it
			// faces, ignoring dir. For example, with the camera at x 0, halfX 8.89 and the weapon
			// at x 2 facing right, the width is 6.89. The offset of half the width makes the box
			// start at the collider origin instead of being centred on it.
			Collider.size = new Vector2 (LookingToTheRight ? camera.Position.x + halfX - Position.x : Position.x - (camera.Position.x - halfX), Collider.size.y);
			Collider.offset = new Vector2 (Collider.size.x / 2, Collider.offset.y);
		}

		void onAttackStartEventHandler (PankapuEventArgs args)
		{
			var attackStartEvent = (AttackStartEvent)args.Event;
			if (attackStartEvent.Weapon == this)
			{
				updateResetCombo ();
			}
		}
		void onActorExternalForceZoneApplyEventHandler (PankapuEventArgs args)
		{
			var actorExternalForceZoneApplyEvent = (ActorExternalForceZoneApplyEvent)args.Event;
			if (actorExternalForceZoneApplyEvent.Target == Owner)
			{
				updateResetCombo ();
				// With ExternalForceComboAsGrounded, the combo is also reset immediately, not only
				// at the end of the attack.
				if (m_owner.ExternalForceComboAsGrounded)
				{
					resetCombo ();
				}
			}
		}
		void updateResetCombo ()
		{
			// The two flags are always opposite, so the combo resets either at the end of the
			// attack or on the ground, never both.
			ResetComboAtTheEndOfAttack = m_owner.ExternalForceComboAsGrounded;
			ResetComboOnGround = !m_owner.ExternalForceComboAsGrounded;
		}

		#endregion
	}
}
