/*
 * Steers a flying actor toward a followed transform plus an offset. Each compute step sets the
 * behaviour's SpeedFactor to -1, 0 or 1 per axis, or to zero when there is no target.
 */
using UnityEngine;


namespace Pankapu
{
	public class ChiiController : ActorController {

		//VARS_BEGIN
		//----------
		//VARS_END
		//--------

		public FlyingActorBehaviour Behaviour;
		public Transform	FollowTarget;
		
		public Vector2 FollowTargetOffset = Vector2.zero;
		
		override protected void OnDestroy()
		{
			base.OnDestroy();
			Behaviour = null;
			FollowTarget = null;
		}

		//VARS_INIT
		//---------
		override protected void initializeVars()
		{
		}
		//-------

		override protected void compute(float deltaTime)
		{
			if(FollowTarget != null)
			{
				Vector2 direction = Vector2.zero;
				// An axis moves only when the gap from its position to the target plus offset is
				// more than 1 unit. For example, a gap of 0.5 gives 0 and a gap of -3 gives -1.
				if(Mathf.Abs(FollowTarget.position.x+FollowTargetOffset.x-Position.x) > 1.0f)
				{
					direction.x = FollowTarget.position.x+FollowTargetOffset.x > Position.x ? 1.0f : -1.0f;
				}
				
				if(Mathf.Abs(FollowTarget.position.y+FollowTargetOffset.y-Position.y) > 1.0f)
				{
					direction.y = FollowTarget.position.y+FollowTargetOffset.y > Position.y ? 1.0f : -1.0f;
				}
				
				Behaviour.SpeedFactor = direction;
			}
			else
				Behaviour.SpeedFactor = Vector2.zero;
		}
	}
}
