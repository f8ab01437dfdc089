/*
 * Final zone for the boss's last phase. Start records each parallax layer's XY offset from the
 * camera, then hides the zone. The controller later moves the zone into place, activates it and
 * calls Initialize. Initialize re-initialises each active parallax at its position plus that
 * stored offset and recomputes the paths of the wall-stuck behaviours.
 */
using UnityEngine;

namespace Pankapu
{
    public class KingGelatoEndZone : MonoBehaviour
    {
        #region Attributes
        /// <summary>
        /// Position de la référence de King Gelatho se fera en batard sur le joueur si celui-ci passe devant.
        /// </summary>
        public Transform KingGelathTargetPosition;
        public StuckOnWallActorMovementBehaviour[] StuckOnWallBehaviour;
        public Parallax[] Parallaxes;
        public Vector3[] ParallaxesOffset;
        #endregion Attributes

        #region Methods
        // Use this for initialization
        void Start()
        {
            // The array is rebuilt here, so any inspector values are replaced.
            ParallaxesOffset = new Vector3[Parallaxes.Length];
            for(int iPara = 0; iPara < Parallaxes.Length; iPara++)
            {
                Vector3 parallaxOffset = InSceneSingleton<GameManager>.Singleton.MainCamera.Position - Parallaxes[iPara].Position;
                // Only the XY offset is kept; each layer's own depth is left untouched.
                parallaxOffset.z = 0.0f;
                ParallaxesOffset[iPara] = parallaxOffset;
            }
            // The zone stays hidden until KingGelatoController.generateNextZone activates it.
            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            KingGelathTargetPosition = null;
            StuckOnWallBehaviour = null;
            Parallaxes = null;
        }

        public void Initialize()
        {
            for(int iPara = 0; iPara < Parallaxes.Length; iPara++)
            {
                Parallax parallax = Parallaxes[iPara];
                // Inactive layers are just activated and skip the stored-offset initialisation.
                if(!parallax.gameObject.activeSelf)
                {
                    //Enable initialization
                    parallax.gameObject.SetActive(true);
                    continue;
                }
                // Uses the offset recorded in Start, so this must run after Start has filled
                // ParallaxesOffset.
                parallax.Initialize(true, parallax.transform.position + ParallaxesOffset[iPara]);
            }

            for(int i = 0; i < StuckOnWallBehaviour.Length; i++)
            {
                StuckOnWallBehaviour[i].ComputePath();
            }
        }
        #endregion Methods
    }
}
