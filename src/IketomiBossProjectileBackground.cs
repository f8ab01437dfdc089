/*
 * Rises straight up at Speed units per second and deactivates itself once more than LifeSpan
 * seconds have passed; OnEnable resets that age, so a pooled instance starts over each time.
 */
using UnityEngine;

namespace Pankapu
{
	public class IketomiBossProjectileBackground : GameElement
	{
		#region Variables

		public float Speed = 30f;
		public float LifeSpan = 3f;

		private float m_lifeSpan;
		#endregion


		#region GameElement methods

		protected override void OnEnable()
		{
			base.OnEnable();
			this.m_lifeSpan = 0f;
		}

		public override void Run()
		{
			base.Run();

			this.Position += Vector3.up * this.Speed * Time.deltaTime;
			this.m_lifeSpan += Time.deltaTime;
			if( this.m_lifeSpan > this.LifeSpan )
			{
				this.gameObject.SetActive( false );
			}
		}
		#endregion
	}
}
