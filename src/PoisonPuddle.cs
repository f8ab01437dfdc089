/*
 * Projectile generator that launches PoisonBubbles, plays its splash sound at each launch and can
 * show a warning animation. Each sequence enable may start the warning, but only if the warning
 * object is inactive and WarningDisableDuration has passed since the last warning, so closely
 * spaced enables share one warning. Each bubble's end-splash colour is forced to blue or white, or
 * otherwise chosen from the arc's horizontal reach.
 */
using UnityEngine;

namespace Pankapu
{
	public class PoisonPuddle : ProjectileObstacleGenerator
	{		
		public bool UseWarning = true;
		public float WarningDisableDuration = 1f;
		public AnimatorController	WarningFX;

		public Color BlueSplashColor;
		public bool ForceBlueSplash;
		public Color WhiteSplashColor;
		public bool ForceWhiteSplash;
		
		[Header("Sounds")]
		public FMODUnity.StudioEventEmitter StaticEmitter;
		public FMODUnity.StudioEventEmitter SplashEmitter;

		private bool m_warningDisableTimerEnabled;
		private float m_warningDisableTimer;

		private const string STATE_NAME_WARNING = "Warning";
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			WarningFX = null;

			StaticEmitter = null;
			SplashEmitter = null;
		}
		protected override void OnEnable ()
		{
			base.OnEnable ();
			
			StaticEmitter.Play();
		}
		protected override void enabledFromSequenceImpl(SequencerItem source, EnabledEventArgs args)
		{
			base.enabledFromSequenceImpl (source, args);
			
			if(UseWarning == true)
			{
				if(WarningFX.gameObject.activeSelf == false)
				{				
					// True when no cooldown is running, or when the cooldown has passed.
					if(m_warningDisableTimerEnabled == false || m_warningDisableTimerEnabled == true && m_warningDisableTimer > WarningDisableDuration)
					{
						m_warningDisableTimerEnabled = true;
						m_warningDisableTimer = 0f;
						
						WarningFX.gameObject.SetActive(true);
						// TimeElapsed is passed as Animator.Play's normalized time, a fraction of
						// the clip.
						WarningFX.Animator.Play(STATE_NAME_WARNING, 0, args.TimeElapsed);
					}
				}
			}
		}
		
		protected override void initializeProjectile(ProjectileObstacle projectile)
		{
			base.initializeProjectile (projectile);
			
			SplashEmitter.Play();

			// Requires Prefab to be a PoisonBubble; otherwise the cast yields null.
			PoisonBubble poisonBubble = (projectile as PoisonBubble);
			if(ForceBlueSplash == true)
			{
				poisonBubble.SplashColor = BlueSplashColor;
			}
			else if(ForceWhiteSplash == true)
			{
				poisonBubble.SplashColor = WhiteSplashColor;
			}
			else
			{
				// Near-vertical arcs splash blue: TargetPosition.x of 0.3 gives blue, 2 gives
				// white.
				poisonBubble.SplashColor = Mathf.Abs(TargetPosition.x) < 0.5f ? BlueSplashColor : WhiteSplashColor;
			}
		}
		public override void Run()
		{
			base.Run ();
			
			if(m_warningDisableTimerEnabled == true)
			{
				m_warningDisableTimer += Time.deltaTime;
				
				if(m_warningDisableTimer > WarningDisableDuration)
				{
					// Ends the cooldown, which lets the next enable show the warning again.
					m_warningDisableTimerEnabled = false;
				}
			}	
		}

	}
}
