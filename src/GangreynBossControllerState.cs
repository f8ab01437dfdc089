/*
 * Plays a serialized list of actions in order and wraps back to the first after the last. Each
 * Action is a one-shot or timed step chosen by its EType. Its Run calls Start once, guarded by
 * HasStarted, then returns true while the step is still in progress. Ray and projectile steps
 * first glide the boss vertically to a fixed local height using an override movement and fire the
 * weapon from the movement-end callback; if the boss is already at that height, they fire at once.
 * Initialize must run before Run, so every action has its actor, animator and controller.
 */
using UnityEngine;

namespace Pankapu
{
    public class GangreynBossControllerState : MonoBehaviour
    {
        /// <summary>
        /// One scripted step. Its fields are set in serialized data, while Actor, Animator and
        /// Controller are filled in by the owning state's Initialize.
        /// </summary>
        [System.Serializable]
        public class Action
        {
            public enum EType
            {
                Wait,
                ActivateWind,
                DesactiveWind,
                BottomRay,
                TopRay,
                BottomTopRay,
                CrossRay,
                ActivatePlaforms,
                DesactivePlatform,
                ThrowProjectile,
                GenerateProjectilePlatforms,
                HideProjectilePlatforms,
                VerticalProjectile,
                VerticalProjectileClearHistory,
                RectRay,
                EnableFallingProjectile,
                DisableFallingProjectile,
                SetPlatformSpeed
            }

            public GangreynBoss Actor
            {
                get;
                set;
            }

            public GangreynBossAnimator Animator
            {
                get;
                set;
            }

            public GangreynBossController Controller
            {
                get;
                set;
            }

            public bool HasStarted
            {
                get;
                set;
            }

            public EType Type;
            /// <summary>
            /// Seconds for Wait and the two wind steps. EnableFallingProjectile reuses it as the
            /// throw interval and SetPlatformSpeed as the loop platform speed.
            /// </summary>
            public float Duration = 1;
            public float[] AttacksTimer;

            /// <summary>
            /// Time elapsed in the timed steps; reset in Start.
            /// </summary>
            float m_timer;
            /// <summary>
            /// True from the start of an override movement until its end callback runs; ray and
            /// projectile steps stay in progress while it is set.
            /// </summary>
            bool m_isMoving;
            /// <summary>
            /// Units per second for the vertical glide. Example: moving from y -3 to -5.5 covers
            /// 2.5 units and takes 0.5 s.
            /// </summary>
            const float m_movementSpeed = 5;
            /// <summary>
            /// Display position when lowering starts; the slide is measured from here, and the
            /// display is put back here at the end.
            /// </summary>
            Vector3 m_windInitialPosition;

            /// <summary>
            /// Optional spawn points; ray actions copy the assigned ones into the controller's
            /// SpawnAtPositions.
            /// </summary>
            public Transform SpawnPosition01;
            public Transform SpawnPosition02;
            public Transform SpawnPosition03;
            public Transform SpawnPosition04;

