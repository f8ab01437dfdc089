/*
 * Draws the main character's life as a row of HUD_LifePointItem segments. Each segment covers 100
 * life points and shows one of five fill steps. UpdateLifePoints sets each item's Progress from
 * the current life and activates as many items as the total life allows relative to MaxLifePoints.
 * It can also play a "Gain" animation on items that filled further. Saved game data refreshes it
 * at Start and on level start, and the main character refreshes it on life and max-life change
 * events. ExecuteInEditMode makes Awake and OnDestroy run in the editor too, while Start acts only
 * in play mode.
 */
using UnityEngine;

namespace Pankapu.HUD
{
    /// <summary>
    /// Manage life point HUD display.
    /// </summary>
    [ExecuteInEditMode]
    public class LifePointsDisplay : MonoBehaviour
    {
        // ==============================================
        #region Fields
        // ==============================================
        /// <summary>
        /// All life points items.
        /// </summary>
        public HUD_LifePointItem[] Items;

        /// <summary>
        /// Cached current total life points.
        /// </summary>
        public int CurrentLifePoints;

        /// <summary>
        /// The max total life points.
        /// </summary>
        public int MaxLifePoints = 2400;

        /// <summary>
        /// Display max total life points.
        /// </summary>
        public int TotalLifePoints = 300;
        // -----------------------------------------

        #endregion Fields
        // ==============================================
        #region MonoBehaviour functions
        // ==============================================
        private void Awake()
        {
            // Registers in Awake, and OnDestroy removes these handlers with the same arguments.
            EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Display, OnLifePointsChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.LifePointsMaxValueChange, EventDispatcher.EPriority.Display, OnLifePointsMaxValueChangeEventHandler);
            EventDispatcher.Singleton.addEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Display, OnLevelStartEventHandler);
        }

        private void Start()
        {
            if (Application.isPlaying)
            {
                // Initial values come from saved data, with no animation.
                UpdateLifePoints(GameDataManager.Singleton.CurrentData.LifePoints, GameDataManager.Singleton.CurrentData.MaxLifePoints, false);
            }
        }

        private void OnDestroy()
        {
            Items = null;
            EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsChange, EventDispatcher.EPriority.Display, OnLifePointsChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.LifePointsMaxValueChange, EventDispatcher.EPriority.Display, OnLifePointsMaxValueChangeEventHandler);
            EventDispatcher.Singleton.removeEventHandler(EEventType.LevelStart, EventDispatcher.EPriority.Display, OnLevelStartEventHandler);
        }

        // -----------------------------------------

        #endregion MonoBehaviour functions
        // ==============================================
        #region Functions
        // ==============================================
        private void Update()
        {
        }

        private void OnLifePointsChangeEventHandler(PankapuEventArgs args)
        {
            LifePointsChangeEvent ev = args.Event as LifePointsChangeEvent;
            // Only changes to the main character refresh the display.
            if (ev.Target.Equals(GameManager.Singleton.MainCharacter))
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Display:
                        // Live changes are read from the character and may play the Gain
                        // animation.
                        UpdateLifePoints(GameManager.Singleton.MainCharacter.CurrentLifePoints, GameManager.Singleton.MainCharacter.TotalLifePoints, true);
                        break;
                }
            }
        }

        private void OnLifePointsMaxValueChangeEventHandler(PankapuEventArgs args)
        {
            LifePointsMaxValueChangeEvent ev = args.Event as LifePointsMaxValueChangeEvent;
            if (ev.Target.Equals(GameManager.Singleton.MainCharacter))
            {
                switch (args.Priority)
                {
                    case EventDispatcher.EPriority.Display:
                        UpdateLifePoints(GameManager.Singleton.MainCharacter.CurrentLifePoints, GameManager.Singleton.MainCharacter.TotalLifePoints, true);
                        break;
                }
            }
        }

        private void OnLevelStartEventHandler(PankapuEventArgs args)
        {
            // Level start takes values from saved data, not from the character, and does not
            // animate.
            UpdateLifePoints(GameDataManager.Singleton.CurrentData.LifePoints, GameDataManager.Singleton.CurrentData.MaxLifePoints, false);
        }

        private void UpdateLifePoints(int currentLifePoints, int totalLifePoints, bool allowAnimation)
        {
            // Share of MaxLifePoints the total life represents. Example: 300 / 2400 = 0.125.
            float itemLifePointsSum = totalLifePoints / (float)MaxLifePoints;

            // The 100-point life window that the current item covers; it moves up by 100 for each
            // item.
            float minLifePoints = 0.0f;
            float maxLifePoints = 100.0f;

            // Number of items to show. Example: 0.125 with 24 items gives 3, so the first three
            // items are active.
            int localNbItems = Mathf.FloorToInt(itemLifePointsSum * Items.Length);
            for (int i = 0; i < Items.Length; ++i)
            {
                HUD_LifePointItem item = Items[i];

                float oldProgress = item.Progress;
                // Fills in steps of 0.2, from 0 to 0.8, by quarters of the item's window, rounded
                // down. Example with current life 250: item 0 gives floor(4 * 2.5) * 0.2 = 2,
                // clamped to 0.8; item 1 gives 0.8; item 2 gives floor(2) * 0.2 = 0.4; item 3
                // gives floor(-2) * 0.2 = -0.4, clamped to 0.
                item.Progress = Mathf.Max(0.0f, Mathf.Min(4.0f * 0.2f, 0.2f * Mathf.Floor(4.0f * ((currentLifePoints - minLifePoints) / (maxLifePoints - minLifePoints)))));
                // Gain plays only when animation is allowed and the fill went up; otherwise the
                // display updates at once.
                if (allowAnimation && oldProgress < item.Progress)
                {
                    item.Animator.Play("Gain", 0, 0.0f); 
                }
                else
                {
                    item.UpdateDisplay();
                }

                // Items beyond the total life share are hidden even if they hold a fill value.
                item.gameObject.SetActive(i < localNbItems);

                // Runs in every case, so the new UV offset is applied even when Gain was played
                // above.
                item.UpdateDisplay();

                minLifePoints += 100.0f;
                maxLifePoints += 100.0f;
            }
        }
        // -----------------------------------------

        #endregion Functions
    }
}
