/*
 * Keeps the time-trial clock and, when ghosts are enabled, records the main character's positions.
 * Start subscribes to spawn and despawn events only in time-trial mode. The clock runs in Run from
 * the main character's SpawnEnd until its DespawnStart, and position samples go into Ghost during
 * that span, plus one at each boundary. AddTime and RemoveTime adjust the clock, and TimeElapsed
 * reports it in milliseconds.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pankapu
{
    public class TimeManager : GameElement
    {
        private float m_timeElapsed;

        private bool m_positionTimerEnabled;
        private float m_positionTimer;
        private bool m_timerEnabled;
        protected static TimeManager s_singleton;

        private bool m_hasListener;

        public List<GhostPositionInfo> Ghost = new List<GhostPositionInfo>();

        public int TimeElapsed
        {
            get
            {
                // Converts seconds to rounded whole milliseconds: 12.3456 s gives 12346.
                return Mathf.RoundToInt(m_timeElapsed * 1000);
            }
        }

        public static TimeManager Singleton
        {
            get
            {
                // The instance is found with a scene search on first use and then cached.
                // OnDestroy clears the cache, so a later access searches again.
                if (s_singleton == null)
                {
                    s_singleton = GameObject.FindObjectOfType<TimeManager>();
                }
                return s_singleton;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (s_singleton == this)
            {
                s_singleton = null;
            }
        }

        protected override void Start()
        {
            base.Start();
            if (GameManager.TimeTrialEnabled)
            {
                m_hasListener = true;
                m_positionTimerEnabled = GameManager.TimeTrialInfo.GhostEnabled;
                EventDispatcher.Singleton.addEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Condition, onSpawnEndEventHandler);
                EventDispatcher.Singleton.addEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // The flag keeps OnDisable from removing handlers that Start never added when time
            // trial is off.
            if (m_hasListener)
            {
                EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Condition, onSpawnEndEventHandler);
                EventDispatcher.Singleton.removeEventHandler(EEventType.DespawnStart, EventDispatcher.EPriority.Condition, onDespawnStartEventHandler);
                m_hasListener = false;
            }
        }


        public void AddTime(float value)
        {
            m_timeElapsed += value;
        }

        public void RemoveTime(float value)
        {
            // The clock is clamped at zero: removing 5 s from 3 s leaves 0. AddTime has no upper
            // clamp; the 99-minute cap is applied on the next Run while the clock is running.
            m_timeElapsed -= value;
            if(m_timeElapsed < 0)
            {
                m_timeElapsed = 0;
            }
        }

        public override void Run()
        {
            base.Run();
            if (m_timerEnabled)
            {
                m_timeElapsed += Time.deltaTime;
                // m_timeElapsed is in seconds: the clock stops at 99 minutes, the most the
                // display shows.
                m_timeElapsed = Mathf.Min(99 * 60, m_timeElapsed);
                // A sample is taken once the sample timer passes 0.2 s. Resetting the timer to
                // zero drops the overshoot, so at 60 fps samples land about every 12 or 13 frames.
                if (m_positionTimerEnabled)
                {
                    m_positionTimer += Time.deltaTime;
                    if (m_positionTimer > 0.2f)
                    {
                        Ghost.Add(new GhostPositionInfo(m_timeElapsed, m_gameManagerCached.MainCharacter.Position, InSceneSingleton<GameManager>.Singleton.Part));
                        m_positionTimer = 0.0f;
                    }
                }
            }
        }

        /// <summary>
        /// Each ghost sample holds the clock time in seconds, the main character's position, and
        /// the game manager's Part at that moment.
        /// </summary>
        public struct GhostPositionInfo
        {
            public float Time;
            public Vector2 Position;
            public int Part;
            public GhostPositionInfo(float pTime, Vector2 pPosition, int pPart)
            {
                Time = pTime;
                Position = pPosition;
                Part = pPart;
            }
        }


        private void onSpawnEndEventHandler(PankapuEventArgs args)
        {
            SpawnEndEvent spawnEnd = args.Event as SpawnEndEvent;
            // Only the main character starts the clock; other actors that finish spawning are
            // ignored.
            if (spawnEnd.Target.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
            {
                m_timerEnabled = true;
                if (GameManager.TimeTrialInfo.GhostEnabled)
                {
                    m_positionTimerEnabled = true;

                    // This is so we register the spawn position but not too much (if you return a bit and the spawn position
                    // is on the same position it won't be registered twice).
                    if (Ghost.FindIndex(x => x.Time == m_timeElapsed &&
                                        x.Part == InSceneSingleton<GameManager>.Singleton.Part) == -1)
                    {
                        // The clock is stopped between DespawnStart and SpawnEnd. After a respawn
                        // in the same Part, the time usually equals the despawn sample's time, for
                        // example 40.0 s in both, so no second sample is added.
                        Ghost.Add(new GhostPositionInfo(m_timeElapsed, m_gameManagerCached.MainCharacter.Position, InSceneSingleton<GameManager>.Singleton.Part));
                    }
                }
            }
        }

        private void onDespawnStartEventHandler(PankapuEventArgs args)
        {
            DespawnStartEvent despawnStart = args.Event as DespawnStartEvent;
            if (despawnStart.Target.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
            {
                // Stopping the clock here freezes the time that the final sample and the next
                // respawn's duplicate check both use.
                m_timerEnabled = false;

                if (m_positionTimerEnabled &&
                    Ghost.FindIndex(x => x.Time == m_timeElapsed &&
                                    x.Part == InSceneSingleton<GameManager>.Singleton.Part) == -1)
                {
                    Ghost.Add(new GhostPositionInfo(m_timeElapsed, m_gameManagerCached.MainCharacter.Position, InSceneSingleton<GameManager>.Singleton.Part));
                    m_positionTimer = 0.0f;
                }

                // Sampling stays off until the next main-character SpawnEnd turns it back on when
                // ghosts are enabled.
                m_positionTimerEnabled = false;
            }
        }
    }
}