            /// <summary>
            /// Runs its body once per lap through the list. The state clears HasStarted when the
            /// action completes, so the next lap starts it again.
            /// </summary>
            public void Start()
            {
                if (HasStarted)
                {
                    return;
                }

                HasStarted = true;

                switch (Type)
                {
                    case EType.Wait:
                        m_timer = 0;
                        break;

                    // Collapses the collider to zero height with zero offset, so Run can grow it
                    // from nothing.
                    case EType.ActivateWind:
                        m_timer = 0;
                        Controller.Wind.SetActive(true);
                        Controller.WindCollider.size = new Vector2(Controller.InitialWindSize.x, 0);
                        Controller.WindCollider.offset = new Vector2(Controller.WindCollider.offset.x, 0);
                        Controller.WindDisplay.UpdateMesh();
                        break;

                    case EType.DesactiveWind:
                        m_timer = 0;
                        m_windInitialPosition = Controller.WindDisplay.Position;
                        break;

                    case EType.ActivatePlaforms:
                        Controller.PlatformSequencer.enabled = true;
                        break;

                    case EType.DesactivePlatform:
                        Controller.PlatformSequencer.enabled = false;
                        break;

                    // Each ray case compares y exactly against its target height. The glide offset
                    // is relative to the current position: from y -3 the goal is -2.5 and the time
                    // is 0.5 s. The handler fires the weapon when the glide ends.
                    case EType.BottomRay:
                        if (Controller.LocalPosition.y != -5.5f)
                        {
                            float bottomRayGoal = ((-5.5f) - Controller.LocalPosition.y);
                            float bottomRayTimer = Mathf.Abs(bottomRayGoal) / m_movementSpeed;
                            m_isMoving = true;
                            Controller.Behaviour.StartOverrideMovement(new Vector2(0, bottomRayGoal), bottomRayTimer, Pankapu.Helper.Math.EEasingType.CubicInOut);
                            Controller.Behaviour.OverrideMovementEnd += onBottomRayMovementEnded;
                        }
                        else
                        {
                            Actor.BottomRay.Use();
                        }
                        // Runs on both branches, so spawn positions are in place before the ray
                        // weapon deactivates.
                        setSpawnPositions();
                        break;

                    case EType.TopRay:

                        if (Controller.LocalPosition.y != -12.5f)
                        {
                            float topRayGoal = ((-12.5f) - Controller.LocalPosition.y);
                            float topRayTimer = Mathf.Abs(topRayGoal) / m_movementSpeed;
                            m_isMoving = true;
                            Controller.Behaviour.StartOverrideMovement(new Vector2(0, topRayGoal), topRayTimer, Pankapu.Helper.Math.EEasingType.CubicInOut);
                            Controller.Behaviour.OverrideMovementEnd += onTopRayMovementEnded;
                        }
                        else
                        {
                            Actor.TopRay.Use();
                        }
                        setSpawnPositions();
                        break;

                    case EType.BottomTopRay:

                        if (Controller.LocalPosition.y != -10)
                        {
                            float bottomTopRayGoal = ((-10) - Controller.LocalPosition.y);
                            float bottomTopRayTimer = Mathf.Abs(bottomTopRayGoal) / m_movementSpeed;
                            m_isMoving = true;
                            Controller.Behaviour.StartOverrideMovement(new Vector2(0, bottomTopRayGoal), bottomTopRayTimer, Pankapu.Helper.Math.EEasingType.CubicInOut);
                            Controller.Behaviour.OverrideMovementEnd += onBottomTopRayMovementEnded;
                        }
                        else
                        {
                            Actor.BottomTopRay.Use();
                        }
                        setSpawnPositions();
                        break;
                    case EType.CrossRay:

                        if (Controller.LocalPosition.y != -10.5f)
                        {
                            float crossRayGoal = ((-10.5f) - Controller.LocalPosition.y);
                            float crossRayTimer = Mathf.Abs(crossRayGoal) / m_movementSpeed;
                            m_isMoving = true;
                            Controller.Behaviour.StartOverrideMovement(new Vector2(0, crossRayGoal), crossRayTimer, Pankapu.Helper.Math.EEasingType.CubicInOut);
                            Controller.Behaviour.OverrideMovementEnd += onCrossRayMovementEnded;
                        }
                        else
                        {
                            Actor.CrossRay.Use();
                        }
                        setSpawnPositions();
                        break;

                    case EType.RectRay:

                        if (Controller.LocalPosition.y != -9.5f)
                        {
                            float rectRayGoal = ((-9.5f) - Controller.LocalPosition.y);

                            float rectRayTimer = Mathf.Abs(rectRayGoal) / m_movementSpeed;
                            m_isMoving = true;
                            Controller.Behaviour.StartOverrideMovement(new Vector2(0, rectRayGoal), rectRayTimer, Pankapu.Helper.Math.EEasingType.CubicInOut);
                            Controller.Behaviour.OverrideMovementEnd += onRectRayMovementEnded;
                        }
                        else
                        {
                            Actor.RectRay.Use();
                        }
                        setSpawnPositions();
                        break;

                    // Unlike the rays, this step records no spawn positions.
                    case EType.ThrowProjectile:

                        if (Controller.LocalPosition.y != -7.5f)
                        {
                            float projectileGoal = ((-7.5f) - Controller.LocalPosition.y);
                            float projectileTimer = Mathf.Abs(projectileGoal) / m_movementSpeed;
                            m_isMoving = true;
                            Controller.Behaviour.StartOverrideMovement(new Vector2(0, projectileGoal), projectileTimer, Pankapu.Helper.Math.EEasingType.CubicInOut);
                            Controller.Behaviour.OverrideMovementEnd += onThrowProjectileMovementEnded;
                        }
                        else
                        {
                            Actor.ProjectileThrower.Use();
                        }

                        break;

                    case EType.GenerateProjectilePlatforms:
                        for (int i = 0; i < Controller.ProjectilePlatforms.Length; i++)
                        {
                            Controller.ProjectilePlatforms[i].GeneratePlatform();
                        }
                        break;
                    // Only platforms still moving forward are reversed and marked to be destroyed
                    // at the end of their track; platforms already moving back are left alone.
                    case EType.HideProjectilePlatforms:
                        for (int i = 0; i < Controller.ProjectilePlatforms.Length; i++)
                        {
                            FollowingTrackPlatform platform = Controller.ProjectilePlatforms[i].GetComponentInChildren<FollowingTrackPlatform>();
                            if (platform)
                            {
                                if (platform.Follower.GoForward)
                                {
                                    platform.Follower.Reverse();
                                    platform.DestroyAtEnd = true;
                                }
                            }
                        }
                        break;
                    // Chooses two projectile platform indices: one of 4 or 5, and one low index
                    // from 0 up to maxii. Choices already in the history are avoided where
                    // possible. ProjectilePlatforms must therefore hold at least six generators.
                    case EType.VerticalProjectile:

                        int randi = 5;
                        int randii;
                        int maxii = 3;
                        // Once either 4 or 5 has been used, the other one is taken. Example: with
                        // 4 in the history, randi becomes 5. Otherwise Random.Range on ints
                        // excludes the upper bound, giving 4 or 5.
                        if (Actor.VerticalRay.IndexHistory.Contains(4) || Actor.VerticalRay.IndexHistory.Contains(5))
                        {
                            randi = Actor.VerticalRay.IndexHistory.Contains(4) ? 5 : 4;
                        }
                        else
                        {
                            randi = UnityEngine.Random.Range(4, 6);
                        }

                        // Once a high index has been used, the low range shrinks: to 0 through 2
                        // when 3 is not in the history, and to 0 through 1 when it is. With an
                        // empty history, the range is 0 through 3.
                        if (Actor.VerticalRay.IndexHistory.Contains(4) || Actor.VerticalRay.IndexHistory.Contains(5))
                        {
                            if (!Actor.VerticalRay.IndexHistory.Contains(maxii))
                            {
                                maxii = 2;
                            }
                            else
                            {
                                maxii = 1;
                            }
                        }

                        // Tries up to 21 draws for an index not in the history. If every draw is
                        // taken, the last one is used anyway.
                        int nb = 0;
                        do
                        {
                            randii = UnityEngine.Random.Range(0, maxii + 1);
                            if (!Actor.VerticalRay.IndexHistory.Contains(randii))
                            {
                                break;
                            }
                        }
                        while (nb++ < 20);

                        Actor.VerticalRay.IndexHistory.Add(randii);
                        Actor.VerticalRay.IndexHistory.Add(randi);

                        // The weapon aims at exactly the two chosen platforms.
                        Actor.VerticalRay.TargetPositions.Clear();
                        Actor.VerticalRay.TargetPositions.Add(Controller.ProjectilePlatforms[randii].transform);
                        Actor.VerticalRay.TargetPositions.Add(Controller.ProjectilePlatforms[randi].transform);

                        if (Controller.LocalPosition.y != -7.5f)
                        {
                            float verticalProjectileGoal = ((-7.5f) - Controller.LocalPosition.y);
                            float verticalProjectileTimer = Mathf.Abs(verticalProjectileGoal) / m_movementSpeed;
                            m_isMoving = true;

                            // This glide uses exponential-out easing, where the other glides use
                            // cubic-in-out.
                            Controller.Behaviour.StartOverrideMovement(new Vector2(0, verticalProjectileGoal), verticalProjectileTimer, Pankapu.Helper.Math.EEasingType.ExponentialOut);
                            Controller.Behaviour.OverrideMovementEnd += onVerticalRayMovementEnded;
                        }
                        else
                        {
                            Actor.VerticalRay.Weapon.Use();
                        }
                        break;

                    // Empties the history, so later vertical projectiles can pick from the full
                    // index ranges again.
                    case EType.VerticalProjectileClearHistory:
                        Actor.VerticalRay.IndexHistory.Clear();
                        break;

                    case EType.EnableFallingProjectile:
                        Controller.EnableFallingProjectile(Duration);
                        break;
                    case EType.DisableFallingProjectile:
                        Controller.DisableFallingProjectile();
                        break;
                    case EType.SetPlatformSpeed:
                        for (int i = 0; i < Controller.LoopPlatforms.Length; i++)
                        {
                            Controller.LoopPlatforms[i].PlatformSpeed = Duration;
                        }
                        break;
                }
            }

