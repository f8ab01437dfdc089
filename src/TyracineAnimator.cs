/*
 * Drives the Tyracine boss's Spine body animations from the controller's current step and reacts
 * to weapon hits and animation events with one-shot hit reactions and effect objects. Run watches
 * the controller's CurrentStep and, when it changes, replays the step animation through
 * PlayAppropriateAnimationImpl, which builds clip names from the controller's BumpCount. Hit and
 * spit reactions each raise BlockingAnimationCount, and onAnimationEndEventHandler lowers it once
 * per matching clip end. A death despawn plays a queued chain of effect clips and calls EndDespawn
 * only when the last one completes.
 */
using HutongGames.PlayMaker;
using static Pankapu.Helper.Math;
using Spine;
using UnityEngine;

namespace Pankapu
{
    public class TyracineAnimator : ActorAnimator
    {
        public Spine.Unity.SkeletonAnimation Body;
        public TyracineController Controller;

        public GameObject BumpSmoke;
        public GameObject GelathSpat;
        public Spine.Unity.SkeletonAnimation DeathFX;

        /// <summary>
        /// Last step that an animation was chosen for; Run compares it with the controller's step
        /// to notice a change.
        /// </summary>
        private TyracineController.EStep m_currentStep;
        /// <summary>
        /// Counts PlayAppropriateAnimationImpl calls within the current step: it is reset to 0 on a
        /// step change and incremented after each call, so Dizzy can tell its first play from later
        /// ones.
        /// </summary>
        private int m_currentStepLoop;
        /// <summary>
        /// Hit clips started on the body that still owe one BlockingAnimationCount decrement when
        /// they end.
        /// </summary>
        private int m_hitCount;
        /// <summary>
        /// Same as m_hitCount, but for hits on the Slap.
        /// </summary>
        private int m_staticHitCount;

        private const string ANIMATION_NAME_SLEEP = "OK_Sleep";
        private const string ANIMATION_NAME_HIT_01 = "OK_Hit_1";
        private const string ANIMATION_NAME_HIT_02 = "OK_Hit_2";
        private const string ANIMATION_NAME_HIT_03 = "OK_Hit_3";
        private const string ANIMATION_NAME_STATIC_HIT_01 = "OK_Static_Hit_1";
        private const string ANIMATION_NAME_STATIC_HIT_02 = "OK_Static_Hit_2";
        private const string ANIMATION_NAME_STATIC_HIT_03 = "OK_Static_Hit_3";
        private const string ANIMATION_NAME_SPIT_GELATH_PREFIX = "OK_Spit_gelaths_";
        private const string ANIMATION_NAME_SPIT_GELATH_01 = "OK_Spit_gelaths_1";
        private const string ANIMATION_NAME_SPIT_GELATH_02 = "OK_Spit_gelaths_2";
        private const string ANIMATION_NAME_SPIT_GELATH_03 = "OK_Spit_gelaths_3";

        private const string EVENT_NAME_BUMP = "Bump";
        private const string EVENT_NAME_DEATH_SMOKE = "DeathSmoke";
        private const string EVENT_NAME_SPIT_GELATHS = "SpitGelaths";

        /// <summary>
        /// These arrays are indexed with BumpCount - 1, so the lookups need a BumpCount of 1 to 3;
        /// for example a BumpCount of 2 picks the "_2" clip.
        /// </summary>
        private string[] m_animationNamesHit = { ANIMATION_NAME_HIT_01, ANIMATION_NAME_HIT_02, ANIMATION_NAME_HIT_03 };
        private string[] m_animationNamesStaticHit = { ANIMATION_NAME_STATIC_HIT_01, ANIMATION_NAME_STATIC_HIT_02, ANIMATION_NAME_STATIC_HIT_03 };
        private string[] m_animationNamesSpitGelath = { ANIMATION_NAME_SPIT_GELATH_01, ANIMATION_NAME_SPIT_GELATH_02, ANIMATION_NAME_SPIT_GELATH_03 };

