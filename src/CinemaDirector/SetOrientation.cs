/*
 * Cutscene event that turns an actor to face right or left by setting the sign of its local x
 * scale while keeping the magnitude. When LookAtTarget is set, the actor faces right only if the
 * target lies further right; otherwise the LookAtRight flag decides. As an IRevertable it
 * snapshots each actor's localScale as RevertInfo entries, with separate revert modes for the
 * editor and at runtime.
 */
using System.Collections.Generic;
using UnityEngine;
using CinemaDirector.Helpers;

namespace CinemaDirector
{
    [CutsceneItem("Pankapu", "Set Orientation", CutsceneItemGenre.ActorItem)]
    public class SetOrientation : CinemaActorEvent, IRevertable
    {
        public Transform LookAtTarget = null;
        public bool LookAtRight;

        [SerializeField]
        private RevertMode editorRevertMode;
        public RevertMode EditorRevertMode
        {
            get { return editorRevertMode; }
            set { editorRevertMode = value; }
        }
        [SerializeField]
        private RevertMode runtimeRevertMode = RevertMode.Finalize;
        public RevertMode RuntimeRevertMode
        {
            get { return runtimeRevertMode; }
            set { runtimeRevertMode = value; }
        }

        /// <summary>
        /// Builds one localScale entry for each non-null actor transform returned by GetActors.
        /// </summary>
        public RevertInfo[] CacheState()
        {
            List<Transform> t;
            t = new List<Transform>(GetActors());
            List<RevertInfo> states = new List<RevertInfo>();
            foreach (Transform i in t)
            {
                if (i != null)
                {
                    states.Add(new RevertInfo(this, i, "localScale", i.localScale));
                }
            }

            return states.ToArray();
        }

        public override void Trigger(GameObject actor)
        {
            if (actor != null)
            {
                Transform transform = actor.transform;

                Vector3 scale = transform.localScale;

                if(LookAtTarget)
                {
                    // The comparison is strict, so a target at exactly the same x turns the actor
                    // left; e.g. scale.x 2 with the target on the left becomes -2.
                    scale.x = LookAtTarget.position.x > transform.position.x ? 
                        Mathf.Abs(scale.x) : -Mathf.Abs(scale.x);
                }
                else
                {
                    scale.x = LookAtRight ? 
                        Mathf.Abs(scale.x) : -Mathf.Abs(scale.x);
                }

                transform.localScale = scale;
            }
        }

        public override void Reverse(GameObject actor)
        {
            
        }
    }
}
