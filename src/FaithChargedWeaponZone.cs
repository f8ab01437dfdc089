/*
 * Timed area of the Faith charged attack: enemy actors that enter its trigger are frozen and enemy
 * projectiles are time-scaled until they leave or the zone ends. OnEnable takes a snapshot of the
 * Faith damage value and the equipped nebula. The nebula picks the sprites, the global tint and a
 * group effect: Suwata deals damage and Uspewa steals life on each tick per enemy, while Inyan
 * makes the zone follow the player in LateRun. Run counts toward Duration and then ends the zone;
 * a Faith nebula change or a cutscene start cuts it short.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Pankapu.Helper;

namespace Pankapu
{
	/// <summary>
	/// Unity also runs this component's messages in edit mode.
	/// </summary>
	[ExecuteInEditMode]
	public class FaithChargedWeaponZone : GameElement
	{
		public const string PARAM_NAME_END = "End";
		public const string BOOL_NAME_END = "end";
		/// <summary>
		/// Passed to Invoke by name, so it must match disableGameObject exactly.
		/// </summary>
		public const string METHOD_NAME_DISABLE_GAME_OBJECT = "disableGameObject";

		public float Duration = 5.0f;
		public Collider2D Collider;

		public SpriteRenderer NormalRenderer;
		public Sprite[] NormalSprites;

		public SpriteRenderer[] Runes;
		public Sprite[] RunesDefault;
		public Sprite[] RunesSuwata;
		public Sprite[] RunesInyan;
		public Sprite[] RunesNebula03;
		public Sprite[] RunesNebula04;

		public Animator Animator;
		private float m_timer;

		/// <summary>
		/// One freeze action per enemy, so an actor is frozen at most once and released on exit or
		/// clear.
		/// </summary>
		private Dictionary<Actor, FreezeStateAction> m_throwedActions = new Dictionary<Actor, FreezeStateAction>();
		/// <summary>
		/// One time-scale action per caught projectile, released the same way.
		/// </summary>
		private Dictionary<ITimeScaledGameElement, TimeScaleAction> m_timeScaleActions = new Dictionary<ITimeScaledGameElement, TimeScaleAction>();

		[Header("Suwata")]
		public float SuwataDamages = 1.0f;
		public float SuwataDamagesTick = 1.0f;

		[Header("Uspewa")]
		public float StealLifeTick = 1.0f;
		public float StealLifeValue = 0.5f;
		public int StealLifeGain = 25;

		[Header("Sounds")]
		public FMODUnity.StudioEventEmitter SoundEmitter;

		/// <summary>
		/// Per-actor tick timers for Suwata and Uspewa, with freed entries kept in a pool that
		/// GetTimerInfo reuses.
		/// </summary>
		private List<ActorTimerInfo> m_actorTimers = new List<ActorTimerInfo>();
		private List<ActorTimerInfo> m_actirTimersPool = new List<ActorTimerInfo>();
		private bool m_actorTimersEnabled;
		/// <summary>
		/// Tick length for the current group; it stays zero until the first actor is frozen, which
		/// keeps Run from ticking before then.
		/// </summary>
		private float m_actorTimersTick;

		private NebulaData.ENabulaGroup m_nebulaGroup;
		/// <summary>
		/// Faith damage points captured at enable; later changes to that value don't affect this
		/// zone.
		/// </summary>
		private int m_damagePointsFeatureValue;

		private class ActorTimerInfo
	    {
			public Actor Actor { get; set; }
			public float Timer { get; set; }
		};

		private ActorTimerInfo GetTimerInfo(Actor actor)
	    {
			ActorTimerInfo ati;
			// Takes the first pooled entry if there is one, else allocates; either way the actor
			// and timer are reset.
			if (m_actirTimersPool.Count > 0)
			{
				ati = m_actirTimersPool[0];
				m_actirTimersPool.RemoveAt(0);
			}
			else
			{
				ati = new ActorTimerInfo();
			}

			ati.Actor = actor;
			ati.Timer = 0.0f;
			return ati;
		}

		private void FreeTimerInfo(ActorTimerInfo ati)
		{
			m_actirTimersPool.Add(ati);
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();

			Collider = null;

			NormalRenderer = null;
			for (int i = 0; i < NormalSprites.Length; i++)
			{
				NormalSprites[i] = null;
			}
			NormalSprites = null;

			for (int i = 0; i < Runes.Length; i++)
			{
				Runes[i] = null;
			}
			Runes = null;
			for (int i = 0; i < RunesDefault.Length; i++)
			{
				RunesDefault[i] = null;
			}
			RunesDefault = null;
			for (int i = 0; i < RunesSuwata.Length; i++)
			{
				RunesSuwata[i] = null;
			}
			RunesSuwata = null;
			for (int i = 0; i < RunesInyan.Length; i++)
			{
				RunesInyan[i] = null;
			}
			RunesInyan = null;
			for (int i = 0; i < RunesNebula03.Length; i++)
			{
				RunesNebula03[i] = null;
			}
			RunesNebula03 = null;
			for (int i = 0; i < RunesNebula04.Length; i++)
			{
				RunesNebula04[i] = null;
			}
			RunesNebula04 = null;

			Animator = null;
			SoundEmitter = null;

			m_throwedActions = null;
			m_timeScaleActions = null;

			m_actorTimers = null;
			m_actirTimersPool = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			Collider.enabled = true;
			Animator.enabled = true;

			m_timer = 0.0f;

			SoundEmitter.Play();

			m_damagePointsFeatureValue = Player.Singleton.GetAegisByType(EAegisType.Faith).DamagePointsFeature.Value;

			NebulaData nebula = NebulaData.GetById(GameDataManager.Singleton.CurrentData.GetEquipedNebula(EAegisType.Faith));
			m_nebulaGroup = nebula ? nebula.Group : NebulaData.ENabulaGroup.Undefined;

			m_actorTimersEnabled = m_nebulaGroup == NebulaData.ENabulaGroup.Uspewa || m_nebulaGroup == NebulaData.ENabulaGroup.Suwata;

			// NormalSprites and the negative tints are indexed by the group's integer value, so
			// each needs an entry for every group in use.
			int group = (int)m_nebulaGroup;
			NormalRenderer.sprite = NormalSprites[group];
			NegativeManager.Singleton.UpdateTint(NegativeManager.Singleton.NegativeTints[group]);
			Sprite[] sprites = null;
			switch (m_nebulaGroup)
			{
				case NebulaData.ENabulaGroup.Undefined:
					sprites = RunesDefault;
				break;
				case NebulaData.ENabulaGroup.Suwata:
					sprites = RunesSuwata;
				break;
				case NebulaData.ENabulaGroup.Inyan:
					sprites = RunesInyan;
				break;
				case NebulaData.ENabulaGroup.Timako:
					sprites = RunesNebula03;
				break;
				case NebulaData.ENabulaGroup.Uspewa:
					sprites = RunesNebula04;
				break;
				default:
					// Any other group throws here, before the event handlers are registered.
					throw new NotImplementedException();
			}
			// Each rune gets the sprite at its own index, so the chosen set needs at least
			// Runes.Length sprites.
			for (int i = 0; i < Runes.Length; i++)
			{
				Runes[i].sprite = sprites[i];
			}

			EventDispatcher.Singleton.addEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Condition, onNebulaChangeEventHandler);
			EventDispatcher.Singleton.addEventHandler(EEventType.CutSceneStart, EventDispatcher.EPriority.Condition, onCutsceneStartEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			// Puts End back to 0 before stopping, undoing the 1 set when the zone expired.
			SoundEmitter.SetParameter(PARAM_NAME_END, 0.0f);
			SoundEmitter.Stop();

			EventDispatcher.Singleton.removeEventHandler(EEventType.NebulaChange, EventDispatcher.EPriority.Condition, onNebulaChangeEventHandler);
			EventDispatcher.Singleton.removeEventHandler(EEventType.CutSceneStart, EventDispatcher.EPriority.Condition, onCutsceneStartEventHandler);

			clear();
		}

		public void LaunchDisable()
		{
			// Moves the zone 10000 units up and 10000 left and stops the animator; Invoke then
			// deactivates the object two seconds later.
			Position += Vector3.up * 10000.0f + Vector3.left * 10000.0f;
			Animator.enabled = false;
			Invoke(METHOD_NAME_DISABLE_GAME_OBJECT, 2.0f);
		}

		private void disableGameObject()
		{
			gameObject.SetActive(false);
		}

		public override void Run()
		{
			base.Run();

			m_timer += Time.deltaTime;

			// Each tracked actor ticks on its own timer: with a tick of 1.0, a timer of 2.3
			// applies the effect twice and keeps 0.3.
			if (m_actorTimersEnabled && m_actorTimersTick != 0.0f)
			{
				for (int i = 0; i < m_actorTimers.Count; i++)
				{
					ActorTimerInfo ati = m_actorTimers[i];
					ati.Timer += Time.deltaTime;
					while (ati.Timer > m_actorTimersTick)
					{
						switch (m_nebulaGroup)
						{
							case NebulaData.ENabulaGroup.Suwata:
								suwataDamages(ati.Actor);
								break;
							case NebulaData.ENabulaGroup.Uspewa:
								stealLife(ati.Actor);
								break;
						}
						ati.Timer -= m_actorTimersTick;
					}
				}
			}

			// The comparison is strict; the event handlers set the timer to Duration, so the next
			// Run's deltaTime pushes it past and ends the zone.
			if (m_timer > Duration)
			{
				SoundEmitter.SetParameter(PARAM_NAME_END, 1.0f);
				Animator.SetBool(BOOL_NAME_END, true);
				m_actorTimersEnabled = false;
				Collider.enabled = false;
				clear();
			}
		}

	    /// <summary>
	    /// Requesting LateRun lets the Inyan zone follow the player.
	    /// </summary>
	    public override bool HasLateRun { get { return true; } }
		
		public override void LateRun()
		{
			base.LateRun();

			if (m_nebulaGroup == NebulaData.ENabulaGroup.Inyan)
			{
				// Keeps the Inyan zone one unit above the player, placed after the Run updates of
				// the frame.
				Position = Player.Singleton.Position + Vector3.up;
			}
		}

		private void clear()
		{
			// Every action is stopped before the maps are emptied, so no freeze or time scale
			// outlasts the zone.
			foreach (KeyValuePair<ITimeScaledGameElement, TimeScaleAction> kvp in m_timeScaleActions)
			{
				kvp.Value.Stop();
			}
			m_timeScaleActions.Clear();

			foreach (KeyValuePair<Actor, FreezeStateAction> kvp in m_throwedActions)
			{
				kvp.Value.Stop();
			}
			m_throwedActions.Clear();

			m_actorTimers.Clear();
		}

		private void OnTriggerEnter2D(Collider2D collider)
		{
			if (!triggerEnterEnabled)
			{
				return;
			}

			bool isProjectile;
			GameElement element = getElement(collider, out isProjectile);
			if (element != null)
			{
				if (isProjectile)
				{
					Projectile projectile = element as Projectile;
					// A projectile is scaled only once, with modifier 0; exit or clear stops the
					// action.
					if (!m_timeScaleActions.ContainsKey(projectile))
					{
						TimeScaleAction tsa = ActionPool<TimeScaleAction>.GetAction();
						tsa.Target = element as ITimeScaledGameElement;
						tsa.Duration = 0.0f;
						tsa.Modifier = 0.0f;
						tsa.Start();
						m_timeScaleActions.Add(projectile, tsa);
					}
				}
				else
				{
					Actor actor = element as Actor;
					if (!m_throwedActions.ContainsKey(actor))
					{
						FreezeStateAction fsa = ActionPool<FreezeStateAction>.GetAction();
						fsa.Target = actor;
						fsa.Duration = 0.0f;
						fsa.Start();
						// Only a freeze that actually started is tracked; otherwise the actor is
						// left untouched and a later entry tries again.
						if (fsa.IsRunning)
						{
							switch (m_nebulaGroup)
							{
								case NebulaData.ENabulaGroup.Suwata:
									m_actorTimers.Add(GetTimerInfo(actor));
									// The tick length comes from the group's field, and each new
									// frozen actor sets it again.
									m_actorTimersTick = SuwataDamagesTick;
									break;
								case NebulaData.ENabulaGroup.Uspewa:
									m_actorTimers.Add(GetTimerInfo(actor));
									m_actorTimersTick = StealLifeTick;
									break;
							}
							
							m_throwedActions.Add(actor, fsa);
						}
					}
				}
			}
		}

		private void OnTriggerExit2D(Collider2D collider)
		{
			if (!triggerExitEnabled)
			{
				return;
			}
			
			bool isProjectile;
			GameElement element = getElement(collider, out isProjectile);
			if (element != null)
			{
				if (isProjectile)
				{
					Projectile projectile = element as Projectile;
					TimeScaleAction tsa;
					if (m_timeScaleActions.TryGetValue(projectile, out tsa))
					{
						tsa.Stop();
						m_timeScaleActions.Remove(projectile);
					}
				}
				else
				{
					Actor actor = element as Actor;
					FreezeStateAction fsa;
					if (m_throwedActions.TryGetValue(actor, out fsa))
					{
						fsa.Stop();
						m_throwedActions.Remove(actor);

						// For Uspewa the actor's timer entry also goes back to the pool.
						if (m_nebulaGroup == NebulaData.ENabulaGroup.Uspewa)
						{
							ActorTimerInfo ati = m_actorTimers.Find(x => x.Actor == element);
							if (ati != null)
							{
								m_actorTimers.Remove(ati);
								FreeTimerInfo(ati);
							}
						}
					}
				}
			}
		}

		private void suwataDamages(Actor target)
		{
			FeatureChangeAction fca = ActionPool<FeatureChangeAction>.GetAction();
			fca.FeatureType = EFeatureType.LifePoints;
			fca.Operation = EOperationType.Add;
			fca.Target = target;
			fca.Reason = EFeatureChangeReason.Undefined;
			fca.Source = Player.Singleton;
			fca.SourceAegis = EAegisType.Faith;
			// e.g. SuwataDamages 1.0 with 12 damage points removes 12 life points per tick.
			fca.BaseModifier = -SuwataDamages * m_damagePointsFeatureValue;
			fca.Start();
		}

		private void stealLife(Actor target)
		{
			if (target.IsInGame)
			{
				FeatureChangeAction fca = ActionPool<FeatureChangeAction>.GetAction();
				fca.FeatureType = EFeatureType.LifePoints;
				fca.Operation = EOperationType.Add;
				fca.Target = target;
				fca.Reason = EFeatureChangeReason.Steal;
				fca.Source = Player.Singleton;
				fca.SourceAegis = EAegisType.Faith;
				// e.g. 0.5 times 12 removes 6 life points, sent with the Steal reason and a
				// StealGain of 25.
				fca.BaseModifier = -StealLifeValue * m_damagePointsFeatureValue;
				fca.StealGain = StealLifeGain;
				fca.Start();
			}
		}

		private GameElement getElement(Collider2D collider, out bool isProjectile)
		{
			GameElement element = null;

			Actor actor;
			WeaponCollider weaponCollider;

			// Enemy actors found through their position collider come first; after that only
			// enemy-owned projectile weapons that hit as projectiles count, and anything else
			// yields null.
			if (ColliderUtils.TryGetPositionCollider(collider, out actor) && actor.ActorType == EActorType.Enemy)
			{
				isProjectile = false;
				element = actor;
			}
			else if (ColliderUtils.TryGetWeaponCollider(collider, out weaponCollider) && (weaponCollider.HitType & WeaponCollider.EHitType.AsProjectile) != 0 && weaponCollider.Weapon.IsProjectile && weaponCollider.Weapon.Owner.ActorType == EActorType.Enemy)
			{
				isProjectile = true;
				element = weaponCollider.Weapon as Projectile;
			}
			else
			{
				isProjectile = false;
			}

			return element;
		}

		private void onNebulaChangeEventHandler(PankapuEventArgs args)
		{
			NebulaChangeEvent nce = args.Event as NebulaChangeEvent;
			if (nce.Aegis == EAegisType.Faith)
			{
				// Setting the timer to Duration makes the next Run end the zone.
				m_timer = this.Duration;
			}
		}
		
		private void onCutsceneStartEventHandler(PankapuEventArgs args)
		{
			// Any cutscene start ends the zone the same way, whatever the aegis.
			m_timer = this.Duration;
		}
	}
}
