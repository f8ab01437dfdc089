/*
 * Animates a lava column that pours and drains on sequencer cues and can be frozen by one weapon
 * projectile or a charged weapon zone. Enable and disable events from the sequencer start a pour
 * (fadeIn) or a drain (fadeOut). Run advances their progress values at FallSpeed / Height per
 * second, and updatePosition turns those values into the size and position of the body, the top
 * and bottom caps, the lethal zone and the mirrored negative copies. LethalZone.enabled doubles as
 * the flowing flag checked by both fades. A freeze pauses all progress for FrozenDuration, shaking
 * during its last ShakeDuration seconds; if the sequence was enabled when frozen and is disabled
 * at thaw, the drain starts then.
 */
using Pankapu.Helper;
using UnityEngine;

namespace Pankapu {
    [ExecuteInEditMode]
    public class LavaFall : SequencerItem {
        public LethalZone LethalZone;
        public Transform LethalZoneTransform;
        [Header("Body")]
        public Transform    Body;
        public MeshRenderer BodyRenderer;
        public float        BodyOffsetAtTop;            // If the fadeout is at its peak
        public float        BodyOffsetAtBottom;         // If the fadein is at its peak
        public Vector2      BaseBodyTextureScale;

        public Transform    BodyTop;
        public MeshRenderer BodyTopRenderer;
        public Vector3      BodyTopOffset;
        public Transform    BodyTopParticleTransform;
        public ParticleSystem   BodyTopParticleEmitter;

        public Transform    BodyBottom;
        public MeshRenderer BodyBottomRenderer;

        public Transform    Bottom;

        [Header("Negative")]
        public GameObject   Negative;
        public Transform    NegativeBody;
        public MeshRenderer NegativeBodyRenderer;
        public Transform    NegativeBodyTop;
        public MeshRenderer NegativeBodyTopRenderer;
        public Transform    NegativeBodyBottom;
        public MeshRenderer NegativeBodyBottomRenderer;
        public Transform    NegativeSplash;

        [Header("Splash")]
        public GameObjectGeneratorV2        SplashGenerator;
        public Vector3                      SplashGeneratorOffset;

        [Header("Particles")]
        public ParticleSystem               ParticleEmitter;

        [Header("Sound")]
        public FMODUnity.StudioEventEmitter LoopEmitter;

        public float Height                 = 5.0f;
        /// <summary>
        /// Progress advances by FallSpeed / Height per second, so a full pour or drain lasts Height
        /// / FallSpeed seconds: 5 / 8 = 0.625 s with the defaults.
        /// </summary>
        public float FallSpeed              = 8.0f;
        [Range(0.0f, 1.0f)]
        public float FadeInProgress         = 1.0f;
        [Range(0.0f, 1.0f)]
        public float FadeOutProgress        = 1.0f;
        public float FrozenDuration         = 5.0f;

        public Vector2      BodyTextureOffsetSpeed  = new Vector2(-0.1f, 1.0f);
        public float        BodyTopMaxScale         = 0.5f;
        public float        BodyBottomMaxScale      = 0.5f;
        public float        TopOffset               = -0.4f;
        public float        BottomOffset            =  0.4f;

        [Header("Shake")]
        public float        ShakeDuration           = 0.5f;
        public Vector2      ShakeAmount             = new Vector2(0.05f, 0.05f);

        /// <summary>
        /// Emission rate set by the pre-enable warning; fadeOut puts back m_normalRate.
        /// </summary>
        public float WarningRate            = 20.0f;

        /// <summary>
        /// Emission rate read from the particle system in Awake.
        /// </summary>
        float               m_normalRate;
        /// <summary>
        /// Scroll offset shared by the body and negative body materials, accumulated each frame in
        /// Run.
        /// </summary>
        Vector2             m_bodyTextureOffset;
        bool                m_fadeInEnabled;
        bool                m_fadeOutEnabled;
        bool                m_frozen;
        float               m_frozenTimer;
        /// <summary>
        /// Sequence state captured at freeze time, compared with the current state on thaw to start
        /// a drain that was skipped while frozen.
        /// </summary>
        bool                m_frozenSequenceEnabled;

        bool                m_isShaking;
        float               m_isShakingTimer;
        /// <summary>
        /// Centre of the shake jitter, restored by stopShake.
        /// </summary>
        Vector3             m_shakeStartPosition;


        public override bool IsGenerator { get { return false; } }
        
