/*
 * Forge shrine for one Animyth: at start it shows an off state with its collider off when the
 * Animyth is already caught or a time trial runs, and otherwise an on state tinted by the
 * Animyth's aegis. Looting catches the Animyth and starts a cutscene; its start makes the looter
 * play "OK_forge", whose "forgeActivation" event lights the forge, the forge body's own Spine
 * events shake camera and pad and show the flash, and the end of "OK_forge" stops the cutscene.
 * m_actorAnimator holds the looter's animator between Looted and that end.
 */
using UnityEngine;
using System;
using Pankapu.Helper;
using Spine.Unity;
using FMODUnity;
using Spine;

namespace Pankapu
{
    public class Forge : Loot
    {
        public AnimythData Animyth;
        public SkeletonAnimation Body;
        public ParticleSystem[] ConcentrationFX;
        public GameObject FlashFX;
        public StudioEventEmitter LootEmitter;
        public SpriteRenderer[] GlowedSprites;
        public Color BraveryGlow;
        public Color ArdourGlow;
        public Color FaithGlow;
        public SpriteRenderer[] ImpactSprites;
        public Color ImpactArdourColor;
        public Color ImpactBraveryColor;
        public Color ImpactFaithColor;

        private ActorAnimator m_actorAnimator;
        private CutSceneAction m_cutSceneAction = new CutSceneAction();

