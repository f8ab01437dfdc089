/*
 * Shows a stone's data: a hologram sprite, a name, a text, and a body sprite chosen by the data's
 * type. The hologram, name and text fade in while the player is inside the trigger and fade out
 * when the player leaves. Start hides them by setting their alpha to zero. The trigger handlers
 * set each tween's start and change. LateRun advances the tween and deactivates whatever ended
 * fully transparent.
 */
using UnityEngine;

namespace Pankapu
{
	[ExecuteInEditMode]
	public class StoneOfDestiny : GameElement
	{
		public StoneOfDestinyData Data;
		public GameObject Hologram;
		public SpriteRenderer HologramRenderer;
		public SpriteRenderer BodyRenderer;
		public Sprite[] BodySprites;
		public TextMesh Name;
		public TextMesh Text;

		public Pankapu.Helper.Math.EEasingType TweenEasing;
		public float MaxAlpha = 1f;
		public float TweenDuration = .5f;

		private float m_hologramTweenStartValue;
		private float m_hologramTweenModifierValue;
		private float m_nameTweenStartValue;
		private float m_nameTweenModifierValue;
		private float m_textTweenStartValue;
		private float m_textTweenModifierValue;
		private bool m_tweenTimerEnabled;
		private float m_tweenTimer;
		/// <summary>
		/// Counts overlapping player colliders, so only the first enter starts a fade-in and only
		/// the last exit starts a fade-out.
		/// </summary>
		private int m_isInside;

		protected override void Start()
		{
			base.Start();

			updateVisual();

			var hc = HologramRenderer.color;

			hc.a = 0f;

			HologramRenderer.color = hc;

			var nc = Name.color;

			nc.a = 0f;

			Name.color = nc;

			var tc = Text.color;

			tc.a = 0f;

			Text.color = tc;
		}

		public override bool HasLateRun
		{
			get { return true; }
		}

		public override void LateRun()
		{
			base.LateRun();

			if (m_tweenTimerEnabled)
			{
				m_tweenTimer += Time.deltaTime;

				var hc = HologramRenderer.color;

				hc.a = Pankapu.Helper.Math.Ease(TweenEasing, m_tweenTimer, m_hologramTweenStartValue, m_hologramTweenModifierValue, TweenDuration);

				HologramRenderer.color = hc;

				var nc = Name.color;

				nc.a = Pankapu.Helper.Math.Ease(TweenEasing, m_tweenTimer, m_nameTweenStartValue, m_nameTweenModifierValue, TweenDuration);

				Name.color = nc;

				var tc = Text.color;

				tc.a = Pankapu.Helper.Math.Ease(TweenEasing, m_tweenTimer, m_textTweenStartValue, m_textTweenModifierValue, TweenDuration);

				Text.color = tc;

				// The comparison is strict, so the tween finishes on the first frame after the
				// duration passes. Only parts whose alpha then equals exactly 0 are deactivated.
				if (m_tweenTimer > TweenDuration)
				{
					m_tweenTimerEnabled = false;

					if (HologramRenderer.color.a == 0f)
					{
						Hologram.SetActive(false);
					}

					if (Name.color.a == 0f)
					{
						Name.gameObject.SetActive(false);
					}

					if (Text.color.a == 0f)
					{
						Text.gameObject.SetActive(false);
					}
				}
			}
		}

		private void updateVisual()
		{
			if (Data != null)
			{
				HologramRenderer.sprite = Data.Visual;

				var isChinese = false;

				if (isChinese)
				{
					Name.text = Data.ChineseName;
					Text.text = Data.ChineseText;
				}
				else
				{
					Name.text = Data.Name;
					Text.text = Data.Text;
				}

				// BodySprites needs one entry for each type value, indexed by its integer value.
				BodyRenderer.sprite = BodySprites[(int)Data.Type];
			}
		}

		private void OnTriggerEnter2D(Collider2D collider)
		{
			Actor actor;

			if (Pankapu.Helper.ColliderUtils.TryGetActor(collider, out actor) && actor == Player.Singleton)
			{
				if (m_isInside == 0)
				{
					m_tweenTimerEnabled = true;
					m_tweenTimer = 0f;
					// Tweens start from the current alpha, so entering during a fade-out continues
					// upward. A hologram at 0.4 with MaxAlpha 1 gets a change of 0.6. Name and
					// text head for full opacity.
					m_hologramTweenStartValue = HologramRenderer.color.a;
					m_hologramTweenModifierValue = MaxAlpha - m_hologramTweenStartValue;
					m_nameTweenStartValue = Name.color.a;
					m_nameTweenModifierValue = 1f - m_nameTweenStartValue;
					m_textTweenStartValue = Text.color.a;
					m_textTweenModifierValue = 1f - m_textTweenStartValue;

					// Reactivated here because a finished fade-out may have deactivated them.
					Hologram.SetActive(true);
					Name.gameObject.SetActive(true);
					Text.gameObject.SetActive(true);
				}

				m_isInside++;
			}
		}

		private void OnTriggerExit2D(Collider2D collider)
		{
			Actor actor;

			if (Pankapu.Helper.ColliderUtils.TryGetActor(collider, out actor) && actor == Player.Singleton)
			{
				m_isInside--;

				if (m_isInside == 0)
				{
					m_tweenTimerEnabled = true;
					m_tweenTimer = 0f;
					// Exit fades all three toward 0 from their current alpha but leaves them
					// active until LateRun finishes.
					m_hologramTweenStartValue = HologramRenderer.color.a;
					m_hologramTweenModifierValue = 0f - m_hologramTweenStartValue;
					m_nameTweenStartValue = Name.color.a;
					m_nameTweenModifierValue = 0f - m_nameTweenStartValue;
					m_textTweenStartValue = Text.color.a;
					m_textTweenModifierValue = 0f - m_textTweenStartValue;
				}
			}
		}
	}
}
