using UnityEngine;
using System;
using System.Collections.Generic;
using Pankapu;

namespace Pankapu
{
    /// <summary>
    /// OLD SEQUENCER; DO NOT USE, USE SEQUENCER
    /// </summary>
    [Obsolete("Use Sequencer instead")]
    [AddComponentMenu("")]
    /// <summary>
    /// The sequencer enable each SequencerItem reference in sequentially, independently
    /// </summary>
    /// 
    public class SequencerDeprecated : GameElement
    {
        [Serializable]
        public class Item
        {
            [Serializable]
            public class VisibleInfo
            {
                public float Show = 0;
                public float Hide = 1.0f;
            }

            public List<SequencerItem> Targets = new List<SequencerItem>();
            public List<VisibleInfo> Visible = new List<VisibleInfo>();
        }

        public float InitialDelay;
        public float RepeatTimer = 1.0f;
        

        private float m_timerProgress;
        public List<Item> Items = new List<Item>();

        protected override void Awake()
        {
            base.Awake();
            // The clock starts negative so nothing shows or hides until InitialDelay seconds have
            // passed; with InitialDelay 0.5 the first frame begins at -0.5.
            m_timerProgress = -InitialDelay;
        }

        public override void Run()
        {
            base.Run();
            m_timerProgress += Time.deltaTime;


            // Warning: For now this algorithme is "Sensible", which means that if the player is going 
            // too slow, the progression will come to a stop until the player accelerates.
            // unless you spaw objects outside where the character can't go.  

            for (int i = 0; i < Items.Count; ++i)
            {
                Item item = Items[i];
                for (int j = 0; j < item.Targets.Count; ++j)
                {
                    SequencerItem targetInfo = item.Targets[j];

                    // Entries are scanned from last to first and the loop stops at the first
                    // window whose hide or show time has passed, so the latest reached window
                    // decides the state.
                    for(int k = item.Visible.Count-1; k >=0; --k){

                        Item.VisibleInfo visibleInfo = item.Visible[k];
                        // Each check is shifted earlier by the item's lead-in durations; with
                        // Increment 2, Show 0 and BeforeEnabledDuration 0.25 the show time is
                        // 1.75.
                        float showcheck = targetInfo.Increment + visibleInfo.Show - targetInfo.BeforeEnabledDuration;
                        float hidecheck = targetInfo.Increment + visibleInfo.Hide - targetInfo.BeforeDisabledDuration;

                        float timeeactivated = m_timerProgress - showcheck;
                        float timedisabled = m_timerProgress - hidecheck;

                        

                        // disable test first because you could have just times at 0
                        if(timedisabled >= 0){
                            targetInfo.SetIsSequenceEnabled(false, 
                                   timedisabled, 
                                   visibleInfo.Hide - visibleInfo.Show);

                            // Only the last window advances Increment, so the target steps to its
                            // next cycle once per pass through all of its windows.
                            if(k == item.Visible.Count-1){
                               //you could have multiple increment from different visibleinfo
                                targetInfo.Increment += Mathf.Ceil(Time.deltaTime/RepeatTimer)*RepeatTimer;
                            }

                            break;

                        }else if(timeeactivated >= 0){
                            targetInfo.SetIsSequenceEnabled(true, 
                                   timeeactivated, 
                                   visibleInfo.Hide - visibleInfo.Show);
                            break;
                        }
                    }
                }
            }
        }
    }
}
