/*
 * A timed flame zone. Enabling it restarts its generator for LifeTime seconds, turns on the lethal
 * zone and local-position keeping, and resets the timer. Run adds frame time and calls Clear once
 * LifeTime has passed, which stops the generator and turns the parts off.
 */
using UnityEngine;

namespace Pankapu {
	public class FoxFlameArea : GameElement {
		public GameObjectGeneratorV2 Generator;
		public LethalZone LethalZone;
		public KeepLocalPosition KeepLocal;

		private float m_timer;

		/// <summary>
		/// Read in OnEnable, so a new value applies from the next enable; the flame-thrower action
		/// sets it before use.
		/// </summary>
		public float LifeTime = 7.0f;

		protected override void OnDestroy() {
			base.OnDestroy();
			
			this.Generator	=	null;
			this.LethalZone	=	null;
			this.KeepLocal	=	null;
		}

		protected override void OnEnable() {
			base.OnEnable();

			this.KeepLocal.enabled	=	true;
			this.m_timer			=	0.0f;
			this.Generator.Duration	=	LifeTime;
			this.Generator.gameObject.SetActive( true );
			this.LethalZone.enabled	=	true;
		}

		public override void Run() {
			base.Run();

			this.m_timer	+=	Time.deltaTime;

			if ( this.m_timer > this.LifeTime ) {
				this.Clear();
			}
		}

		public void Clear() {
			this.KeepLocal.enabled	=	false;
			this.LethalZone.enabled	=	false;
			enabled					=	false;
			this.Generator.Stop();
		}
	}
}
