/*
 * Spawns pooled rolling balls. Each time the sequencer enables this item while the component is
 * enabled, Generate takes a ball from the pool, copies this generator's tuning and position onto
 * it, resets it with Initialize and only then activates it.
 */
using UnityEngine;

namespace Pankapu
{
	public class IndianaBallsGenerator : SequencerItem
	{
		public float Gravity = -25;
		public float LifeSpan = 30;
		public Vector2 StartVelocity = new Vector2( 6, 0 );
		public float MaxFallSpeed = 30f;
		public bool DestroyOnObstacle;
		public GameObject[] IgnoredObstacles;
		public IndianaBalls Prefab;

		private MonoBehaviourPool<IndianaBalls> m_pool;



		public override bool IsGenerator { get { return true; } }

		protected override void Awake ()
		{
			base.Awake ();

			EnabledFromSequence += onEnabledFromSequenceEventHandler;

			m_pool = new MonoBehaviourPool<IndianaBalls>( Prefab, 1, true, m_transform );
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();

			IgnoredObstacles = null;
			Prefab = null;

			if( m_pool != null )
			{
				m_pool.Destroy();
				m_pool = null;
			}
		}

		private void onEnabledFromSequenceEventHandler (SequencerItem source, EnabledEventArgs args)
		{
			if( enabled )
				Generate();
		}

		public void Generate ()
		{
			IndianaBalls ball = m_pool.GetObject();
			ball.Gravity = Gravity;
			ball.LifeSpan = LifeSpan;
			ball.StartVelocity = StartVelocity;
			ball.MaxFallSpeed = MaxFallSpeed;
			ball.DestroyOnObstacle = DestroyOnObstacle;
			ball.IgnoredObstacles = IgnoredObstacles;
			ball.Position = Position;
			// Initialize runs before SetActive, so the ball starts its first update with reset
			// state and the idle animation.
			ball.Initialize();
			ball.gameObject.SetActive( true );
		}
	}
}