            /// <summary>
            /// Replaces the controller's list with the assigned spawn points, in order 01 to 04;
            /// unassigned ones are skipped.
            /// </summary>
            void setSpawnPositions()
            {
                Controller.SpawnAtPositions.Clear();
                if (SpawnPosition01)
                {
                    Controller.SpawnAtPositions.Add(SpawnPosition01);
                }
                if (SpawnPosition02)
                {
                    Controller.SpawnAtPositions.Add(SpawnPosition02);
                }
                if (SpawnPosition03)
                {
                    Controller.SpawnAtPositions.Add(SpawnPosition03);
                }
                if (SpawnPosition04)
                {
                    Controller.SpawnAtPositions.Add(SpawnPosition04);
                }
            }

            /// <summary>
            /// Each end handler removes itself, so later movements started by other steps do not
            /// fire this weapon again. It also clears m_isMoving, so Run finishes once the weapon
            /// stops attacking.
            /// </summary>
            void onBottomRayMovementEnded(object sender, System.EventArgs e)
            {
                m_isMoving = false;
                Controller.Behaviour.OverrideMovementEnd -= onBottomRayMovementEnded;
                Actor.BottomRay.Use();
            }
            void onTopRayMovementEnded(object sender, System.EventArgs e)
            {
                m_isMoving = false;
                Controller.Behaviour.OverrideMovementEnd -= onTopRayMovementEnded;
                Actor.TopRay.Use();
            }

