/*
 * A bumper platform that works only while its LightChecker reports IsLit. Turning on restores the
 * platform's own layer, enables the bumper, and plays pop sounds and animations; turning off does
 * the reverse on layer 0. Spine animation runs only while the body renderer is visible. When the
 * body becomes visible again, it jumps straight to the static pose that matches the bumper state.
 */
using UnityEngine;
using Spine.Unity;

using FMODUnity;

namespace Pankapu
{
	public class UnderTheRootsLitBumperPlatform : BumperPlatform
	{
		public LightChecker LightChecker;
		public SkeletonAnimation Body;
		public MeshRenderer BodyRenderer;
		
		[Header("Sounds")]
		public StudioEventEmitter PopEmitter;
		public StudioEventEmitter DepopEmitter;
		public StudioEventEmitter BumpEmitter;

		#region Animations
		public const string POP_ANIMATION = "OK_pop";
		public const string STATIC_POP_ANIMATION = "OK_static pop";

		public const string DEPOP_ANIMATION = "OK_depop";
		public const string STATIC_DEPOP_ANIMATION = "OK_static";

		public const string BOUNCE_ANIMATION = "OK_bounce";
		#endregion

		private int m_baseLayer;
		
		private bool m_bodyEnabled;

		protected override void Start()
		{
			base.Start();

			// The real layer is stored and the object starts on layer 0, the unlit state, until
			// the first lit change restores it.
			m_baseLayer = gameObject.layer;
			gameObject.layer = 0;
			
			// m_bodyEnabled starts true so the static pose below is set, and so the first LateRun
			// can turn the skeleton off if it is not visible.
			m_bodyEnabled = true;
			Body.state.SetAnimation(0, STATIC_DEPOP_ANIMATION, true);

			LightChecker.IsLitChanged += OnLitChangedEventHandler;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			LightChecker = null;
			Body = null;
			BodyRenderer = null;

			PopEmitter = null;
			DepopEmitter = null;
			BumpEmitter = null;
		}

		public bool IsLit
		{
			set
			{
				BumperEnabled = value;
				if (value)
				{
					PopEmitter.Play();
					// A hidden body gets no transition animation; LateRun sets the matching static
					// pose when it becomes visible again.
					if (m_bodyEnabled)
					{
						Body.state.SetAnimation(0, POP_ANIMATION, false);
						Body.state.AddAnimation(0, STATIC_POP_ANIMATION, true, 0);
					}
					gameObject.layer = m_baseLayer;
				}
				else
				{
					DepopEmitter.Play();
					if (m_bodyEnabled)
					{
						Body.state.SetAnimation(0, DEPOP_ANIMATION, false);
						Body.state.AddAnimation(0, STATIC_DEPOP_ANIMATION, true, 0);
					}

					gameObject.layer = 0;
				}
			}
		}

		public override bool HasLateRun
		{
			get { return true; }
		}

		public override void LateRun()
		{
			base.LateRun();

			bool bodyVisible = BodyRenderer.isVisible;

			// This only acts when visibility changes, so a pose set by the IsLit setter is not
			// reset every frame.
			if (bodyVisible != m_bodyEnabled)
			{
				m_bodyEnabled = bodyVisible;
				Body.enabled = m_bodyEnabled;

				if (m_bodyEnabled)
				{
					if (BumperEnabled)
					{
						Body.state.SetAnimation(0, STATIC_POP_ANIMATION, true);
					}
					else
					{
						Body.state.SetAnimation(0, STATIC_DEPOP_ANIMATION, true);
					}
				}
			}
		}

		private void OnLitChangedEventHandler(object sender, System.EventArgs e)
		{
			IsLit = LightChecker.IsLit;
		}

		protected override void causeJumpImpl()
		{
			base.causeJumpImpl();

			BumpEmitter.Play();
			Body.state.SetAnimation(0, BOUNCE_ANIMATION, false);
		}
	}
}
