/*
 * A projectile whose body is red for Bravery and blue for any other aegis. While attacking, it
 * moves along the heading given by its z rotation. It ends its attack once the active body is no
 * longer visible to the main camera. A bounce reflects the heading off a surface normal. On
 * impact, it disables itself at once if it left the screen; otherwise it plays the matching impact
 * FX and disables itself when that FX raises Disabled.
 */
using UnityEngine;

namespace Pankapu
{
	/// <summary> Projectile of the player. Special attribute to manage the impact and visuals </summary>
	public class SpaceChiiProjectile : Projectile
	{
		[Header("RedBody")]
		public SpriteRenderer BodyRed;
		public RendererVisibility BodyRedVisibility;
		public AnimatorController ImpactRedFX;
		public GameObject ParticleSystemRed;

		[Header("BlueBody")]
		public SpriteRenderer BodyBlue;
		public RendererVisibility BodyBlueVisibility;
		public AnimatorController ImpactBlueFX;
		public GameObject ParticleSystemBlue;

		public float Speed = 40f;

		public EAegisType Aegis { get; set; }
		public bool SpecialProjectile { get; set; }

		private SpriteRenderer m_activeBody;
		private RendererVisibility m_activeVisiblity;
		/// <summary>
		/// The frame on which Initialize ran; the off-screen check is skipped on that frame.
		/// </summary>
		protected int m_initializeFrame;
		/// <summary>
		/// Marks that the attack ended by leaving the screen, so impactImpl disables without
		/// playing FX.
		/// </summary>
		protected bool m_out;

		protected override void Awake()
		{
			base.Awake();
			this.ImpactRedFX.Disabled += OnImpactFXDisabledEventHandler;
			this.ImpactBlueFX.Disabled += OnImpactFXDisabledEventHandler;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			this.BodyRed = null;
			this.BodyRedVisibility = null;

			if(this.ImpactRedFX)
			{
				this.ImpactRedFX.Disabled -= OnImpactFXDisabledEventHandler;
			}
			this.ImpactRedFX = null;
			this.ParticleSystemRed = null;
			this.BodyBlue = null;
			this.BodyBlueVisibility = null;

			if(this.ImpactBlueFX)
			{
				this.ImpactBlueFX.Disabled -= OnImpactFXDisabledEventHandler;
			}
			this.ImpactBlueFX = null;
			this.ParticleSystemBlue = null;

			this.m_activeBody = null;
			this.m_activeVisiblity = null;
		}

		public override void Initialize()
		{
			base.Initialize();
			this.m_out = false;
			// Any non-Bravery aegis uses the blue body.
			this.m_activeBody = this.Aegis == EAegisType.Bravery ? this.BodyRed : this.BodyBlue;
			this.m_activeVisiblity = this.Aegis == EAegisType.Bravery ? this.BodyRedVisibility : this.BodyBlueVisibility;
			this.m_activeBody.enabled = true;
			this.ImpactRedFX.gameObject.SetActive(false);
			this.ImpactBlueFX.gameObject.SetActive(false);
			this.ParticleSystemRed.SetActive(this.Aegis == EAegisType.Bravery);
			// Particles follow stricter rules: red only for Bravery and blue only for Faith, so
			// any other aegis shows the blue body with no particles.
			this.ParticleSystemBlue.SetActive(this.Aegis == EAegisType.Faith);
			this.m_initializeFrame = Time.frameCount;
		}

		public override void RunImpl(float deltaTime)
		{
			// Move if it is airborne
			if(IsAttacking)
			{
				// Example: a z rotation of 90° gives the direction (0, 1), straight up.
				float angle = this.CachedTransform.eulerAngles.z * Mathf.Deg2Rad;
				Vector3 direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
				Position += direction * this.Speed * deltaTime;

				// Destroy if out of the screen
				if(!this.m_activeVisiblity.IsVisibleByMainCamera && this.m_initializeFrame != Time.frameCount)
				{
					// This runs only after visibility is lost on a frame other than the initialize
					// frame.
					this.m_out = true;
					this.EndAttack(false);
				}
			}
		}

		protected override void sendBackImpl(Vector3 normal)
		{
			// Bounce against the wall
			float angle = this.CachedTransform.eulerAngles.z * Mathf.Deg2Rad;
			Vector3 forward = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);

			// Set the direction of the forward
			Vector3 direction = forward - 2f * (Vector3.Dot(forward, normal) * normal);
			// Reflects the heading as f − 2(f·n)n. Example: forward (1, 0) against normal (−1, 0)
			// gives (−1, 0), which stores a z angle of 180°.
			CachedTransform.eulerAngles = new Vector3(CachedTransform.eulerAngles.x, CachedTransform.eulerAngles.y, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
		}

		protected override void impactImpl()
		{
			// Disable body display
			this.m_activeBody.enabled = false;

			// Disable the projectile or play impact FX
			if(this.m_out)
			{
				this.disable();
			}
			else if(this.Aegis == EAegisType.Bravery)
			{
				this.ImpactRedFX.gameObject.SetActive(true);
			}
			else
			{
				this.ImpactBlueFX.gameObject.SetActive(true);
			}
		}

		private void OnImpactFXDisabledEventHandler(object sender, System.EventArgs e)
		{
			this.disable();
		}
	}
}
