/*
 * Camera image effect that blits the screen through a shader whose _Tint colour is worked out each
 * frame. TintZone components register a zone with a strength through SetTint and unregister it
 * through RemoveZone. The most recently added zone is blended over the zone before it, or over the
 * default Tint. On top of this, a forced tint can be tweened in, held, and optionally faded out;
 * Run advances that timer and raises the finish events. The component is enabled only while the
 * resulting tint has a non-zero alpha.
 */
using UnityEngine;
using System.Collections.Generic;
using Pankapu.Helper;

namespace Pankapu 
{
	[ExecuteInEditMode()]
	[RequireComponent(typeof(Camera))]
	public class TintManager : GameElement
	{
		public Camera Camera;

		public Shader Shader;
		public Color Tint;

		public System.EventHandler TweenForcedTintFadeInFinished;
		public System.EventHandler TweenForcedTintFinished;

		private System.EventArgs m_eventArgs = new System.EventArgs();

		private Color m_forcedTint;
		private bool m_forcedTintTweenEnabled;
		private bool m_forcedTintTweenAlwaysEnabled;
		private float m_forcedTintTweenDuration;
		private float m_forcedTintTimer;
		private float m_forcedTintDuration;
		private Math.EEasingType m_forcedTintTweenEasing;

		private bool m_forcedTintIsFadingOut = false;
		private bool m_forcedTintFadeOutAtEndEnabled;
		private Math.EEasingType m_forcedTintFadeOutEasing;
		private float m_forcedTintFadeOutDuration;

		/// <summary>
		/// The call restarts any forced tint in progress and enables the component, so Run advances
		/// the timer. The tint eases in over tweenDuration and holds until tintDuration has passed
		/// in total.
		/// </summary>
		public void TweenForcedTint(Color value, float tweenDuration, float tintDuration, Math.EEasingType easing, bool fadeOutAtEnd = false, Math.EEasingType fadeOuEasing = Math.EEasingType.Linear, float fadeOutDuration = 0, bool alwaysKeepTint = false)
		{
			m_forcedTintTweenEnabled = true;
			
			m_forcedTint = value;
			m_forcedTintTimer = 0f;
			m_forcedTintTweenDuration = tweenDuration;
			m_forcedTintDuration = tintDuration;
			m_forcedTintTweenEasing = easing;

			m_forcedTintIsFadingOut = false;
			m_forcedTintFadeOutAtEndEnabled = fadeOutAtEnd;
			m_forcedTintFadeOutEasing = fadeOuEasing;
			m_forcedTintFadeOutDuration = fadeOutDuration;

			m_forcedTintTweenAlwaysEnabled = alwaysKeepTint;

			enabled = true;
		}
		
		public Color AppliedTint
		{
			get
			{
				if (m_enabledZones.Count == 0)
				{
					if (m_forcedTintTweenEnabled)
					{
						// A tween duration of zero gives a factor of 1, which applies the forced
						// tint at once and avoids dividing by zero inside the easing.
						float tween = m_forcedTintTweenDuration == 0 ? 1f : Math.Ease(m_forcedTintTweenEasing, m_forcedTintTimer, 0, 1f, m_forcedTintTweenDuration, true);

						// While fading out, the lerp ends are swapped, so the same factor running
						// from 0 to 1 leads back from the forced tint to the base colour.
						return m_forcedTintIsFadingOut ? Color.Lerp(m_forcedTint, Tint, tween) : Color.Lerp(Tint, m_forcedTint, tween);
					}

					return Tint;
				}
				else
				{
					Color baseTint, tint;


					// With one zone, its tint blends over the default Tint. With more zones, the
					// newest one blends over the tint of the one before it, and that earlier
					// zone's own strength is ignored.
					if (m_enabledZones.Count == 1)
					{
						baseTint = Tint;
					}
					else
					{
						ZoneInfo baseZoneInfo = m_enabledZones[m_enabledZones.Count - 2];

						baseTint = baseZoneInfo.Tint;
					}

					ZoneInfo zoneInfo = m_enabledZones[m_enabledZones.Count - 1];

					tint = zoneInfo.Tint;

					Color colorToApply = Color.Lerp(baseTint, tint, zoneInfo.Strenght);

					if (m_forcedTintTweenEnabled)
					{
						float tween = m_forcedTintTweenDuration == 0 ? 1f : Math.Ease(m_forcedTintTweenEasing, m_forcedTintTimer, 0, 1f, m_forcedTintTweenDuration, true);

						return m_forcedTintIsFadingOut ? Color.Lerp(m_forcedTint, colorToApply, tween) : Color.Lerp(colorToApply, m_forcedTint, tween);
					}

					return colorToApply;
				}
			}
		}

