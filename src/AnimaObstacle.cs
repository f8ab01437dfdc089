/*
 * Kills any actor that enters this trigger and then plays a splash where it fell in.
 * OnTriggerEnter2D sets the actor's life points to zero through one reused FeatureChangeAction and
 * queues a timer at the actor's feet. Run ages those timers; once one passes 0.05 s it takes a
 * splash object from the pool, places it and plays the sound.
 */
using DG.Tweening;
using Pankapu.Helper;
using System.Collections.Generic;
using UnityEngine;

namespace Pankapu
{
    public class AnimaObstacle : GameElement
    {
        public GameObject SplashPrefab;
        public FMODUnity.StudioEventEmitter SplashEmitter;

        /// <summary>
        /// Holds splash instances for reuse; released in OnDestroy.
        /// </summary>
        private GameObjectPool m_pool;
        /// <summary>
        /// Splashes waiting for their delay; entries are removed once spawned.
        /// </summary>
        private List<TimerInfo> m_timers;
        /// <summary>
        /// A single action shared by every hit. Its Target is overwritten on each trigger entry
        /// before Start is called.
        /// </summary>
        private FeatureChangeAction m_killAction;
        private class TimerInfo
        {
            public float Timer;
            public Vector2 Position;

            public TimerInfo(Vector2 position)
            {
                Timer = 0;
                Position = position;
            }
        }
        /// <summary>
        /// Builds the kill action once with Set 0 on LifePoints, so any actor it targets ends with
        /// zero life points whatever it had.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            m_pool = new GameObjectPool(SplashPrefab, 1, true, null);
            m_timers = new List<TimerInfo>();

            m_killAction = new FeatureChangeAction();
            m_killAction.FeatureType = EFeatureType.LifePoints;
            m_killAction.Operation = EOperationType.Set;
            m_killAction.BaseModifier = 0;
            m_killAction.Reason = EFeatureChangeReason.Anima;
            m_killAction.Source = this;
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            SplashPrefab = null;
            SplashEmitter = null;
            if (m_pool != null)
            {
                m_pool.Destroy();
                m_pool = null;
            }
            m_timers = null;
            m_killAction = null;
        }

        public override void Run()
        {
            base.Run();

            //Update timers splashes
            for (int i = m_timers.Count - 1; i >= 0; i--)
            {
                TimerInfo timer = m_timers[i];
                timer.Timer += Time.deltaTime;
                // Fires on the first frame where the accumulated time exceeds 0.05 s, so the real
                // delay rounds up to a frame boundary.
                if (timer.Timer > 0.05f)
                {
                    GameObject splash = m_pool.GetObject();
                    splash.transform.position = timer.Position;
                    splash.SetActive(true);
                    SplashEmitter.Play();
                    m_timers.RemoveAt(i);
                }
            }
        }


        private void OnTriggerEnter2D(Collider2D collider)
        {
            // Flag from the base class; entries are ignored entirely while it is off.
            if(!triggerEnterEnabled)
            {
                return;
            }
            MovableActor actor;
            if (collider.TryGetPositionCollider(out actor))
            {
                m_killAction.Target = actor;
                m_killAction.Start();
                // The position is captured now, half a unit below the actor, so the splash appears
                // where the actor entered even if it moves during the delay.
                m_timers.Add(new TimerInfo(new Vector2(actor.Position.x, actor.Position.y - 0.5f)));
            }
        }
    }
}
