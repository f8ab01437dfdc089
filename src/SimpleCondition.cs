/*
 * A base for counter-driven conditions, with a factory covering the feature-change, attacking and
 * preparing-attack types; any other type throws.
 */
namespace Pankapu
{
	public abstract class SimpleCondition : AbstractCondition
	{
		protected int m_fulfilledCount;
		
		protected SimpleCondition() : base()
		{
		}
		
		public static SimpleCondition Factory(EConditionType type)
		{
			switch (type)
			{
				case EConditionType.FeatureChanged:
					return new FeatureChangedCondition();
				case EConditionType.IsAttacking:
					return new IsAttackingCondition();
				case EConditionType.IsPreparingAttack:
					return new IsPreparingAttackCondition();
				default:
					throw new System.NotImplementedException("Unknown Condition");
			}
		}

		protected int FulfilledCount
		{
			get
			{
				return m_fulfilledCount;
			}
			// Each write recomputes IsFulfilled, so it is true exactly while the count is above
			// zero, and a negative count also reads as not fulfilled.
			set
			{
				m_fulfilledCount = value;
				IsFulfilled = m_fulfilledCount > 0;
			}
		}
	}
}
