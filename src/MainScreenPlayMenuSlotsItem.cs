/*
 * Displays one save slot. Assigning Data shows the new-game view for null. Otherwise it shows life
 * orbs, the current main quest's name or a localized fallback, and the play time.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pankapu
{
    public class MainScreenPlayMenuSlotsItem : MenuElement
    {
        #region Fields

        public GameObject NewGame;
        public GameObject LifeContainer;
        public Text Time;
        public Text QuestName;
        public Animator Animator;

        public MainScreenPlayMenuSlotsItemLife Life;

        public LocalizationInfo NoQuest;
        
        #endregion

        #region Event Handler(s)
        
        private GameDataManager.GameData m_data;

        public GameDataManager.GameData Data
        {
            get { return m_data; }
            set
            {
                m_data = value;

                if (m_data == null)
                {
                    NewGame.SetActive(true);
                    LifeContainer.SetActive(false);
                    QuestName.gameObject.SetActive(false);
                    Time.gameObject.SetActive(false);
                }
                else
                {
                    NewGame.SetActive(false);
                    LifeContainer.SetActive(true);

                    // Set life points
                    Life.Count = m_data.MaxLifePoints;

                    // Set quest name
                    QuestName.gameObject.SetActive(true);
                    var questData = m_data.CurrentMainQuest;
                    // questData is tested through its implicit bool conversion; when false, the
                    // NoQuest localization entry is shown instead of the quoted quest name.
                    QuestName.text = questData ? "«" + questData.LocalizedName + "»" : LocalizationManager.Singleton[NoQuest.Key];

                    // Set time
                    Time.gameObject.SetActive(true);
                    var ts     = System.TimeSpan.FromSeconds(m_data.Time);
                    // Hours come from TotalHours, so they can pass 23, e.g. 90061 seconds →
                    // 25:01:01.
                    Time.text  = string.Format("{0:D2}:{1:D2}:{2:D2}", (uint) ts.TotalHours, ts.Minutes, ts.Seconds);
                }
            }
        }
        
        /// <summary>
        /// Write-only; it drives the animator's notselected parameter.
        /// </summary>
        public bool NotSelected { set { Animator.SetBool("notselected", value); } }

        #endregion
    }
}
