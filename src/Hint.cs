/*
 * Shows hint cards one at a time and keeps the game paused while any are on screen or waiting. A
 * HintOpen event queues its HintData; if the container is hidden, the card is shown at once,
 * otherwise it waits. The container's animation reports the end of its fade-in, after which the
 * first key press starts the fade-out. When the container reports that it has ended, the next
 * queued hint is shown; if none is left, the container is hidden, a HintClosedAction is started
 * and the pause is stopped. Two other handlers raise specific hints when the mudjin count or the
 * maximum life points reach set values.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Collections.Generic;

using Pankapu;

namespace Pankapu {
	public class Hint : MonoBehaviour {

		#region Fields

		// Inspector

		public HintContainer Container;
		public Animator ContainerAnimator;
		public Image Background;
		public Image Image;
		public Text Title;
		public Text Text;
		public HintData MudjinsLutaniteFragmentHint;
		public HintData LutaniteHint;
		public Sprite[] Backgrounds;
		public Color[] TitleColors;
		public FMODUnity.StudioEventEmitter FadeInEmitter;

		// Privates

		private PauseAction m_pauseAction;
		/// <summary>
		/// Hints waiting their turn in arrival order; the card on screen has already been dequeued,
		/// so Count is the number still to show after it.
		/// </summary>
		private Queue<HintData> m_hints = new Queue<HintData>();
		/// <summary>
		/// True only between the end of the fade-in and the first key press, so a press during the
		/// fade-in cannot skip the card, and the fadeOut flag is set only once per card.
		/// </summary>
		private bool m_in;

		#endregion // Fields

		#region Methods

		/// <summary>
		/// Subscribed once for the object's lifetime, not per enable, so container events keep
		/// arriving while this component is disabled.
		/// </summary>
		void Awake() {
			Container.FadeInFinished += OnContainerFadeInFinishedEventHandler;
			Container.EndReached += OnContainerEndReachedEventHandler;
		}

		void OnEnable() {
			EventDispatcher.Singleton.addEventHandler(EEventType.HintOpen, EventDispatcher.EPriority.Indicator, OnHintOpenEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.MudjinCountChange, EventDispatcher.EPriority.Display, OnMudjinCountChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsMaxValueChange, EventDispatcher.EPriority.Display, OnLifePointsMaxValueChangeEventHandler);
		}

		void OnDisable() {
			EventDispatcher.Singleton.removeEventHandler(EEventType.HintOpen, EventDispatcher.EPriority.Indicator, OnHintOpenEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.MudjinCountChange, EventDispatcher.EPriority.Display, OnMudjinCountChangeEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsMaxValueChange, EventDispatcher.EPriority.Display, OnLifePointsMaxValueChangeEventHandler);
		}

		void Update() {
			if (m_in && Input.anyKeyDown) {
				ContainerAnimator.SetBool("fadeOut", true);
				m_in = false;
			}
		}

		void OnHintOpenEventHandler(PankapuEventArgs args) {
			HintOpenEvent evt = args.Event as HintOpenEvent;
			m_hints.Enqueue(evt.Hint);

			// An active container means a card is already showing; the new hint stays queued and
			// OnContainerEndReachedEventHandler dequeues it later.
			if (!Container.gameObject.activeSelf) {
				Container.gameObject.SetActive(true);
				displayHint(m_hints.Dequeue());
			}

			// A single PauseAction is created on first use and reused. Start is called for every
			// HintOpen event, even when the hint only queues, and Stop only once, after the queue
			// is empty.
			if (m_pauseAction == null) {
				m_pauseAction = new PauseAction();
				m_pauseAction.PauseType = EPauseType.Hint;
			}
			m_pauseAction.Start();
		}

		void OnMudjinCountChangeEventHandler(PankapuEventArgs args) {
			MudjinCountChangeEvent evt = args.Event as MudjinCountChangeEvent;

			// Runs only when an addition brings the current chapter's caught count to exactly 25.
			// The loop returns if any other chapter already has 25 or more, so the hint is raised
			// only for the first chapter to fill up. For example, the current chapter reaches 25
			// while the others hold 10 and 24: the hint shows; if one other holds 25, it does not.
			if (evt.Operation == EOperationType.Add && evt.Modifier > 0 && GameDataManager.Singleton.CurrentData.ChaptersData.GetCaughtMudjinsCount(InSceneSingleton<GameManager>.Singleton.Chapter) == 25) {
				for (int i = 0; i < Helper.ChapterHelper.ChaptersValue.Length; ++i) {
					int chapter = Helper.ChapterHelper.ChaptersValue[i];
					if (chapter == InSceneSingleton<GameManager>.Singleton.Chapter) {
						continue;
					}
					if (GameDataManager.Singleton.CurrentData.ChaptersData.GetCaughtMudjinsCount(chapter) >= 25) {
						// One of the other chapters is also full
						return;
					}
				}

				// The hint is raised through a pooled action instead of calling displayHint
				// directly.
				HintAction hint = ActionPool<HintAction>.GetAction();
				hint.Hint = MudjinsLutaniteFragmentHint;
				hint.Start();
			}
		}

		void OnLifePointsMaxValueChangeEventHandler(PankapuEventArgs args) {
			LifePointsMaxValueChangeEvent evt = args.Event as LifePointsMaxValueChangeEvent;

			// Requires an increase caused by a lutanite fragment and a saved fragment total of
			// exactly 4 after that increase.
			if (evt.Modifier > 0 && evt.Reason == EFeatureChangeReason.LutaniteFragment && GameDataManager.Singleton.CurrentData.GetLutaniteFragmentsCount() == 4) {
				HintAction hint = ActionPool<HintAction>.GetAction();
				hint.Hint = LutaniteHint;
				hint.Start();
			}
		}

		private void displayHint(HintData hint) {
			FadeInEmitter.Play();

			// The hint's Color cast to int indexes both Backgrounds and TitleColors, so both
			// arrays need an entry for every colour value used.
			Background.sprite = Backgrounds[(int)hint.Color];
			Image.sprite = hint.Visual;
			Title.color = TitleColors[(int)hint.Color];
			Title.text = hint.LocalizedName;

			// Only the Japanese case changes the text settings, and nothing here restores best fit
			// or the font size afterwards.
			if (PlayerPreferences.Singleton.Language == ELanguage.jp) {
				// the japanese text is too big
				Text.resizeTextForBestFit = false;
				Text.fontSize = 30;
			}
			Text.text = hint.LocalizedDescription;
		}

		void OnContainerFadeInFinishedEventHandler(object sender, EventArgs e) {
			m_in = true;
		}

		/// <summary>
		/// HintContainer deactivates itself before raising this event, so showing another card
		/// needs both SetActive(true) and resetting the fadeOut flag, or the animator would fade
		/// the new card out at once.
		/// </summary>
		void OnContainerEndReachedEventHandler(object sender, EventArgs e) {
			if (m_hints.Count > 0) {
				Container.gameObject.SetActive(true);
				ContainerAnimator.SetBool("fadeOut", false);
				displayHint(m_hints.Dequeue());
			} else {
				Container.gameObject.SetActive(false);
				HintClosedAction action = ActionPool<HintClosedAction>.GetAction();
				action.Start();
				// m_pauseAction is not null here, because a card can only have shown after
				// OnHintOpenEventHandler created it.
				m_pauseAction.Stop();
			}
		}

		#endregion // Methods

	}

}