        protected override void initializeVars() { }

        protected override void Awake()
        {
            base.Awake();
            // The base animator plays clips on Skeleton, so this points it at the Body skeleton.
            Skeleton = Body;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Body = null;
            Controller = null;
            BumpSmoke = null;
            GelathSpat = null;
            DeathFX = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Subscribed at Display priority and removed with the same arguments in OnDisable, so
            // the handler only runs while the component is enabled.
            EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, OnWeaponHitEventHandler);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Display, OnWeaponHitEventHandler);
        }

        public override void Run()
        {
            base.Run();

            // Step changes are ignored until the actor is spawning or has spawned.
            if (Actor.HasSpawned || Actor.IsSpawning)
            {
                if (m_currentStep != Controller.CurrentStep)
                {
                    // Resetting the loop counter makes a fresh Dizzy step start with its
                    // transition clip instead of the stunned loop.
                    m_currentStepLoop = 0;
                    PlayAppropriateAnimation();
                }
            }
        }

        protected override void PlayAppropriateAnimationImpl()
        {
            // Records the step here so Run stops seeing it as changed.
            m_currentStep = Controller.CurrentStep;

            switch (Controller.CurrentStep)
            {
                case TyracineController.EStep.Startup:
                    PlayAnimation(ANIMATION_NAME_SLEEP);
                    break;
                case TyracineController.EStep.Idle:
                    // BumpCount is clamped to at least 1, so before the first bump (0) the idle
                    // clip is "OK_Static_1".
                    var bumpCount = Controller.BumpCount < 1 ? 1 : Controller.BumpCount;
                    PlayAnimation("OK_Static_" + bumpCount);
                    break;
                case TyracineController.EStep.Dizzy:
                    // The first play in the Dizzy step uses the static-to-stun transition; later
                    // plays in the same step use the stunned loop.
                    if (m_currentStepLoop == 0)
                    {
                        var bumpCount2 = Controller.BumpCount < 1 ? 1 : Controller.BumpCount;
                        PlayAnimation("OK_Static to Stun_" + bumpCount2, false);
                    }
                    else
                    {
                        var bumpCount2 = Controller.BumpCount < 1 ? 1 : Controller.BumpCount;
                        PlayAnimation("OK_Stunned loop_" + bumpCount2, false);
                    }
                    break;
                case TyracineController.EStep.Bump:
                    // BumpCount is raised by the clip's own "Bump" event, so the name uses the
                    // next value: at BumpCount 0 it plays "OK_Stun to Static_1", during which the
                    // count becomes 1.
                    PlayAnimation("OK_Stun to Static_" + (Controller.BumpCount + 1));
                    break;
            }

            m_currentStepLoop++;
        }

        protected override void despawnStartImpl(DespawnStartEvent e)
        {
            // Only the death despawn gets the effect sequence; other despawn IDs do nothing here.
            if (e.DespawnID.Equals(DESPAWN_ID_DEATH))
            {
                DeathFX.gameObject.SetActive(true);
                // The five effect clips are queued one after another on track 0 with no delay,
                // none of them looping.
                DeathFX.state.SetAnimation(0, "Tyracine_00_start", false);
                DeathFX.state.AddAnimation(0, "Tyracine_01_prepop", false, 0);
                DeathFX.state.AddAnimation(0, "Tyracine_02_pop", false, 0);
                DeathFX.state.AddAnimation(0, "Tyracine_03_loop", false, 0);
                DeathFX.state.AddAnimation(0, "Tyracine_04_dissolve", false, 0);
                // Complete fires for each queued entry, so the handler filters for the last clip's
                // name.
                DeathFX.state.Complete += onDeathFXAnimationCompleteEventHandler;

                GamePadManager.Singleton.SetVibration(1f, 1f, 6f);
                GameManager.Singleton.MainCamera.ShakeShakeShake(new Vector2(0f, 0f), 6.5f, true, new Vector2(.3f, .3f), EEasingType.Linear);

                TweenTint(new Color(1f, 1f, 1f, 0f), Color.white, 2.5f, EEasingType.Linear, 3f, true, EEasingType.Linear, 1f);

                BlockingAnimationCount++;
                PlayAnimation("OK_Stun to Death");
            }
        }

        private void onDeathFXAnimationCompleteEventHandler(TrackEntry trackEntry)
        {
            // Earlier clips in the chain also complete; only the dissolve ends the despawn and
            // removes the handler so it runs once.
            if (trackEntry.Animation.Name == "Tyracine_04_dissolve")
            {
                DeathFX.state.Complete -= onDeathFXAnimationCompleteEventHandler;
                Actor.EndDespawn();
            }
        }

        public void PlaySpitGelath()
        {
            BlockingAnimationCount++;
            // Called for a spit; the matching decrement comes from the spit clips' end in
            // onAnimationEndEventHandler, which has no counter guard.
            PlayAnimation(m_animationNamesSpitGelath[Controller.BumpCount - 1]);
        }

        private void OnWeaponHitEventHandler(PankapuEventArgs args)
        {
            var weaponHitEvent = args.Event as WeaponHitEvent;

            // IsBlocked is the flag the controller's WeaponHit handler sets while the boss is
            // invulnerable, so blocked hits get no reaction here.
            if (!weaponHitEvent.IsBlocked)
            {
                if (weaponHitEvent.Target == Controller.Slap)
                {
                    // A Slap hit plays no reaction while a spit clip is current, so the spit runs
                    // on and no blocking count is added.
                    if (!CurrentTrackEntry.Animation.Name.StartsWith(ANIMATION_NAME_SPIT_GELATH_PREFIX))
                    {
                        BlockingAnimationCount++;
                        m_staticHitCount++;

                        PlayAnimation(m_animationNamesStaticHit[Controller.BumpCount - 1]);
                    }
                }
                else if (weaponHitEvent.Target == Actor)
                {
                    // Each hit on the body raises both the blocking count and m_hitCount so the
                    // clip's end can undo exactly one of each.
                    BlockingAnimationCount++;
                    m_hitCount++;

                    PlayAnimation(m_animationNamesHit[Controller.BumpCount - 1]);
                }
            }
        }

        protected override void onAnimationEndEventHandler(TrackEntry trackEntry)
        {
            base.onAnimationEndEventHandler(trackEntry);

            var name = trackEntry.Animation.name;

            if (name == ANIMATION_NAME_HIT_01 || name == ANIMATION_NAME_HIT_02 || name == ANIMATION_NAME_HIT_03)
            {
                // The counter guard means a hit clip that ends without a pending increment leaves
                // BlockingAnimationCount unchanged.
                if (m_hitCount > 0)
                {
                    m_hitCount--;
                    BlockingAnimationCount--;
                }
            }
            else if (name == ANIMATION_NAME_STATIC_HIT_01 || name == ANIMATION_NAME_STATIC_HIT_02 || name == ANIMATION_NAME_STATIC_HIT_03)
            {
                if (m_staticHitCount > 0)
                {
                    m_staticHitCount--;
                    BlockingAnimationCount--;
                }
            }
            else if (name == ANIMATION_NAME_SPIT_GELATH_01 || name == ANIMATION_NAME_SPIT_GELATH_02 || name == ANIMATION_NAME_SPIT_GELATH_03)
            {
                BlockingAnimationCount--;
            }
        }

        protected override void onAnimationEvent(TrackEntry trackEntry, Spine.Event e)
        {
            base.onAnimationEvent(trackEntry, e);

            // Both the bump and death-smoke events show the same smoke object; the spit event
            // shows the spat object.
            if (e.Data.Name == EVENT_NAME_BUMP || e.Data.Name == EVENT_NAME_DEATH_SMOKE)
            {
                BumpSmoke.SetActive(true);
            }
            else if (e.Data.name == EVENT_NAME_SPIT_GELATHS)
            {
                GelathSpat.SetActive(true);
            }
        }
    }
}
