/*
 * Each Run, the world-space rectangle is rebuilt from LightEffectArea only on the first run or
 * when the object has moved in x or y. The rectangle is then tested for overlap with any collider
 * on DarkenLayer, and the result is stored in IsLit. The IsLit setter raises IsLitChanged on its
 * first assignment and after that only when the value flips.
 */
using UnityEngine;
using System;

using Pankapu.Helper;

namespace Pankapu 
{
	public class LightChecker : GameElement
	{
		public Rect LightEffectArea = new Rect(0, 0, 2, 1);

		public LayerMask DarkenLayer;

		#region LitChanged

		private EventArgs m_eventArgs = new EventArgs();
		
		public event EventHandler IsLitChanged;

		private bool m_isLitInitialized;
		private bool m_isLit;
		public bool IsLit
		{
			get { return m_isLit; }
			private set
			{
				// The first assignment always gets through, even when it equals the default false,
				// so listeners receive an initial state.
				if (m_isLitInitialized && m_isLit == value)
				{
					return;
				}

				m_isLitInitialized = true;

				m_isLit = value;

				if (IsLitChanged != null)
				{
					IsLitChanged(this, m_eventArgs);
				}
			}
		}

		#endregion

		public override void Run()
		{
			base.Run();

			Vector3 position = m_transform.position;

			// Only x and y are compared, so a change in z alone does not rebuild the rectangle.
			if (position.x != m_previousPosition.x || position.y != m_previousPosition.y || !m_hasWorldRect)
			{
				m_hasWorldRect = true;
				m_worldRect = Pankapu.Helper.Math.ConvertFromLocalToWorldSpace(m_transform, LightEffectArea);

				m_previousPosition = position;
			}
			
			IsLit = Physics2D.OverlapArea(m_worldRect.min, m_worldRect.max, DarkenLayer);
		}

		private Vector3 m_previousPosition;

		private bool m_hasWorldRect;
		private Rect m_worldRect;
	}
}