		private Color m_appliedTint;

		private Material m_material;

		private List<ZoneInfo> m_enabledZones = new List<ZoneInfo>();

		public void SetTint(TintZone zone, Color tint, float strenght)
		{
			bool updateInList = false;

			for (int i = 0; i < m_enabledZones.Count; ++i)
			{
				ZoneInfo info = m_enabledZones[i];
				if (info.Zone == zone)
				{
					// For a zone that is already listed, only the strength is updated; the tint
					// stored when it was first added is kept.
					info.Strenght = strenght;

					updateInList = true;

					break;
				}
			}

			if (!updateInList)
			{
				m_enabledZones.Add(new ZoneInfo(zone, tint, strenght));
			}

			// Disabling the component stops Unity from calling OnRenderImage, so a fully
			// transparent tint skips the blit.
			enabled = AppliedTint.a > 0;
		}

		public void RemoveZone(TintZone zone)
		{
			for (int i = 0; i < m_enabledZones.Count; ++i)
			{
				ZoneInfo info = m_enabledZones[i];

				if (info.Zone == zone)
				{
					m_enabledZones.RemoveAt(i);
					enabled = AppliedTint.a > 0;
					break;
				}
			}
		}

		private static TintManager s_singleton;
		public static TintManager Singleton 
		{
			get { return s_singleton; } 
		}

		protected override void Awake()
		{
			base.Awake();
			s_singleton = this;

			if (Shader)
			{
				m_material = new Material(Shader);
				m_material.hideFlags = HideFlags.HideAndDontSave;
			}

			// The component starts disabled until a zone or a forced tint needs to be drawn.
			enabled = false;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Camera = null;
			if (s_singleton == this)
			{
				s_singleton = null;
			}

			if (m_material)
			{
				Material.Destroy(m_material);
				m_material = null;
			}

			Shader = null;
			m_enabledZones = null;
		}

		public override void Run()
		{
			base.Run();

			if (m_forcedTintTweenEnabled)
			{
				m_forcedTintTimer += Time.deltaTime;

				// The timer is compared with the full tint duration, not the tween duration. For
				// example, with a tween of 0.5 s and a tint of 2 s, the tint eases in over 0.5 s
				// and holds until 2 s.
				if (m_forcedTintTimer > m_forcedTintDuration)
				{
					if (!m_forcedTintIsFadingOut && TweenForcedTintFadeInFinished != null)
					{
						TweenForcedTintFadeInFinished(this, m_eventArgs);
					}

					if (m_forcedTintFadeOutAtEndEnabled)
					{
						m_forcedTintFadeOutAtEndEnabled = false;
						m_forcedTintIsFadingOut = true;
						// Keeping the overshoot means the fade-out starts exactly where the hold
						// ended. After that, both durations equal the fade-out duration, so the
						// fade-out ends this phase.
						m_forcedTintTimer -= m_forcedTintDuration;
						m_forcedTintDuration = m_forcedTintTweenDuration = m_forcedTintFadeOutDuration;
						m_forcedTintTweenEasing = m_forcedTintFadeOutEasing;
					}
					else
					{
						// Unless alwaysKeepTint was set, the forced tint stops contributing from
						// here on.
						m_forcedTintTweenEnabled = m_forcedTintTweenAlwaysEnabled;
						// A kept tint then holds without finishing again.
						m_forcedTintDuration = float.PositiveInfinity;
						enabled = AppliedTint.a > 0;
						if (TweenForcedTintFinished != null)
						{
							TweenForcedTintFinished(this, m_eventArgs);
						}
					}
				}
			}
		}		

		void OnPreCull()
		{
			Camera main = UnityEngine.Camera.main;

			if (Camera != main)
			{
				Camera.transform.position = main.transform.position;
				// The orthographic size is divided by the main camera's viewport height. For
				// example, a size of 5 with a viewport height of 0.5 gives 10, so this camera
				// covers the same world area.
				Camera.orthographicSize = main.orthographicSize / main.rect.size.y;
			}
		}


		public void OnRenderImage (RenderTexture source, RenderTexture destination)
		{
			m_material.SetColor("_Tint", AppliedTint);

			Graphics.Blit(source, destination, m_material);
		}

		public class ZoneInfo
		{
			public TintZone Zone;
			public Color Tint;

			public float Strenght;

			public ZoneInfo(TintZone zone, Color tint, float strenght)
			{
				Zone = zone;
				Tint = tint;
				Strenght = strenght;
			}
		}
	}
}
