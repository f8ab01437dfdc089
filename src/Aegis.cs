/*
 * An aegis groups one form's weapons with the stats read from its Data. Initialize has to run
 * before OnEnable, OnDisable or OnDestroy, because they use the resistance and damage features it
 * creates; it also points every weapon's relative damage at the damage feature and pushes the
 * combo limits into the base weapons. Combo limits live in this class and are copied into
 * whichever base weapon is current, both when the limit changes and when the weapon is swapped.
 * CreateActionsFromData creates the actions of caught animyths and of each level up to Level. The
 * attack methods pass straight to the matching weapon.
 */
using UnityEngine;

namespace Pankapu
{
	public class Aegis : GameElement
	{
		public AegisData Data;
		public Player Owner;
		/// <summary>
		/// Kept here rather than only on the weapon, so that a later base weapon swap can reapply
		/// the limit.
		/// </summary>
		private int m_maxCombo;
		private int m_maxAirCombo;
		public ComboWeapon BaseWeapon;
		public ComboWeapon BaseAirWeapon;
		public AbstractWeapon SpecialWeapon;
		public AbstractWeapon ChargedSpecialWeapon;
		public AbstractWeapon SpecialAirWeapon;
		public AbstractWeapon[] Weapons;
		/// <summary>
		/// When false, LockCount reports one more lock than m_lockCount holds, so the aegis starts
		/// locked.
		/// </summary>
		public bool StartUnlocked;

		/// <summary> Constraint of the aegis </summary>
		private int m_lockCount;

		/// <summary>
		/// The default has every bit set, so every external force zone type affects the aegis until
		/// bits are cleared.
		/// </summary>
		[EnumFlag]
		public AbstractExternalForceZone.EExternalForceZoneType AffectedByExternalForceZones = (AbstractExternalForceZone.EExternalForceZoneType)(~0);
	
		public EAegisType AegisType { get { return this.Data.AegisType; } }
		public virtual AbstractExternalForceZone.EExternalForceZoneType GetAffectedByExternalForceZones { get { return this.AffectedByExternalForceZones; } }
		public virtual bool AffectedByWallZone { get { return false; } }
		public virtual bool AffectedByGravitySwitch { get { return false; } }

		public int Level { get; set; }

		public ResistancePointsFeature ResistancePointsFeature { get; protected set; }
		public DamagePointsFeature DamagePointsFeature { get; protected set; }

		/// <summary>
		/// The private setter stores the limit and copies it into BaseWeapon if one is set. It is
		/// only changed from Initialize and from the max combo event handler.
		/// </summary>
		public int MaxCombo
		{
			get { return this.m_maxCombo; }
			private set
			{
				this.m_maxCombo = value;
				if(this.BaseWeapon)
				{
					this.BaseWeapon.MaxCombo = value;
				}
			}
		}

		public int MaxAirCombo
		{
			get { return this.m_maxAirCombo; }
			private set
			{
				this.m_maxAirCombo = value;
				if(this.BaseAirWeapon)
				{
					this.BaseAirWeapon.MaxCombo = value;
				}
			}
		}

		/// <summary>
		/// Copies the stored limit into the new weapon, so a weapon assigned after the limit
		/// changed still gets the current value.
		/// </summary>
		public void UpdateBaseWeapon(ComboWeapon weapon)
		{
			this.BaseWeapon = weapon;
			if(this.BaseWeapon)
			{
				this.BaseWeapon.MaxCombo = this.MaxCombo;
			}
		}

		public void UpdateBaseAirWeapon(ComboWeapon weapon)
		{
			this.BaseAirWeapon = weapon;
			if(this.BaseAirWeapon)
			{
				this.BaseAirWeapon.MaxCombo = this.MaxAirCombo;
			}
		}

		/// <summary>
		/// Write-only: sets the same flag on every entry of Weapons.
		/// </summary>
		public bool BraveryCrystalDestructor
		{
			set
			{
				for(int i = 0; i < this.Weapons.Length; ++i)
				{
					this.Weapons[i].BraveryCrystalDestructor = value;
				}
			}
		}

