namespace Pankapu
{
	/// <summary>
	/// The flying companion that follows the player (moved by its ChiiController) and teleports in
	/// and out with it. It fights for the player's side and cannot die.
	/// </summary>
	public class Chii : MovableActor
	{
		public override EActorType ActorType => EActorType.Player;
		public override EActorID ActorID => EActorID.Chii;
		public override bool IsDead => false;

		protected override void Initialize()
		{
		}
	}
}
