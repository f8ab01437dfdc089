/*
 * Falling obstacle that adds a Spine animation, a ground shadow and a death sound to the base
 * fall. Initialize pins the shadow to the landing height and fades it in over 0.2 s toward the
 * alpha it had at that moment. Each progress step scales the shadow with fall progress, never
 * below 60% of its initial scale. End plays the death animation and sound and hides the shadow,
 * and the completion handler then calls disable.
 */
using System;
using Spine.Unity;
using UnityEngine;
using Pankapu.Helper;

using SpineTrackEntry = Spine.TrackEntry;

namespace Pankapu
{
	public class GelatoObstacle : MovingObstacle
	{
		public SkeletonAnimation Skeleton;
		public Transform Shadow;
		public SpriteRenderer ShadowRenderer;
		public FMODUnity.StudioEventEmitter DeathEmitter;

		/// <summary>
		/// Scale captured once in Awake, so progress scales from a fixed base instead of
		/// compounding across pooled reuses.
		/// </summary>
		private Vector3 m_initialScale;
		
		private bool m_spawnShadowTimerEnabled;
		private float m_spawnShadowTimer;
		private float m_spawnShadowTargetAlpha;

		private const float m_spawnShadowTimerDuration = 0.2f;
		
		protected override void Awake ()
		{
			base.Awake();
			
			m_initialScale = Shadow.localScale;
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			Skeleton = null;
			Shadow = null;
			ShadowRenderer = null;
			DeathEmitter = null;
		}
		
		public override void Initialize(float alreadyElapsedTime)
		{
			base.Initialize(alreadyElapsedTime);
			
			Shadow.position = new Vector3(Shadow.position.x, EndPosition.y, Shadow.position.z);
			Shadow.gameObject.SetActive(true);
			
			// After a finished fade the renderer holds this same alpha again, so a reused obstacle
			// keeps its authored target.
			m_spawnShadowTargetAlpha = ShadowRenderer.color.a;
			ShadowRenderer.color = new Color(ShadowRenderer.color.r, ShadowRenderer.color.g, ShadowRenderer.color.b, 0f);
			m_spawnShadowTimerEnabled = true;
			m_spawnShadowTimer = 0f;
			
			Skeleton.state.SetAnimation(0, "OK_jump_03_fall", false);
		}
		public override void Run()
		{
			base.Run();
			
			if(m_spawnShadowTimerEnabled == true)
			{
				m_spawnShadowTimer += Time.deltaTime;
				
				// Alpha ramps linearly: 0.1 s into the fade it is half the target, and Min clamps
				// it at the full target once the timer passes 0.2 s.
				ShadowRenderer.color = new Color(ShadowRenderer.color.r, ShadowRenderer.color.g, ShadowRenderer.color.b, System.Math.Min(1f, m_spawnShadowTimer / m_spawnShadowTimerDuration) * m_spawnShadowTargetAlpha);
				
				if(m_spawnShadowTimer > m_spawnShadowTimerDuration)
				{
					m_spawnShadowTimerEnabled = false;
				}
			}
		}
		
		protected override void progress(float p)
		{
			base.progress(p);
			
			// Floor of 0.6: p = 0.3 gives 60% of the initial scale, p = 0.9 gives 90%.
			float scale = Mathf.Max(0.6f, p);
		
			Shadow.localScale = m_initialScale * scale;
			Shadow.position = new Vector3(Shadow.position.x, EndPosition.y, Shadow.position.z);
		}
		
		protected override void End()
		{
			base.End();
			
			// Subscribed before the animation starts, so its completion cannot be missed.
			Skeleton.state.Complete += OnDeathComplete;
			Skeleton.state.SetAnimation(0, "OK_falldeath", false);
			
			DeathEmitter.Play();
			
			Shadow.gameObject.SetActive(false);
		}
		
		private void OnDeathComplete(SpineTrackEntry trackEntry)
		{
			// Unsubscribed first so later completions on this pooled object do not call disable
			// again.
			Skeleton.state.Complete -= OnDeathComplete;
			
			disable();
		}
	}
}