		public int LockCount
		{
			// Example: with StartUnlocked false and m_lockCount 0, this returns 1, so the aegis is
			// locked. Setting LockCount to 0 stores -1, which reads back as 0 and makes IsUnlocked
			// true.
			get { return this.m_lockCount + (this.StartUnlocked ? 0 : 1); }
			set { this.m_lockCount = value - (this.StartUnlocked ? 0 : 1); }
		}

		public virtual bool IsUnlocked { get { return this.LockCount == 0; } }

		public void Initialize()
		{
			this.ResistancePointsFeature = new ResistancePointsFeature(this, this.Owner);
			// Resistance is unbounded in both directions and stays disabled until OnEnable turns
			// it on.
			this.ResistancePointsFeature.Initialize(this.Data.Resistance, int.MinValue, int.MaxValue);
			this.ResistancePointsFeature.ResistanceEnabled = false;

			this.DamagePointsFeature = new DamagePointsFeature(this);
			// Damage points are floored at 0.
			this.DamagePointsFeature.Initialize(this.Data.Damages, 0, int.MaxValue);

			for(int i = 0; i < this.Weapons.Length; ++i)
			{
				this.Weapons[i].RelativeDamagesSource = this.DamagePointsFeature;
			}

			// Assigning through the setters also pushes the limits into the base weapons.
			this.MaxCombo = this.Data.MaxCombo;
			this.MaxAirCombo = this.Data.MaxAirCombo;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			this.Data = null;
			this.Owner = null;
			this.BaseWeapon = null;
			this.BaseAirWeapon = null;
			this.SpecialWeapon = null;
			this.ChargedSpecialWeapon = null;
			this.SpecialAirWeapon = null;
			this.Weapons = null;

			// Throws if Initialize never ran, because the features would be null.
			this.ResistancePointsFeature.Uninitialize();
			this.ResistancePointsFeature = null;

			this.DamagePointsFeature.Uninitialize();
			this.DamagePointsFeature = null;
		}

