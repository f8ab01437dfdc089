/*
 * Playmaker state action that blends a SpriteRenderer's color from the value it had on state entry
 * toward TargetColor over Duration seconds, shaped by the chosen easing curve. It then finishes
 * and sends FinishEvent when the state exits.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Pankapu.Helper;

namespace Pankapu.Playmaker
{
    public class TweenSpriteColor : FsmStateAction
    {
        public SpriteRenderer Renderer;
        public Color TargetColor;
        public Math.EEasingType Easing;
        public float Duration;

        private Color m_startColor;
        private float m_timer;

        public FsmEvent FinishEvent;

        public override void Reset()
        {
            base.Reset();
            Renderer = null;
            TargetColor = Color.white;
            Easing = Math.EEasingType.Linear;
            Duration = 1;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            m_startColor = Renderer.color;
            m_timer = 0;
        }

        public override void OnUpdate()
        {
            base.OnUpdate();
            m_timer += Time.deltaTime;
            // Eased progress from 0 to 1 is computed from the elapsed time. Color.Lerp clamps its
            // factor, so a frame that overshoots Duration still lands on TargetColor.
            var col = Math.Ease(Easing, m_timer, 0, 1, Duration, true);
            Renderer.color = Color.Lerp(m_startColor, TargetColor, col);
            if (m_timer >= Duration)
            {
                Finish();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            // The event is sent from OnExit, so it fires whenever the state is left, not only
            // after the tween completes.
            if (FinishEvent != null)
            {
                Event(FinishEvent);
            }
        }
    }
}
