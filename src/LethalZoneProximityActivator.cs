/*
 * Enables a LethalZone a delay after a watched actor enters this trigger; watched actors are those
 * listed in Actors, plus the main character when IncludePankapu is set. check starts the Delay
 * countdown only while m_checkEnabled is true and clears it, so later entries do not restart a
 * running countdown. Run enables the zone when the countdown passes Delay. With a positive
 * ReactivationDuration, checking is re-armed that long after activation, and a new countdown
 * starts if a watched actor is still inside. Subclasses hook the countdown start and the
 * activation.
 */
using Pankapu;
using System;
using System.Collections.Generic;
using UnityEngine;
using Pankapu.Helper;

namespace Pankapu
{
	public class LethalZoneProximityActivator : GameElement
	{
		public Actor[] Actors;
		public bool		IncludePankapu = true;
		public LethalZone LethalZone;
		public float Delay = 2f;
		private bool m_checkEnabled = true;
		
		private List<Actor> m_actorsInside = new List<Actor>();
		
		public float ReactivationDuration;
		
		private bool m_delayTimerEnabled;
		private float m_delayTimer;

		private bool m_reactivationTimerEnabled;
		private float m_reactivationTimer;

		protected override void OnDestroy()
		{
			base.OnDestroy();
			
			Actors = null;
			this.LethalZone = null;
			m_actorsInside = null;
		}		
		public override void Run ()
		{
			base.Run();
			
			if(m_reactivationTimerEnabled == true)
			{
				m_reactivationTimer += Time.deltaTime;
				
				// check runs here as well, so an actor that stayed inside triggers again without
				// having to re-enter.
				if(m_reactivationTimer > ReactivationDuration)
				{
					m_reactivationTimerEnabled = false;

					m_checkEnabled = true;
					check();
				}
			}
			
			if(m_delayTimerEnabled == true)
			{
				m_delayTimer += Time.deltaTime;
				
				if(m_delayTimer > Delay)
				{
					LethalZone.enabled = true;
					m_delayTimerEnabled = false;
					
					onLethalZoneActivatedImpl();
					
					if(ReactivationDuration > 0f)
					{
						m_reactivationTimerEnabled = true;
						m_reactivationTimer = 0f;
					}
				}
			}
		}
		
		private void OnTriggerEnter2D (Collider2D collider)
		{
			if(triggerEnterEnabled == false)
			{
				return;
			}

			Actor actor;
			if(ColliderUtils.TryGetPositionCollider<Actor>(collider, out actor) == true)
			{
				// && binds tighter than ||, so either the main character (when included) or a
				// listed actor qualifies.
				if(IncludePankapu == true && actor.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter)
				   || Array.IndexOf(Actors, actor) != -1)
				{
					// Recorded even during a countdown; check ignores it then, but it still counts
					// once checking is re-armed.
					m_actorsInside.Add(actor);	
					
					check();
				}
			}
		}
		private void OnTriggerExit2D (Collider2D collider)
		{
			if(triggerExitEnabled == false)
			{
				return;
			}
			
			Actor actor;
			if(ColliderUtils.TryGetPositionCollider<Actor>(collider, out actor) == true)
			{
				if(IncludePankapu == true && actor.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter)
				   || Array.IndexOf(Actors, actor) != -1)
				{
					// Leaving does not cancel a countdown already running.
					m_actorsInside.Remove(actor);
				}
			}
		}

		private void check()
		{
			if(m_checkEnabled == true)
			{
				if(m_actorsInside.Count > 0)
				{
					m_checkEnabled = false;
					
					m_delayTimerEnabled = true;
					m_delayTimer = 0f;
					
					onTimerStartImpl();
				}
			}
		}
		
		protected virtual void onTimerStartImpl()
		{
		}
		protected virtual void onLethalZoneActivatedImpl()
		{
		}
	}
}