        protected override void Awake() {
            base.Awake();
            WarningBeforeEnableStart += onEnabledWarningEventHandler;
            var main = ParticleEmitter.main;
            // Only the constant start speed is read. Example: Height 5 and speed 10 give 5 / 10 /
            // 2 + 1 = 1.25 s.
            main.startLifetime = Mathf.Abs(Height / main.startSpeed.constant) / 2.0f + 1.0f;
            m_normalRate = ParticleEmitter.emission.rateOverTime.constant;

            SplashGenerator.CacheTransform();
            var _localPosition = SplashGenerator.LocalPosition;
            _localPosition.y = -Height;
            // Puts the splash at the foot of the column, Height below the origin, plus the
            // configured offset.
            SplashGenerator.LocalPosition = _localPosition + SplashGeneratorOffset;

            NegativeSplash.position = SplashGenerator.Position;

            // Lays out the column from the serialized progress values before any sequencer event
            // arrives.
            updatePosition();
            EnabledFromSequence += onEnabledFromSequence;
            DisabledFromSequence += onDisabledFromSequence;

        }

        /// <summary>
        /// Raises the particle rate ahead of a pour, except while frozen.
        /// </summary>
        void onEnabledWarningEventHandler(SequencerItem source, EnabledEventArgs args) {
            if(m_frozen) {
                return;
            }
            var _emission = ParticleEmitter.emission;
            _emission.rateOverTime = WarningRate;
        }

        void onDisabledFromSequence(SequencerItem source, DisabledEventArgs args) {
            if(m_frozen) {
                return;
            }
            // Skipped while frozen; Run starts the drain on thaw if the sequence was turned off in
            // the meantime.
            fadeOut(args.TimeElapsed);
        }

        void fadeOut(float timeElapsed) {
            // LethalZone.enabled serves as the "is flowing" flag here. A drain only starts from a
            // flowing or pouring state, never over a running drain or while frozen.
            if(m_fadeOutEnabled || m_frozen || !LethalZone.enabled) {
                return;
            }
            var _emission = ParticleEmitter.emission;

            // Undoes the WarningRate raise.
            _emission.rateOverTime = m_normalRate;
            _emission.enabled = true;
            var _topEmission = BodyTopParticleEmitter.emission;
            _topEmission.enabled = true;
            
            m_fadeInEnabled = false;
            // A drain overrides an unfinished pour by treating the pour as complete, so the lower
            // end jumps to the floor.
            FadeInProgress = 1.0f;

            m_fadeOutEnabled = true;
            // Catches up on time already spent: 0.25 s elapsed with FallSpeed 8 and Height 5
            // starts at 0.4.
            FadeOutProgress = timeElapsed * (FallSpeed / Height);
        }

        void onEnabledFromSequence(SequencerItem source, EnabledEventArgs args) {
            fadeIn(args.TimeElapsed);
        }

        void fadeIn(float timeElapsed) {
            // No pour over a running pour or drain, while frozen, or while the column is already
            // flowing.
            if(m_fadeInEnabled || m_fadeOutEnabled || m_frozen || LethalZone.enabled) {
                return;
            }

            var _emission = ParticleEmitter.emission;
            // Idle particles stop; Run keeps them off until both progress values are back at 1.
            _emission.enabled = false;
            LoopEmitter.Play();

            m_fadeOutEnabled = false;
            FadeOutProgress = 0.0f;

            // Enabled at once, but updatePosition sizes the zone with the body, which starts at
            // zero length.
            LethalZone.enabled = true;

            m_fadeInEnabled = true;
            // Same catch-up as fadeOut.
            FadeInProgress = timeElapsed * (FallSpeed / Height);
        }

        void OnTriggerEnter2D(Collider2D collider) {
            if(!triggerEnterEnabled) {
                return;
            }
            WeaponCollider _weaponCollider = null;
            // Because && binds tighter than ||, a freeze needs no current freeze plus either an
            // actor-hitting weapon with that projectile ID or a FaithChargedWeaponZone on the
            // collider.
            if(!m_frozen && (ColliderUtils.TryGetWeaponCollider(collider, WeaponCollider.EHitType.HitActor, out _weaponCollider) && _weaponCollider.Weapon.WeaponID == EWeaponID.FaithSpecialGroundWeaponProjectile
                || collider.GetComponent<FaithChargedWeaponZone>())) {
                m_frozen = true;
                m_frozenTimer = 0.0f;
                m_frozenSequenceEnabled = IsSequenceEnabled;

                // The negative splash is shown only if the real splash was running.
                NegativeSplash.gameObject.SetActive(SplashGenerator.enabled);
                SplashGenerator.enabled = false;

                if(_weaponCollider) {
                    // Only a weapon collider is told it hit an obstacle; the zone path leaves
                    // _weaponCollider null.
                    _weaponCollider.Weapon.Hit(EWeaponHitType.Obstacle, this, null, null, null, gameObject);
                }
                Negative.SetActive(true);
                LethalZone.enabled = false ;
                LoopEmitter.Stop();
            }
        }