		public void CreateActionsFromData()
		{
			// Animyths
			AnimythData[] animyths = this.Data.Animyths;
			int forgesCount = 0;
			// int.MaxValue means no forge cap. In a time trial, only Bravery, Ardour and Faith get
			// a cap; other types keep it uncapped.
			int maximumForges = int.MaxValue;

			// Time Trial
			if(GameManager.TimeTrialEnabled)
			{
				switch(this.AegisType)
				{
					case EAegisType.Bravery : maximumForges = GameManager.TimeTrialInfo.BraveryForges; break;
					case EAegisType.Ardour : maximumForges = GameManager.TimeTrialInfo.ArdourForges; break;
					case EAegisType.Faith : maximumForges = GameManager.TimeTrialInfo.FaithForges; break;
				}
			}

			for(int i = 0; i < animyths.Length; ++i)
			{
				AnimythData animythData = animyths[i];

				if(GameDataManager.Singleton.HasCaughtAnimyth(animythData.ID))
				{
					if(animythData.Type == EAnimythType.Forge)
					{
						// The post-increment counts every caught forge, including skipped ones.
						// Example with a cap of 2: the first two forges see 0 and 1 and are
						// created, and the third sees 2 and is skipped. Non-forge animyths are
						// never counted.
						if(forgesCount++ >= maximumForges)
						{
							continue;
						}
					}
					animythData.CreateActions(this.Owner);
				}
			}

			// Levels
			for(int i = 0; i <= this.Level; ++i)
			{
				// The loop is inclusive, so Level 0 still applies level 0's actions. Data.Levels
				// needs at least Level + 1 entries.
				AegisLevelData levelData = this.Data.Levels[i];
				for(int j = 0; j < levelData.ActionList.Length; ++j)
				{
					IAbstractAction action = levelData.ActionList[j].CreateAction(this.Owner);
					// Each level action is started as soon as it is created.
					action.Start();
				}
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			// Init code specific to this aegis (in case it has already beend disabled)
			this.ResistancePointsFeature.ResistanceEnabled = true;

			// Player data
			this.Owner.InstantBreakPlatform = this.Data.InstantBreakPlatform;
			// These owner settings come from whichever aegis was enabled most recently.
			this.Owner.MaxAirJump = this.Data.MaxAirJump;
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			// End code specific to this aegis
			this.ResistancePointsFeature.ResistanceEnabled = false;
		}

		public void BaseAttack()
		{
			this.BaseWeapon.Use();
		}

		public void EndBaseAttack()
		{
			this.BaseWeapon.EndAttack();
		}

		public void EndBaseAttackById(int ID)
		{
			this.BaseWeapon.EndAttackById(ID);
		}

		public void BaseAirAttack()
		{
			this.BaseAirWeapon.Use();
		}

		public void EndBaseAirAttack()
		{
			this.BaseAirWeapon.EndAttack();
		}

		public void EndBaseAirAttackById(int ID)
		{
			this.BaseAirWeapon.EndAttackById(ID);
		}

		public virtual void SpecialAttack()
		{
			this.SpecialWeapon.Use();
		}

		public void EndSpecialAttack()
		{
			this.SpecialWeapon.EndAttack();
		}

		public void EndSpecialAttackById(int ID)
		{
			this.SpecialWeapon.EndAttackById(ID);
		}

		public void StartSpecialAttackPreparation(float timeElapsed)
		{
			// The time already elapsed is set before Use so that the weapon receives it when the
			// attack starts.
			this.ChargedSpecialWeapon.AttackPreparationTimeElapsed = timeElapsed;
			this.ChargedSpecialWeapon.Use();
		}

		public void EndSpecialAttackPreparation()
		{
			// Example: with a preparation Duration of 1.0 and a timer at 0.6, release cancels the
			// preparation; at 1.0 or more, the preparation ends normally.
			if(this.ChargedSpecialWeapon.AttackPreparationTimer >= this.ChargedSpecialWeapon.Preparation.Duration)
			{
				this.ChargedSpecialWeapon.EndAttackPreparation();
			}
			else
			{
				this.ChargedSpecialWeapon.CancelAttackPreparation();
			}
		}

		public void EndChargedSpecialAttack()
		{
			this.ChargedSpecialWeapon.EndAttack();
		}

		public void EndChargedSpecialAttackById(int ID)
		{
			this.ChargedSpecialWeapon.EndAttackById(ID);
		}

		public void SpecialAirAttack()
		{
			this.SpecialAirWeapon.Use();
		}

		public void UnlockWeapon(EWeaponID weaponID)
		{
			for(int i = 0; i < this.Weapons.Length; i++)
			{
				AbstractWeapon weapon = this.Weapons[i];
				// Every weapon with a matching ID is unlocked, not just the first one.
				if(weapon.WeaponID == weaponID)
				{
					this.Weapons[i].IsUnlocked = true;
				}
			}
		}

		public void OnMaxComboChangeEventHandler(PankapuEventArgs args, MaxComboChangeEvent e)
		{
			// Acts only at Indicator priority and ignores the event at any other priority.
			EventDispatcher.EPriority priority = args.Priority;
			switch(priority)
			{
				case EventDispatcher.EPriority.Indicator :
				{
					// The value before the change is captured so the actual delta can be written
					// back into the event.
					int previousMaxCombo = e.Air ? this.MaxAirCombo : this.MaxCombo;
					switch(e.Operation)
					{
						case EOperationType.Add :
						{
							if(e.Air)
							{
								this.MaxAirCombo += e.Modifier;
							}
							else
							{
								this.MaxCombo += e.Modifier;
							}
							break;
						}
						case EOperationType.Set :
						{
							if(e.Air)
							{
								this.MaxAirCombo = e.Modifier;
							}
							else
							{
								this.MaxCombo = e.Modifier;
							}
							break;
						}
					}
					// The event is rewritten as an Add of the real change, so later handlers see a
					// delta. Example: MaxCombo 3 with Set 5 becomes Add 2. Any other operation
					// leaves the value unchanged and the modifier becomes 0.
					e.Operation = EOperationType.Add;
					e.Modifier = (e.Air ? this.MaxAirCombo : this.MaxCombo) - previousMaxCombo;
					break;
				}
			}
		}
	}
}