            void onBottomTopRayMovementEnded(object sender, System.EventArgs e)
            {
                m_isMoving = false;
                Controller.Behaviour.OverrideMovementEnd -= onBottomTopRayMovementEnded;
                Actor.BottomTopRay.Use();
            }
            void onCrossRayMovementEnded(object sender, System.EventArgs e)
            {
                m_isMoving = false;
                Controller.Behaviour.OverrideMovementEnd -= onCrossRayMovementEnded;
                Actor.CrossRay.Use();
            }

            void onRectRayMovementEnded(object sender, System.EventArgs e)
            {
                m_isMoving = false;
                Controller.Behaviour.OverrideMovementEnd -= onRectRayMovementEnded;
                Actor.RectRay.Use();
            }

            void onThrowProjectileMovementEnded(object sender, System.EventArgs e)
            {
                m_isMoving = false;
                Controller.Behaviour.OverrideMovementEnd -= onThrowProjectileMovementEnded;
                Actor.ProjectileThrower.Use();
            }
            void onVerticalRayMovementEnded(object sender, System.EventArgs e)
            {
                m_isMoving = false;
                Controller.Behaviour.OverrideMovementEnd -= onVerticalRayMovementEnded;
                Actor.VerticalRay.Weapon.Use();
            }
            
            /// <summary>
            /// Returns true while the step is in progress and false on the frame it finishes.
            /// </summary>
            public bool Run(float deltaTime)
            {
                Start();

                switch (Type)
                {
                    // Example: Duration 1 with frames of 0.4 s reports in progress at 0.4 and 0.8,
                    // then done at 1.2.
                    case EType.Wait:
                        {
                            m_timer += deltaTime;
                            if (m_timer >= Duration)
                            {
                                return false;
                            }
                        }
                        break;

                    case EType.ActivateWind:

                        m_timer += deltaTime;
                        // Maps elapsed time from 0 to Duration onto a fraction from 0 to 1; the
                        // step finishes when the fraction reaches 1.
                        float percentagee = Pankapu.Helper.Math.Linear(m_timer, 0, 1, Duration, true);

                        Controller.WindCollider.size = new Vector2(Controller.InitialWindSize.x, percentagee * Controller.InitialWindSize.y);
                        // An offset of half the height keeps the collider's bottom edge at zero
                        // while it grows upward.
                        Controller.WindCollider.offset = new Vector2(Controller.WindCollider.offset.x, Controller.WindCollider.size.y * .5f);
                        Controller.WindDisplay.UpdateMesh();
                        return percentagee < 1;


                    case EType.DesactiveWind:

                        m_timer += deltaTime;

                        // Slides the display up by the fraction times the collider height,
                        // measured from the recorded start position.
                        float percentage = Pankapu.Helper.Math.Linear(m_timer, 0, 1, Duration, true);
                        Vector3 prevPos = Controller.WindDisplay.Position;
                        Controller.WindDisplay.Position = m_windInitialPosition + Vector3.up * percentage * Controller.WindCollider.size.y;
                        Vector2 diff = Controller.WindDisplay.Position - prevPos;
                        // Each texture offset moves by the same distance, in units of that
                        // texture's size, to match the display's movement.
                        Controller.WindDisplay.MainTextureOffset += new Vector2(0, diff.y / Controller.WindDisplay.MainTextureSize.y);
                        Controller.WindDisplay.SecondaryTextureOffset += new Vector2(0, diff.y / Controller.WindDisplay.SecondaryTextureSize.y);
                        Controller.WindDisplay.ThirdTextureOffset += new Vector2(0, diff.y / Controller.WindDisplay.ThirdTextureSize.y);

                        if (percentage < 1)
                        {
                            return true;
                        }
                        else
                        {
                            // At the end, the wind is switched off and the display is put back,
                            // ready for the next activation.
                            Controller.Wind.SetActive(false);
                            Controller.WindDisplay.Position = m_windInitialPosition;
                            return false;
                        }

                    // Instant steps finish on their first Run, so each takes one frame.
                    case EType.ActivatePlaforms:
                        return false;

                    case EType.DesactivePlatform:
                        return false;

                    // In progress while the boss is gliding or the weapon is attacking.
                    case EType.BottomRay:

                        return m_isMoving || Actor.BottomRay.IsAttacking;

                    case EType.TopRay:

                        return m_isMoving || Actor.TopRay.IsAttacking;

                    case EType.BottomTopRay:

                        return m_isMoving || Actor.BottomTopRay.IsAttacking;

                    case EType.CrossRay:

                        return m_isMoving || Actor.CrossRay.IsAttacking;

                    case EType.RectRay:

                        return m_isMoving || Actor.RectRay.IsAttacking;

                    case EType.ThrowProjectile:

                        // Also waits while the thrown projectile is still activated. && binds
                        // tighter than ||, so the null check applies only to that last test.
                        return m_isMoving || Actor.ProjectileThrower.IsAttacking || Actor.ProjectileThrower.ProjectileThrowed && Actor.ProjectileThrower.ProjectileThrowed.IsActivated;

                    case EType.GenerateProjectilePlatforms:
                        return false;

                    case EType.HideProjectilePlatforms:
                        return false;

                    case EType.VerticalProjectile:

                        return m_isMoving || Actor.VerticalRay.Weapon.IsAttacking;

                    case EType.VerticalProjectileClearHistory:
                        return false;

                    case EType.EnableFallingProjectile:
                        return false;
                    case EType.DisableFallingProjectile:
                        return false;

                    case EType.SetPlatformSpeed:
                        return false;
                }
                // Reached only by a type not handled above, which is never reported done.
                return true;
            }
        }

        public GangreynBossControllerState.Action CurrentAction
        {
            get
            {
                return Actions[m_currentActionIndex];
            }
        }

        int m_currentActionIndex;

        [HideInInspector]
        public Action[] Actions;

        /// <summary>
        /// Resets the list to its first action, so re-entering a state starts it from the
        /// beginning.
        /// </summary>
        public void Initialize(GangreynBoss actor, GangreynBossAnimator animator, GangreynBossController controller)
        {
            m_currentActionIndex = 0;

            for (int i = 0; i < Actions.Length; i++)
            {
                Action action = Actions[i];

                action.Actor = actor;
                action.Animator = animator;
                action.Controller = controller;
            }
        }

        /// <summary>
        /// Returns false only on the frame an action finishes. The index wraps to 0 after the last
        /// action. An empty Actions array throws here.
        /// </summary>
        public bool Run(float deltaTime)
        {
            Action action = Actions[m_currentActionIndex];

            if (!action.Run(deltaTime))
            {
                action.HasStarted = false;
                m_currentActionIndex++;

                if (m_currentActionIndex == Actions.Length)
                {
                    m_currentActionIndex = 0;
                }

                return false;
            }

            return true;
        }

        void OnDestroy()
        {
            Actions = null;
        }
    }

}