        /// <summary>
        /// Order per frame: shake, then freeze timing, then fade progress and texture scrolling,
        /// which all wait while frozen.
        /// </summary>
        public override void Run() {
            base.Run();
            if(m_isShaking) {
                m_isShakingTimer += Time.deltaTime;
                if(m_isShakingTimer > ShakeDuration) {
                    stopShake();
                }
                else {
                    var _rand = Random.insideUnitCircle;
                    var _newPosition = m_shakeStartPosition;
                    // Jitters around the start position by up to ShakeAmount on each axis.
                    _newPosition.x += _rand.x * ShakeAmount.x;
                    _newPosition.y += _rand.y * ShakeAmount.y;
                    Position = _newPosition;
                }
            }
            if(m_frozen) {
                m_frozenTimer += Time.deltaTime;
                // Shaking starts ShakeDuration before the thaw: 5 - 0.5 = 4.5 s into the freeze
                // with the defaults.
                if(m_frozenTimer > FrozenDuration - ShakeDuration && !m_isShaking) {
                    m_isShaking = true;
                    m_isShakingTimer = 0.0f;
                    m_shakeStartPosition = Position;
                }
                if(m_frozenTimer > FrozenDuration) {
                    stopShake();
                    m_frozen = false;
                    Negative.SetActive(false);
                    // Turns the lethal zone back on regardless of where the fades stood.
                    LethalZone.enabled = true;
                    SplashGenerator.enabled = FadeInProgress == 1.0f && FadeOutProgress < 1.0f;
                    LoopEmitter.Play();
                    if(!IsSequenceEnabled && m_frozenSequenceEnabled) {
                        // The drain starts from the current frame, with no catch-up time.
                        fadeOut(0.0f);
                    }
                }
            }
            if(!m_frozen) {
                if(m_fadeInEnabled) {
                    FadeInProgress += Time.deltaTime * (FallSpeed / Height);
                    // Clamped so a large frame step cannot overshoot the bottom.
                    FadeInProgress = Mathf.Min(1.0f, FadeInProgress);
                    updatePosition();

                    // Ends the pour on the frame the progress reaches 1.
                    m_fadeInEnabled = FadeInProgress < 1.0f;
                }
                // The splash runs only while the lava fully reaches the floor and the drain's tail
                // has not yet landed.
                SplashGenerator.enabled = FadeInProgress == 1.0f && FadeOutProgress < 1.0f;
                var _emission = ParticleEmitter.emission;
                // Ambient particles play only in the idle state, with both progress values at 1.
                _emission.enabled = FadeInProgress == 1.0f && FadeOutProgress == 1.0f;

                if(m_fadeOutEnabled) {
                    FadeOutProgress += Time.deltaTime * (FallSpeed / Height);
                    FadeOutProgress = Mathf.Min(1.0f, FadeOutProgress);
                    updatePosition();

                    m_fadeOutEnabled = FadeOutProgress < 1.0f;
                    // The column stays lethal until the drain completes.
                    LethalZone.enabled = m_fadeOutEnabled;
                    if(!m_fadeOutEnabled) {
                        LoopEmitter.Stop();
                        var _topEmission = BodyTopParticleEmitter.emission;
                        _topEmission.enabled = false;
                    }
                }
                

                // The x offset scrolls at a constant rate. While pouring, adding the negated y
                // sets the y offset to 0; otherwise y scrolls at the configured speed.
                m_bodyTextureOffset += new Vector2(Time.deltaTime * BodyTextureOffsetSpeed.x * BaseBodyTextureScale.x, m_fadeInEnabled ? -m_bodyTextureOffset.y : Time.deltaTime * BodyTextureOffsetSpeed.y * BaseBodyTextureScale.y);
                BodyRenderer.material.SetTextureOffset("_MainTex", m_bodyTextureOffset);
                NegativeBodyRenderer.material.SetTextureOffset("_MainTex", m_bodyTextureOffset);
            }
        }