        public override ELootType LootType
        {
            get
            {
                return ELootType.Forge;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.Animyth = null;
            this.Body = null;
            this.ConcentrationFX = null;
            this.FlashFX = null;
            this.LootEmitter = null;
            this.GlowedSprites = null;
            this.ImpactSprites = null;
            this.m_cutSceneAction = null;
            this.m_actorAnimator = null;
        }

        protected override void Start()
        {
            base.Start();
            if (GameDataManager.Singleton.HasCaughtAnimyth(this.Animyth.ID) || GameManager.TimeTrialEnabled)
            {
                // The base OnEnable ran before Start and switched the collider on; turning it off
                // here keeps a spent forge from being looted.
                this.Collider.enabled = false;
                this.Body.state.SetAnimation(0, "OK_static_OFF", true);
            }
            else
            {
                this.Body.state.SetAnimation(0, "OK_static_ON_" + this.Animyth.Aegis.ToString(), true);
                // White is kept for any aegis other than the three handled below.
                Color glow = Color.white;
                Color impact = Color.white;
                switch (this.Animyth.Aegis)
                {
                    case EAegisType.Ardour:
                        glow = this.ArdourGlow;
                        impact = this.ImpactArdourColor;
                        break;
                    case EAegisType.Bravery:
                        glow = this.BraveryGlow;
                        impact = this.ImpactBraveryColor;
                        break;
                    case EAegisType.Faith:
                        glow = this.FaithGlow;
                        impact = this.ImpactFaithColor;
                        break;
                }
                // A Faith Animyth, for example, gives every glow sprite FaithGlow and every impact
                // sprite ImpactFaithColor.
                for (int i = 0; i < this.GlowedSprites.Length; i++)
                {
                    this.GlowedSprites[i].color = glow;
                }
                for (int i =0; i < this.ImpactSprites.Length; i++)
                {
                    this.ImpactSprites[i].color = impact;
                }
            }
            // Subscribed in both states, so shake and flash events of the forge body are handled
            // whichever animation plays.
            this.Body.state.Event += this.OnBodyEvent;
        }

        protected override void Looted(LootEvent e)
        {
            var action = new AnimythCatchAction(this.Animyth);
            action.Start();
            this.m_actorAnimator = e.Looter.GetComponent<ActorAnimator>();
            this.m_actorAnimator.AnimationEvent += this.OnActorAnimatorEvent;
            this.m_actorAnimator.AnimationEnd += this.OnActorAnimationEndEventHandler;
            this.m_cutSceneAction.CutSceneStart += this.OnCutSceneStartEventHandler;
            this.m_cutSceneAction.CameraStartPositionEnabled = true;
            // The cutscene camera starts 5.17 units above the forge.
            this.m_cutSceneAction.CameraStartPosition = new Vector2(this.Position.x, this.Position.y + 5.17f);
            this.m_cutSceneAction.CameraStartZoomEnabled = true;
            // The start zoom is the current orthographic size times the applied zoom, divided by
            // 7; a size of 7 with an applied zoom of 2 gives 2.
            this.m_cutSceneAction.CameraStartZoom = (GameManager.Singleton.MainCamera.Camera.orthographicSize 
                * GameManager.Singleton.MainCamera.AppliedZoom) / 7f;
            this.m_cutSceneAction.CameraEndInfoEnabled = true;
            this.m_cutSceneAction.CameraEndInfo.Mode = GameCamera.ECameraType.Box;
            this.m_cutSceneAction.CameraEndInfo.CameraTarget =e.Looter.CachedTransform;
            // The looter is registered as a targeted actor with the forge position and the
            // Animyth's aegis.
            this.m_cutSceneAction.TargetedActors.Add(e.Looter as Actor, new CutSceneAction.TargetedActorInfo(true, this.Position, this.Animyth.Aegis));
            this.m_cutSceneAction.Start();
        }

        private void OnCutSceneStartEventHandler(object sender, EventArgs e)
        {
            this.LootEmitter.Play();
            // Counted as blocking until the matching decrement when "OK_forge" ends.
            this.m_actorAnimator.BlockingAnimationCount++;
            this.m_actorAnimator.PlayAnimation("OK_forge", false);
            this.m_actorAnimator.TweenTint(new Color(1f, 1f, 1f, 0f), new Color(1f, 1f, 1f, 1f), 1.5f,
                Pankapu.Helper.Math.EEasingType.Linear, 2.6f, false, Pankapu.Helper.Math.EEasingType.Linear, 0f);
            GamePadManager.Singleton.SetVibration(.2f, .2f, 4.1f);
        }

        private void OnActorAnimatorEvent(TrackEntry trackEntry, Spine.Event e)
        {
            // "forgeActivation" comes from the looter's "OK_forge" animation; it starts the
            // concentration particles and plays the aegis activation animation on the forge, with
            // the "OK_static_OFF" loop queued right after it.
            if (e.Data.Name == "forgeActivation")
            {
                for (int i = 0; i < this.ConcentrationFX.Length; i++)
                {
                    var emission = this.ConcentrationFX[i].emission;
                    emission.enabled = true;
                }
                this.Body.state.SetAnimation(0, "OK_activation_" + this.Animyth.Aegis.ToString(), false);
                this.Body.state.AddAnimation(0, "OK_static_OFF", true, 0f);
            }
        }

        private void OnActorAnimationEndEventHandler(TrackEntry trackEntry)
        {
            // This handler hears the end of every animation of the looter, so only the end of
            // "OK_forge" closes the sequence.
            if (trackEntry.Animation.Name == "OK_forge")
            {
                this.m_actorAnimator.BlockingAnimationCount--;
                this.m_cutSceneAction.Stop();
                // Both animator handlers are removed, so later animations of the looter no longer
                // reach the forge.
                this.m_actorAnimator.AnimationEnd -= this.OnActorAnimationEndEventHandler;
                this.m_actorAnimator.AnimationEvent -= this.OnActorAnimatorEvent;
            }
        }

        private void OnBodyEvent(TrackEntry trackEntry, Spine.Event e)
        {
            // "shake" passes 0.05 per axis and 0.1 to the camera shake, "shakebig" passes 0.15 and
            // 0.2; both first set the pad vibration to 1, 1, 0.2.
            if (e.Data.Name == "shake" || e.Data.Name == "shakebig")
            {
                GamePadManager.Singleton.SetVibration(1f, 1f, .2f);
                GameManager.Singleton.MainCamera.ShakeShakeShake(e.Data.Name == "shake" ? new Vector2(.05f, .05f) : new Vector2(.15f, .15f),
                    e.Data.Name == "shake" ? .1f : .2f);
                // The big shake ends the concentration particles that "forgeActivation" started.
                if (e.Data.Name == "shakebig")
                {
                    for (int i = 0; i < this.ConcentrationFX.Length; i++)
                    {
                        var emission = this.ConcentrationFX[i].emission;
                        emission.enabled = false;
                    }
                }
            }
            else if ( e.Data.Name == "forgeFX")
            {
               this.FlashFX.SetActive(true);
            }
        }
    }
}
