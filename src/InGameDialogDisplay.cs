/*
 * Animates one speech bubble. Setting Text starts a fade-in while the bubble is not fully shown,
 * or a resize transition once it is. Update runs at most one of three animations each frame,
 * checked in the order fade-in, fade-out, transition; each advances its own timer by
 * Time.deltaTime and writes an eased value. Fade-in and fade-out drive both the text alpha and the
 * horizontal scale, while the transition swaps the text and resizes the box. UpdateDialogDisplay
 * derives the background size from the text size, and CheckPosition shifts the bubble and its tail
 * to stay inside the container.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu {

	public class InGameDialogDisplay : MonoBehaviour {

		#region Properties

		/// <summary>
		/// Read only while the fade-in runs, to choose between the layouts with and without a tail.
		/// </summary>
		public bool TailVisible {
			get;
			set;
		}

		public string Text {
			set {
				m_text = value;

				// m_isShown becomes true only when a fade-in completes, so setting text again
				// during a fade-in restarts the fade-in from zero instead of starting a
				// transition.
				if (!m_isShown) {
					FadeIn();
				} else {
					Transition();
				}
			}
		}

		#endregion // Properties

		#region Unity Methods

		void Awake() {
			// The generator and its settings are used by Transition to measure new text before it
			// is displayed.
			m_textGenerator = new TextGenerator();
			m_textGeneratorSettings = new TextGenerationSettings();

			// Alpha
			TextDisplay.color = new Color(
				TextDisplay.color.r,
				TextDisplay.color.g,
				TextDisplay.color.b,
				0f
			);

			// Scale
			RectTransform.localScale = new Vector3(
				0f,
				RectTransform.localScale.y,
				RectTransform.localScale.z
			);
		}

		void OnDestroy() {
			RectTransform = null;
			BackgroundTransform = null;
			Tail = null;
			TailTransform = null;
			TextDisplay = null;
			TextTransform = null;
			m_textGenerator = null;
		}

		void Update() {
			if (m_isFadingIn) {
				// Add Time
				m_fadeInTimer += Time.deltaTime;

				// Compute Scale
				float scale;
				// With the default 0.5 second duration, a frame at 0.25 seconds gets an eased
				// scale, and any frame at or past 0.5 snaps to exactly 1 and marks the bubble
				// shown.
				if (m_fadeInTimer >= FadeInDuration) {
					m_isFadingIn = false;
					m_isShown = true;

					scale = 1f;
				} else {
					scale = Mathf.Min(
						Helper.Math.EaseOutExpo(
							m_fadeInTimer,
							0f,
							1f,
							FadeInDuration
						),
						1f
					);
				}

				// Update Display
				if (!TailVisible) {
					// Without a tail the background sits at y 0 and the text at 13; with one, both
					// move up by 19 to 19 and 32, keeping the same 13 unit gap between them.
					Tail.SetActive(false);

					BackgroundTransform.anchoredPosition = new Vector2(
						BackgroundTransform.anchoredPosition.x,
						0f
					);

					TextTransform.anchoredPosition = new Vector2(
						TextTransform.anchoredPosition.x,
						13f
					);
				} else {
					Tail.SetActive(true);

					BackgroundTransform.anchoredPosition = new Vector2(
						BackgroundTransform.anchoredPosition.x,
						19f
					);

					TextTransform.anchoredPosition = new Vector2(
						TextTransform.anchoredPosition.x,
						32f
					);
				}
				// The same eased value is used as alpha and as x scale, so the text fades in while
				// the bubble widens from its centre.
				TextDisplay.color = new Color(
					TextDisplay.color.r,
					TextDisplay.color.g,
					TextDisplay.color.b,
					scale
				);

				RectTransform.localScale = new Vector3(
					scale,
					RectTransform.localScale.y,
					RectTransform.localScale.z
				);
			} else if (m_isFadingOut) {
				// Add Time
				m_fadeOutTimer += Time.deltaTime;

				// Compute Scale
				float scale;
				if (m_fadeOutTimer >= FadeOutDuration) {
					m_isFadingOut = false;
					m_isShown = false;

					scale = 0f;

					// The object is hidden once fully faded, and m_isShown goes back to false, so
					// the next Text set starts a fresh fade-in.
					gameObject.SetActive(false);
				} else {
					// Eases from 1 down by 1 over FadeOutDuration, clamped at 0.
					scale = Mathf.Max(
						Helper.Math.EaseOutCubic(
							m_fadeOutTimer,
							1f,
							-1f,
							FadeOutDuration
						),
						0f
					);
				}

				// Update Display
				TextDisplay.color = new Color(
					TextDisplay.color.r,
					TextDisplay.color.g,
					TextDisplay.color.b,
					scale
				);
				RectTransform.localScale = new Vector3(
					scale,
					RectTransform.localScale.y,
					RectTransform.localScale.z
				);
			} else if (m_transitionRunning) {
				// Add Time
				m_transitionTimer += Time.deltaTime;
				
				// Compute Time
				float t;
				if (m_transitionTimer >= TransitionDuration) {
					m_transitionRunning = false;

					t = 1f;
				} else {
					t = Mathf.Min(
						1f,
						Helper.Math.EaseInOutExpo(
							m_transitionTimer,
							0f,
							1f,
							TransitionDuration
						)
					);
				}

				// Update Display
				if (t < 0.1f || t > 0.9f) {
					if (t > 0.9f) {
						// The new text and end size are written again on every frame past 0.9,
						// until the timer ends the transition.
						TextDisplay.text = m_text;
						UpdateDialogDisplay(m_transitionEndSize);
					}

					float alpha = t < 0.1f ? (0.1f - t) / 0.1f : (t - 0.9f) / (1f - 0.9f);
					TextDisplay.color = new Color(
						TextDisplay.color.r,
						TextDisplay.color.g,
						TextDisplay.color.b,
						alpha
					);
				} else {
					// The middle phase maps t onto the lerp factor (t - 0.1) / 0.9; for example, t
					// 0.5 gives 0.4 / 0.9, about 0.44 of the way from the start size to the end
					// size.
					UpdateDialogDisplay(
						Vector2.Lerp(
							m_transitionStartSize,
							m_transitionEndSize,
							(t - 0.1f) / 0.9f
						)
					);

					TextDisplay.color = new Color(
						TextDisplay.color.r,
						TextDisplay.color.g,
						TextDisplay.color.b,
						0f
					);
				}
			}
		}

		#endregion // Unity Methods

		#region Methods

		/// <summary>
		/// Only bubbles with a tail are adjusted. left is how far the bubble's left edge lies past
		/// the container's left edge, negative when it overflows. Example: xMin -400, anchor x
		/// -390, half width 50 gives left -40, so background and text move 40 to the right; the
		/// anchor is 10 from the edge, under 30, so the tail moves 20.
		/// </summary>
		public void CheckPosition(Rect containerRect) {
			if (!TailVisible) return;

			float halfWidth = BackgroundTransform.sizeDelta.x * 0.5f;

			float left = RectTransform.anchoredPosition.x - halfWidth - containerRect.xMin;
			Vector2 textPosition = TextTransform.anchoredPosition;
			Vector2 backgroundPosition = BackgroundTransform.anchoredPosition;
			Vector2 tailPosition = TailTransform.anchoredPosition;
			if (left < 0) {
				backgroundPosition.x = -left;
				textPosition.x = -left;

				float displayPosition = RectTransform.anchoredPosition.x - containerRect.xMin;
				if (displayPosition < 30f) {
					tailPosition.x = 30f - displayPosition;
				} else {
					tailPosition.x = 0f;
				}
			} else {
				// Same rule mirrored for the right edge: a positive overflow moves background and
				// text left by that amount, and the tail is pushed in when the anchor is within 30
				// of the edge.
				float right = RectTransform.anchoredPosition.x + halfWidth - containerRect.xMax;
				if (right > 0) {
					backgroundPosition.x = -right;
					textPosition.x = -right;

					float displayPosition = RectTransform.anchoredPosition.x - containerRect.xMax;
					if (displayPosition > -30f) {
						tailPosition.x = -30f - displayPosition;
					} else {
						tailPosition.x = 0f;
					}
				} else {
					// The bubble fits, so any shift left over from an earlier frame is cleared.
					backgroundPosition.x = 0f;
					textPosition.x = 0f;
					tailPosition.x = 0f;
				}
			}

			BackgroundTransform.anchoredPosition = backgroundPosition;
			TextTransform.anchoredPosition = textPosition;
			TailTransform.anchoredPosition = tailPosition;
		}

		/// <summary>
		/// The text is set and the box sized from the text's preferred size at once; only scale and
		/// alpha animate afterwards.
		/// </summary>
		private void FadeIn() {
			gameObject.SetActive(true);

			m_isFadingIn = true;
			m_fadeInTimer = 0f;

			TextDisplay.text = m_text;
			UpdateDialogDisplay(new Vector2(
				TextDisplay.preferredWidth,
				TextDisplay.preferredHeight
			));

			// Cancels a fade-out in progress, so a bubble reused mid fade-out grows again instead
			// of hiding.
			m_isFadingOut = false;
		}

		/// <summary>
		/// Fade-in is checked before fade-out in Update, so fade-in and the transition must be
		/// cleared here for the fade-out to run at all.
		/// </summary>
		public void FadeOut() {
			m_isFadingOut = true;
			m_fadeOutTimer = 0f;

			m_transitionRunning = false;
			m_isFadingIn = false;
		}

		private void Transition() {
			m_transitionRunning = true;
			m_transitionTimer = 0f;
			
			// The start size is the text rect's current size. The end size is measured with
			// settings copied from TextDisplay, so the new text can be sized before it is shown,
			// which happens only once t passes 0.9.
			m_transitionStartSize = TextDisplay.rectTransform.sizeDelta;

			m_textGeneratorSettings.color = TextDisplay.color;
			m_textGeneratorSettings.font = TextDisplay.font;
			m_textGeneratorSettings.fontSize = TextDisplay.fontSize;
			m_textGeneratorSettings.fontStyle = TextDisplay.fontStyle;
			m_textGeneratorSettings.generateOutOfBounds = true;
			m_textGeneratorSettings.generationExtents = TextDisplay.rectTransform.sizeDelta;
			m_textGeneratorSettings.horizontalOverflow = TextDisplay.horizontalOverflow;
			m_textGeneratorSettings.lineSpacing = TextDisplay.lineSpacing;
			m_textGeneratorSettings.pivot = Vector2.zero;
			m_textGeneratorSettings.resizeTextForBestFit = TextDisplay.resizeTextForBestFit;
			m_textGeneratorSettings.resizeTextMaxSize = TextDisplay.resizeTextMaxSize;
			m_textGeneratorSettings.resizeTextMinSize = TextDisplay.resizeTextMinSize;
			m_textGeneratorSettings.richText = TextDisplay.supportRichText;
			m_textGeneratorSettings.scaleFactor = 1f;
			m_textGeneratorSettings.textAnchor = TextDisplay.alignment;
			m_textGeneratorSettings.updateBounds = true;
			m_textGeneratorSettings.verticalOverflow = TextDisplay.verticalOverflow;

			m_transitionEndSize = new Vector2();
			m_transitionEndSize.x = m_textGenerator.GetPreferredWidth(m_text, m_textGeneratorSettings);
			m_transitionEndSize.y = m_textGenerator.GetPreferredHeight(m_text, m_textGeneratorSettings);
		}

		/// <summary>
		/// The background adds 30 to the width and 25 to the height, with a minimum height of 55.
		/// Text of 200 by 20 gives 230 by 55, since 20 + 25 = 45 is under the minimum; 200 by 40
		/// gives 230 by 65.
		/// </summary>
		private void UpdateDialogDisplay(Vector2 size) {
			TextDisplay.rectTransform.sizeDelta = size;
			BackgroundTransform.sizeDelta = new Vector2(size.x + (10f + 10f + 5f + 5f), Mathf.Max(55f, size.y + (15f + 0f + 5f + 5f)));
		}

		#endregion // Methods

		#region Fields

		// Inspector

		public RectTransform RectTransform;
		public RectTransform BackgroundTransform;
		public GameObject Tail;
		public RectTransform TailTransform;
		public Text TextDisplay;
		public RectTransform TextTransform;

		// Others
		
		private bool m_isShown = false;

		/// <summary>
		/// Durations are in seconds, since the timers add Time.deltaTime.
		/// </summary>
		public float FadeInDuration = 0.5f;

		private bool m_isFadingIn = false;
		private float m_fadeInTimer;

		public float FadeOutDuration = 0.5f;

		private bool m_isFadingOut = false;
		private float m_fadeOutTimer;

		public float TransitionDuration = 0.3f;

		private bool m_transitionRunning = false;
		private float m_transitionTimer;

		private Vector2 m_transitionStartSize;
		private Vector2 m_transitionEndSize;
		
		private TextGenerator m_textGenerator;
		private TextGenerationSettings m_textGeneratorSettings;
		private string m_text;

		#endregion // Fields

	}

}
