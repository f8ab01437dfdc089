/*
 * Cutscene event that spawns an actor, either through the activator on its Pankapu.Actor or, when
 * there is none, by starting a standalone Pankapu.SpawnAction. Facing is set first; the spawn ID,
 * instant flag and ground-warp flag go to whichever path runs. The spawn point is SpawnPosition
 * plus an offset when that transform is set; otherwise the activator keeps its own position, or
 * the SpawnAction uses the actor's current position.
 */
using UnityEngine;

namespace CinemaDirector
{
    [CutsceneItem("Pankapu", "Actor Spawn", CutsceneItemGenre.ActorItem)]
    public class ActorSpawn : CinemaActorEvent
    {
        public bool InstantSpawn;
        [CinemaDirectorSpawnID]
        public string SpawnID = string.Empty;        
        public Transform SpawnPosition;
        public Vector3 SpawnPositionOffset = Vector3.zero;
        public bool WarpToGround = true;
        public bool LookingToTheRight = true;

        /// <summary>
        /// World spawn point, narrowed to 2D: e.g. a transform at (3,2,0) with offset (1,0,0) gives
        /// (4,2). SpawnPosition must be set before reading this.
        /// </summary>
        public Vector2 RealSpawnPosition
        {
            get { return SpawnPosition.position + SpawnPositionOffset; }
        }


        public override void Trigger(GameObject actor)
        {
            Pankapu.Actor pankapuActor = actor.GetComponent<Pankapu.Actor>();

            if (pankapuActor)
            {
                pankapuActor.LookingToTheRight = LookingToTheRight;

                // For a non-instant spawn with no ID, the animator's first spawn entry is chosen
                // and written back into the field, so later triggers keep that ID; instant spawns
                // keep an empty ID.
                if (!InstantSpawn && SpawnID == string.Empty)
                {
                    Pankapu.ActorAnimator animator = actor.GetComponent<Pankapu.ActorAnimator>();

                    if(animator && animator.Spawns.Length > 0)
                    {
                        SpawnID = animator.Spawns[0].ID;
                    }
                }

                if (pankapuActor.Activator)
                {
                    pankapuActor.Activator.SpawnID = SpawnID;
                    pankapuActor.Activator.InstantSpawn = InstantSpawn;
                    pankapuActor.Activator.WarpToGround = WarpToGround;
                    
                    if (SpawnPosition)
                    {
                        pankapuActor.Activator.SetSpawnPosition(pankapuActor, RealSpawnPosition);
                    }

                    // Set only after every spawn setting and the position have been handed to the
                    // activator.
                    pankapuActor.Activator.ActorsActivated = true;
                }
                else
                {
                    Pankapu.SpawnAction spawnAction = new Pankapu.SpawnAction();

                    if(SpawnPosition)
                    {
                        spawnAction.Position = RealSpawnPosition;
                    }
                    else
                    {
                        spawnAction.Position = pankapuActor.Position;
                    }

                    spawnAction.Target = pankapuActor;
                    spawnAction.LookupSpawnID = SpawnID;
                    spawnAction.InstantSpawn = InstantSpawn;
                    spawnAction.WarpToGround = WarpToGround;
                    spawnAction.Start();
                }
                
                
            }
        }
    }
}