        void stopShake() {
            m_isShaking = false;
            Position = m_shakeStartPosition;
        }

        void updatePosition() {
            // The top cap follows FadeOutProgress through three ranges. It grows at the top, then
            // slides down at full size, then shrinks into the floor. Example: Height 5, max scale
            // 0.5 and progress 0.5 give 0.5 - 2.75 = -2.25, which is the middle range, so the cap
            // sits centred at -2.5.
            var _topScale = BodyTopMaxScale - FadeOutProgress * (Height + BodyTopMaxScale);
            if(_topScale > 0) {
                // Scale grows from 0 to the max as _topScale falls from the max to 0, with the
                // cap's upper edge held at the origin.
                var _finalScale = -(_topScale - BodyTopMaxScale);
                NegativeBodyTop.localPosition = BodyTop.localPosition = new Vector3(BodyTop.localPosition.x, -_finalScale * 0.5f, BodyTop.localPosition.z) + BodyTopOffset;
                BodyTopParticleTransform.localPosition = new Vector3(BodyTopParticleTransform.localPosition.x, -_finalScale * 0.5f, BodyTopParticleTransform.localPosition.z);
                NegativeBodyTop.localScale = BodyTop.localScale = new Vector3(BodyTop.localScale.x, _finalScale, BodyTop.localScale.z);
                BodyTopRenderer.material.SetTextureOffset("_MainTex", Vector2.zero);
                NegativeBodyTopRenderer.material.SetTextureOffset("_MainTex", Vector2.zero);
            }
            else if(_topScale - BodyTopMaxScale < -Height) {
                var _overTopScale = -Height - BodyTopMaxScale - (_topScale - BodyTopMaxScale);
                
                NegativeBodyTop.localPosition = BodyTop.localPosition = new Vector3(BodyTop.localPosition.x, -Height - _overTopScale * 0.5f, BodyTop.localPosition.z) + BodyTopOffset;
                BodyTopParticleTransform.localPosition = new Vector3(BodyTop.localPosition.x, -Height - _overTopScale * 0.5f, BodyTop.localPosition.z);
                NegativeBodyTop.localScale = BodyTop.localScale = new Vector3(BodyTop.localScale.x, -_overTopScale, BodyTop.localScale.z);
                // Shifts the texture so the visible part stays in place as the cap shortens: half
                // the cap left gives an offset of 0.5.
                var _textureOffset = new Vector2(0, 1.0f + _overTopScale / BodyTopMaxScale);
                BodyTopRenderer.material.SetTextureOffset("_MainTex", _textureOffset);
                NegativeBodyTopRenderer.material.SetTextureOffset("_MainTex", _textureOffset);
            }
            else {
                NegativeBodyTop.localPosition = BodyTop.localPosition = new Vector3(BodyTop.localPosition.x, _topScale - BodyTopMaxScale * 0.5f, BodyTop.localPosition.z) + BodyTopOffset;
                BodyTopParticleTransform.localPosition = new Vector3(BodyTop.localPosition.x, _topScale - BodyTopMaxScale * 0.5f, BodyTop.localPosition.z);
                NegativeBodyTop.localScale = BodyTop.localScale = new Vector3(BodyTop.localScale.x, BodyTopMaxScale, BodyTop.localScale.z);
                BodyTopRenderer.material.SetTextureOffset("_MainTex", Vector2.zero);
                NegativeBodyTopRenderer.material.SetTextureOffset("_MainTex", Vector2.zero);
            }
            float _scale = 1.0f;
            // The texture's vertical scale is the fraction of the cap shown, so the pattern is
            // cropped rather than squashed.
            var _textureScale = new Vector2(_scale, BodyTop.localScale.y / BodyTopMaxScale);
            BodyTopRenderer.material.SetTextureScale("_MainTex", _textureScale);
            NegativeBodyTopRenderer.material.SetTextureScale("_MainTex", _textureScale);

            // Mirrors the top cap logic, driven by FadeInProgress for the pour's leading edge.
            var _bottomScale = BodyBottomMaxScale - FadeInProgress * (Height + BodyBottomMaxScale);
            if(_bottomScale > 0) {
                var _finalScale = -(_bottomScale - BodyBottomMaxScale);
                NegativeBodyBottom.localPosition = BodyBottom.localPosition = new Vector3(BodyBottom.localPosition.x, -_finalScale * 0.5f, BodyBottom.localPosition.z);
                NegativeBodyBottom.localScale = BodyBottom.localScale = new Vector3(BodyBottom.localScale.x, _finalScale, BodyBottom.localScale.z);
                BodyBottomRenderer.material.SetTextureOffset("_MainTex", Vector2.zero);
                NegativeBodyBottomRenderer.material.SetTextureOffset("_MainTex", Vector2.zero);
            }
            else if(_bottomScale - BodyBottomMaxScale < -Height) {
                var _overBottomScale = -Height - BodyBottomMaxScale - (_bottomScale - BodyBottomMaxScale);

                NegativeBodyBottom.localPosition = BodyBottom.localPosition = new Vector3(BodyBottom.localPosition.x, -Height - _overBottomScale * 0.5f, BodyBottom.localPosition.z);
                NegativeBodyBottom.localScale = BodyBottom.localScale = new Vector3(BodyBottom.localScale.x, -_overBottomScale, BodyBottom.localScale.z);
                var _textureOffset = new Vector2(0, 1.0f + _overBottomScale / BodyBottomMaxScale);
                BodyBottomRenderer.material.SetTextureOffset("_MainTex", _textureOffset);
                NegativeBodyBottomRenderer.material.SetTextureOffset("_MainTex", _textureOffset);
            }
            else {
                NegativeBodyBottom.localPosition = BodyBottom.localPosition = new Vector3(BodyBottom.localPosition.x, _bottomScale - BodyBottomMaxScale * 0.5f, BodyBottom.localPosition.z);
                NegativeBodyBottom.localScale = BodyBottom.localScale = new Vector3(BodyBottom.localScale.x, BodyBottomMaxScale, BodyBottom.localScale.z);
                BodyBottomRenderer.material.SetTextureOffset("_MainTex", Vector2.zero);
                NegativeBodyBottomRenderer.material.SetTextureOffset("_MainTex", Vector2.zero);
            }

            _scale = 1.0f;
            _textureScale = new Vector2(_scale, BodyBottom.localScale.y / BodyBottomMaxScale);
            BodyBottomRenderer.material.SetTextureScale("_MainTex", _textureScale);
            NegativeBodyBottomRenderer.material.SetTextureScale("_MainTex", _textureScale);


            float _height = -FadeOutProgress * (Height + BodyTopMaxScale);
            // Upper end of the body, clamped into [-Height, 0].
            _height = Mathf.Max(-Height, Mathf.Min(0, _height + BodyOffsetAtTop));

            float _deltaHeight = BodyBottomMaxScale - FadeInProgress * (Height + BodyBottomMaxScale);
            // Lower end of the body, clamped the same way. Example: fully poured and not draining
            // with zero offsets gives an upper end of 0, a lower end of -5 and a length of 5.
            _deltaHeight = Mathf.Max(-Height, Mathf.Min(0, _deltaHeight + BodyOffsetAtBottom));

            float m_prevHeight = Body.localScale.y;
            // The negative body and the lethal zone always take the same length as the body.
            NegativeBody.localScale = Body.localScale = new Vector3(Body.localScale.x, _height - _deltaHeight, Body.localScale.z);
            LethalZoneTransform.localScale = new Vector3(LethalZoneTransform.localScale.x, _height - _deltaHeight, LethalZoneTransform.localScale.z);

            // Centres each piece between its upper and lower ends: -2.5 in the example above.
            NegativeBody.localPosition = LethalZoneTransform.localPosition = Body.localPosition = new Vector3(Body.localPosition.x, _height - (Body.localScale.y) * 0.5f, Body.localPosition.z);
            Bottom.localPosition = new Vector3(Bottom.localPosition.x, -Height, Bottom.localPosition.z);

            if(m_fadeInEnabled) {
                // While pouring, moves the stored offset by the body's growth in texture units.
                m_bodyTextureOffset.y -= (Body.localScale.y - m_prevHeight) * BaseBodyTextureScale.y;
            }
            // Tiles the texture at a fixed density per unit of length: a base of 1 over a length
            // of 5 repeats 5 times.
            var _bodyTextureScale = new Vector2(BaseBodyTextureScale.x, BaseBodyTextureScale.y * Body.localScale.y);
            BodyRenderer.material.SetTextureScale("_MainTex", _bodyTextureScale);
            NegativeBodyRenderer.material.SetTextureScale("_MainTex", _bodyTextureScale);
        }
    }

}
