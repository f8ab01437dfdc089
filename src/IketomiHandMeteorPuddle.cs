/*
 * A damaging puddle. Enabling it resets it to a full-alpha body with its generator and lethal zone
 * on. FadeOut switches those off and enables the Animator. FadeOutFinished moves the puddle far
 * away and deactivates it one second later.
 */
using UnityEngine;
using Spine.Unity;

namespace Pankapu
{
	public class IketomiHandMeteorPuddle : GameElement
	{
		// Ref.
		public LethalZone LethalZone;
		public Animator Animator;
		public GameObjectGeneratorV2 Generator;
		public SpriteRenderer Body;
		private bool m_fadeOut;

		protected override void OnDestroy()
		{
			base.OnDestroy();

			LethalZone = null;
			Animator = null;
			Generator = null;
			Body = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			m_fadeOut = false;
			Generator.enabled = true;
			LethalZone.enabled = true;
			Color bodyColor = Body.color;
			bodyColor.a = 1f;
			Body.color = bodyColor;
		}

		public void FadeOut()
		{
			// Repeated calls are ignored until OnEnable resets the flag.
			if (m_fadeOut)
			{
				return;
			}
			m_fadeOut = true;

			Generator.enabled = false;
			LethalZone.enabled = false;
			Animator.enabled = true;
		}

		public void FadeOutFinished()
		{
			Animator.enabled = false;

			// Moves the puddle 10000 units up and 10000 left, then deactivates it by name after
			// one second.
			Position += Vector3.up * 10000f + Vector3.left * 10000f;
			Invoke("disableGameObject", 1f);
		}

		private void disableGameObject()
		{
			gameObject.SetActive(false);
		}
	}
}
