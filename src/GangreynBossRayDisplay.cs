/*
 * Shows one ray: a warning strip for WarningDuration seconds, then the blast content, then a
 * closing animation before the object disables itself. OnEnable applies Size and the sorting
 * offset, so both must be set before the object is activated. OnDisable undoes the offset and
 * resets the content and the Blast audio parameter.
 */
using UnityEngine;

namespace Pankapu
{
	public class GangreynBossRayDisplay : GameElement 
	{		
		public Vector2 Size = Vector2.one;
		public GameObject Warning;
		public Transform WarningContainer;
		public Transform ScalableElements;
		public GameObject Content;
		public GameObject End;
		public AnimatorController EndAnimator;
		public AnimatorController ContentAnimator;
		public int SortingOrder;
		public float WarningDuration = 1f;
		public float WarningAnimationDuration = .1f;
		public TextureOffsetHelper[] TextureOffset;
		public Renderer[] Renderers;
		public FMODUnity.StudioEventEmitter Emitter;

		private bool m_hasBeenActivated;
		private bool m_warningTimerEnabled;
		private float m_warningTimer;

		private const string BLAST_PARAM = "Blast";

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Warning = null;
			WarningContainer = null;
			ScalableElements = null;
			Content = null;
			End = null;
			EndAnimator = null;
			ContentAnimator = null;
			TextureOffset = null;
			Renderers = null;
			Emitter = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			for (var i = 0; i < Renderers.Length; i++)
			{
				// OnDisable subtracts the same amount, so SortingOrder must stay unchanged while
				// the object is active for the renderers to get back their original order.
				Renderers[i].sortingOrder += SortingOrder;
			}

			var scale = WarningContainer.localScale;
			scale.x = Size.x;
			WarningContainer.localScale = scale;
			Warning.SetActive(true);

			m_warningTimerEnabled = true;
			m_warningTimer = 0;
			m_hasBeenActivated = false;

			ScalableElements.localScale = Size;

		}

		protected override void OnDisable()
		{
			base.OnDisable();

			for (var i = 0; i < Renderers.Length; i++)
			{
				Renderers[i].sortingOrder -= SortingOrder;
			}

			Content.SetActive(false);
			Emitter.SetParameter(BLAST_PARAM, 0f);
		}

		public override void Run()
		{
			base.Run();

			if (m_warningTimerEnabled)
			{
				m_warningTimer += Time.deltaTime;
				if (m_warningTimer > WarningDuration)
				{
					m_warningTimerEnabled = false;
					Content.SetActive(true);
					Warning.SetActive(false);
					Emitter.SetParameter(BLAST_PARAM, 1f);
				}
			}
		}

		public void Activate()
		{
			m_hasBeenActivated = true;
		}

		public void Deactivate()
		{
			m_warningTimerEnabled = false;
			Warning.SetActive(false);

			// An activated ray shows its End piece and waits for EndAnimator to disable. A ray
			// ended during its warning waits only for the content animator. Each handler
			// unsubscribes itself before disabling the object.
			if (m_hasBeenActivated)
			{
				End.SetActive(true);
				EndAnimator.Disabled += onEndDisabledEventHandler;
			}
			else
			{
				ContentAnimator.Disabled += onBackgroundAnimatorDisabledEventHandler;
			}

			ContentAnimator.SetBool("end", true);
			Emitter.Stop();
		}

		private void onBackgroundAnimatorDisabledEventHandler(object sender, System.EventArgs e)
		{
			ContentAnimator.Disabled -= onBackgroundAnimatorDisabledEventHandler;
			this.gameObject.SetActive(false);
		}

		private void onEndDisabledEventHandler(object sender, System.EventArgs e)
		{
			EndAnimator.Disabled -= onEndDisabledEventHandler;
			this.gameObject.SetActive(false);
		}
	}
}
