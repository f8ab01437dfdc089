/*
 * Shows the caught and total mudjins for the current chapter and level as two-digit text from a
 * lookup table. It plays SuccessEmitter when the count reaches a nonzero total. Start reads both
 * values from data. On MudjinCountChange, the handler does not set the text: it switches to the
 * gold picto if the level is complete and sets the animator's "updateNeeded" bool. The animation
 * then calls IncrementCount, which reads the count again and clears the bool.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    /// <summary>
    /// The mudjin display.
    /// </summary>
    public class MudjinContainer : MonoBehaviour
    {
        // =====================================
        #region Fields
        // =====================================
        public Animator Animator;
        public Text MudjinCountText;
        public Text MudjinTotalText;
        public GameObject Picto;
        public GameObject PictoGold;
        public FMODUnity.StudioEventEmitter SuccessEmitter;

        private int m_mudjinCount;
        private int m_mudjinTotal;
        /// <summary>
        /// The lookup covers 0 to 20, so both counts must stay in that range to index it.
        /// </summary>
        private static string[] m_numbers = new string[] { "00", "01", "02", "03", "04", "05", "06", "07", "08", "09", "10", "11", "12", "13", "14", "15", "16", "17", "18", "19", "20" };

        private const string UPDATE_NEEDED = "updateNeeded";
        // -----------------------------------------
        #endregion Fields
        // =====================================
        #region Accessors
        // =====================================

        /// <summary>
        /// The count of mudjins caught.
        /// </summary>
        private int MudjinCount
        {
            get { return m_mudjinCount; }
            set
            {
                m_mudjinCount = value;
                MudjinCountText.text = m_numbers[m_mudjinCount];

                // Plays on every count assignment that equals a nonzero total.
                if (m_mudjinCount == m_mudjinTotal && m_mudjinTotal > 0)
                    SuccessEmitter.Play();
            }
        }

        /// <summary>
        /// The total count of mudjins in current level.
        /// </summary>
        private int MudjinTotal
        {
            get { return m_mudjinTotal; }
            set
            {
                m_mudjinTotal = value;
                MudjinTotalText.text = m_numbers[value];
            }
        }
        // -----------------------------------------

        #endregion Accessors
        // =====================================
        #region MonoBehaviour functions
        // =====================================
        private void Start()
        {
            // The count is set before the total, so m_mudjinTotal is still 0 here and the success
            // sound cannot play on load.
            MudjinCount = GameDataManager.Singleton.CurrentData.ChaptersData.GetCaughtMudjinsCount(GameManager.Singleton.Chapter, GameManager.Singleton.Level);
            ChapterData chapterData = ChapterData.GetChapter(GameManager.Singleton.Chapter);
            // A missing chapter gives a total of 0.
            MudjinTotal = chapterData != null ? chapterData.GetMudjinsCount(GameManager.Singleton.Level) : 0;
        }

        private void OnDestroy()
        {
            Animator = null;
            MudjinCountText = null;
            MudjinTotalText = null;
            Picto = null;
            PictoGold = null;
            SuccessEmitter = null;
        }

        private void OnEnable()
        {
            // Subscribed only while enabled, so changes made while disabled are not seen until the
            // next event.
            EventDispatcher.Singleton.addEventHandler(EEventType.MudjinCountChange, EventDispatcher.EPriority.Display, OnMudjinCountChangeEventHandler);
        }

        private void OnDisable()
        {
            EventDispatcher.Singleton.removeEventHandler(EEventType.MudjinCountChange, EventDispatcher.EPriority.Display, OnMudjinCountChangeEventHandler);
        }
        #endregion // MonoBehaviour functions
        // =====================================
        #region Event Handling
        // =====================================
        private void OnMudjinCountChangeEventHandler(PankapuEventArgs args)
        {
            switch (args.Priority)
            {
                case EventDispatcher.EPriority.Display:
                    int caught = GameDataManager.Singleton.CurrentData.ChaptersData.GetCaughtMudjinsCount(GameManager.Singleton.Chapter, GameManager.Singleton.Level);
                    // Compared with the count on screen; no animation runs if the display already
                    // matches.
                    if (MudjinCount != caught)
                    {
                        // Uses >=, so a count above the total also counts as complete.
                        bool complete = caught >= MudjinTotal;

                        Picto.SetActive(!complete);
                        PictoGold.SetActive(complete);

                        Animator.SetBool(UPDATE_NEEDED, true);
                    }
                    break;
            }
        }

        // Called by the animator
        private void IncrementCount()
        {
            // Recompute the count here, as it may have changed since the animation started
            MudjinCount = GameDataManager.Singleton.CurrentData.ChaptersData.GetCaughtMudjinsCount(GameManager.Singleton.Chapter, GameManager.Singleton.Level);
            // Clearing the bool tells the animator that the update request has been handled.
            Animator.SetBool(UPDATE_NEEDED, false);
        }
        #endregion // Event Handling
    }
}
