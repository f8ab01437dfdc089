/*
 * Lets the player see behind foreground sprites while the main character or a listed Actor is in
 * the trigger. A circle centred on the first collider inside grows to CircleMaxRadius, shrinks
 * back to zero when the zone empties, and is sent to each sprite material as _Circle. Separately,
 * when WavyEnabled, a _WaveFactor alternates between MinFactor and 1: a linear tween, then a
 * random hold. The trigger callbacks keep the set of colliders inside, and IsEnabled starts the
 * circle tween on each change. LateRun advances both timers.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pankapu
{
    [RequireComponent(typeof(Collider2D))]
    public class HideForegroundZone : GameElement
    {
        public bool IncludePankapu = true;
        
    	public float HideDuration = 0.5f;

    	public float ShowDuration = 0.5f;

        public float CircleMaxRadius = 25.0f;
        [Range(0, 1)]
        public float CircleAlphaStart = 0.9f;
        public float CircleOpenDuration = 1.0f;
        public Pankapu.Helper.Math.EEasingType CircleOpenEasing = Helper.Math.EEasingType.CubicOut;
        public float CircleCloseDuration = 1.0f;
        public Pankapu.Helper.Math.EEasingType CircleCloseEasing = Helper.Math.EEasingType.CubicOut;

    	public bool WavyEnabled = true;

    	public Vector2 WaveSize = new Vector2(0.02f, 0.02f);

    	public float WaveSpeed = 5.0f;

    	public float WaveOffsetRatio = 100.0f;
    	
    	public float FactorZeroMinDuration = 1.0f;

    	public float FactorZeroMaxDuration = 2.0f;

    	public float FactorOneMinDuration = 1.0f;

    	public float FactorOneMaxDuration = 2.0f;

    	public float FactorTweenMinDuration = 1.0f;

    	public float FactorTweenMaxDuration = 2.0f;

    	public float MinFactor = 0.25f;

    	public float Factor { get; set; }

    	public Actor[] Actors;
    	
    	public SpriteRenderer[] Sprites;
        
        /// <summary>
        /// Colliders currently counted as inside, without duplicates. The first entry becomes the
        /// circle's target when the zone opens.
        /// </summary>
        private List<Collider2D> m_collidersInside = new List<Collider2D>();

    	private Transform m_circleTarget;
        private Vector2 m_circlePosition;
        private float m_circleSize;
        private bool m_circleTweenEnabled;
        private float m_circleTweenTimer;
        private float m_circleTweenStartValue;
        private float m_circleTweenModifier;
        private float m_circleTweenDuration;
        private Helper.Math.EEasingType m_circleTweenEasing;

    	private bool m_factorTweenEnabled;
    	private float m_factorTweenTimer;
    	private float m_factorTweenDuration;
    	private float m_factorTweenStartValue;
    	private float m_factorTweenTargetValue;

    	private bool m_factorWaitTimerEnabled;
    	private float m_factorWaitTimer;
    	private float m_factorWaitTimerDuration;

        private bool m_isEnabled;

    	protected override void Awake()
        {
            base.Awake();

    		// Random.Range with ints excludes the upper bound, so this picks 0 or 1 with even
    		// odds.
    		Factor = Random.Range(0, 2) == 0 ? MinFactor : 1.0f;

    		if (WavyEnabled)
    		{
    			for (int i = 0; i < Sprites.Length; i++)
    			{
    				Sprites[i].material.SetVector("_Wave", new Vector4(WaveSize.x, WaveSize.y, WaveSpeed, WaveOffsetRatio));
    				Sprites[i].material.SetFloat("_WaveFactor", Factor);
    			}
    			// The first phase is a tween toward the other end of the range from the starting
    			// factor.
    			enabledTweenTimer();
    		}
    	}

        public override bool HasLateRun
        {
            get { return true; }
        }

        public override void LateRun()
        {
            base.LateRun();

            // Tween de la taille du teaser
            if (m_circleTweenEnabled)
            {
                m_circleTweenTimer += Time.deltaTime;
                // The size moves from the start value by m_circleTweenModifier, so opening heads
                // for CircleMaxRadius and closing heads for zero.
                m_circleSize = Pankapu.Helper.Math.Ease(m_circleTweenEasing, m_circleTweenTimer, m_circleTweenStartValue, m_circleTweenModifier, m_circleTweenDuration, true);
                
                if (m_circleTweenTimer > m_circleTweenDuration)
                {
                    m_circleTweenEnabled = false;
                }
            }

    		// On update seulement si on a besoin
    		if (m_circleSize > 0)
    		{
    			// While the size is above zero, the centre follows the target's transform, so the
    			// circle moves with the character.
    			if (m_circleTarget != null)
    			{
    				m_circlePosition = m_circleTarget.position;
    			}
    			for (int i = 0; i < Sprites.Length; i++)
    			{
    				// z carries CircleAlphaStart times the size and w the size itself. Size 25
    				// with 0.9 gives 22.5 and 25.
    				Sprites[i].material.SetVector("_Circle", new Vector4(m_circlePosition.x, m_circlePosition.y, m_circleSize * CircleAlphaStart, m_circleSize));
    			}
    		}

    		// The factor phases alternate: a finished wait starts a tween, and a finished tween
    		// starts a wait. If WavyEnabled is false, neither flag is ever set and the factor
    		// never changes.
    		if (m_factorWaitTimerEnabled)
    		{
    			m_factorWaitTimer += Time.deltaTime;
    			if (m_factorWaitTimer > m_factorWaitTimerDuration)
    			{
    				enabledTweenTimer();
    			}
    		}
    		else if (m_factorTweenEnabled)
    		{
    			m_factorTweenTimer += Time.deltaTime;
    			// Lerp clamps t to 1, so once the timer passes the duration, Factor lands exactly
    			// on the target that the two phase helpers compare with 1.
    			Factor = Mathf.Lerp (m_factorTweenStartValue, m_factorTweenTargetValue, m_factorTweenTimer / m_factorTweenDuration);

    			for (int i = 0; i < Sprites.Length; i++)
    			{
    				Sprites[i].material.SetFloat("_WaveFactor", Factor);
    			}

    			if (m_factorTweenTimer > m_factorTweenDuration)
    			{
    				enabledWaitTimer();
    			}
    		}
        }

        /// <summary>
        /// Lorsqu'un objet entre dans la zone de déclenchement.
        /// </summary>
        /// <param name="collider">Collider.</param>
        void OnTriggerEnter2D(Collider2D collider)
        {
            if (triggerEnterEnabled)
            {
                Actor actor;

                // Only colliders that resolve to an Actor count. That actor must be the main
                // character (when IncludePankapu is set) or appear in Actors.
                if (Helper.ColliderUtils.TryGetPositionCollider<Actor>(collider, out actor))
                {
    				if ((IncludePankapu && actor.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter)) || System.Array.IndexOf(Actors, actor) != -1)
                    {
                        // The duplicate check keeps one entry per collider, so a single exit
                        // removes it.
                        if (!m_collidersInside.Contains(collider))
                        {
                            m_collidersInside.Add(collider);
                        }
                        IsEnabled = m_collidersInside.Count > 0;
                    }
                }
            }
        }
        
        /// <summary>
        /// Lorsqu'un objet sort de la zone de déclenchement.
        /// </summary>
        /// <param name="collider">Collider.</param>
        void OnTriggerExit2D(Collider2D collider)
        {
            if (triggerExitEnabled)
            {
                // Remove returns false for colliders that were never added, so unrelated exits
                // leave IsEnabled untouched.
                if (m_collidersInside.Remove(collider))
                {
                    IsEnabled = m_collidersInside.Count > 0;   
                }
            }
        }

        public bool IsEnabled
    	{
            get 
            {
                return m_isEnabled;
            }
            set 
    		{
                // The tween restarts only on a real change, and starts from the size reached so
                // far, so reversing mid-tween continues from the current radius.
                bool dirty = value != m_isEnabled;
                
                m_isEnabled = value;
                
                if (dirty)
                {
                    // On lance l'animation d'effet de cercle
                    m_circleTweenEnabled = true;
                    m_circleTweenTimer = 0;
                    m_circleTweenStartValue = m_circleSize;

                    // Setting true needs at least one collider in m_collidersInside, because the
                    // first entry becomes the circle target. The enter handler adds one before
                    // setting it.
                    if (value)
                    {
                        // On cible le premier objet dans la liste
                        m_circleTarget = m_collidersInside[0].transform;
    					// The new radius of the alpha circle effect
    					m_circleTweenModifier =  CircleMaxRadius - m_circleTweenStartValue;
    					// The used ease equation by the circler alpha efffect
    					m_circleTweenEasing = CircleOpenEasing;
    					// The duration of the alpha circle effect
    					m_circleTweenDuration =  CircleOpenDuration;
                    }
                    else
                    {
    					// The new radius of the alpha circle effect
                        m_circleTweenModifier = -m_circleTweenStartValue;
    					// The used ease equation by the circler alpha efffect
                        m_circleTweenEasing = CircleCloseEasing;
    					// The duration of the alpha circle effect
                        m_circleTweenDuration = CircleCloseDuration;
                    }
                }
            }
        }

    	private void enabledTweenTimer()
    	{
    		m_factorWaitTimerEnabled = false;
    		m_factorTweenEnabled = true;
    		m_factorTweenTimer = 0.0f;
    		m_factorTweenStartValue = Factor;
    		// The target is the opposite end: from 1 the factor goes to MinFactor, and from any
    		// other value it goes to 1.
    		m_factorTweenTargetValue = Factor != 1.0f ? 1.0f : MinFactor;
    		// Random.Range with floats includes both ends, so the duration falls within
    		// [FactorTweenMinDuration, FactorTweenMaxDuration].
    		m_factorTweenDuration = Random.Range(FactorTweenMinDuration, FactorTweenMaxDuration);
    	}

    	private void enabledWaitTimer()
    	{
    		m_factorTweenEnabled = false;
    		m_factorWaitTimerEnabled = true;
    		m_factorWaitTimer = 0.0f;
    		// The hold time depends on the end reached: the FactorZero range for any value other
    		// than 1, and the FactorOne range at 1.
    		m_factorWaitTimerDuration = Factor != 1.0f ? Random.Range(FactorZeroMinDuration, FactorZeroMaxDuration) : Random.Range(FactorOneMinDuration, FactorOneMaxDuration);
    	}
    }
}
