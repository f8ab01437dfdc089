/*
 * Mine projectile that, on impact, plays an explosion sound, hides itself and spawns one centred
 * Suwata bramble at its position and rotation. The empty RunImpl replaces the base per-frame
 * behaviour. Two seconds after the impact, kill clears the ground link, deactivates the mine and
 * shows its renderer again.
 */
using UnityEngine;

namespace Pankapu
{
    public class ArdourSuwataProximityMine : GravityProjectile
    {
        #region Fields
        public SpriteRenderer MineRenderer;
        public FMODUnity.StudioEventEmitter ExplosionEmitter;
        #endregion

        #region MonoBehaviourMessages
        protected override void OnDestroy()
        {
            base.OnDestroy();

            MineRenderer = null;
            ExplosionEmitter = null;
        }
        #endregion

        #region PankapuElementMessages
        public override void RunImpl(float deltaTime)
        {
        }
        #endregion

        #region Projectile
        protected override void impactImpl()
        {
            ExplosionEmitter.Play();

            MineRenderer.enabled = false;

            // Size factor 1 and zero damage for this bramble.
            SuwataBrambleManager.SpawnInfo info = new SuwataBrambleManager.SpawnInfo(SuwataLethalZone.EType.Centered, 0f, Position, 1f, 0, Owner, EAegisType.Ardour, this);

            info.EulerAngles = CachedTransform.localEulerAngles;

            // When the mine sits on ground, the bramble is given that ground transform and a
            // position expressed in the ground's local space.
            if (Ground)
            {
                info.Ground = Ground.GetComponent<Transform>();
                info.Position = info.Ground.InverseTransformPoint(info.Position);
            }

            SuwataBrambleManager.Singleton.Spawn(new SuwataBrambleManager.SpawnInfo[] { info });

            // Unity's Invoke finds the method by its name string, so renaming kill breaks this
            // call without any compile error.
            Invoke("kill", 2f);
        }
        #endregion

        #region Methods
        private void kill()
        {
            ClearGround();

            gameObject.SetActive(false);
            // Shown again after deactivation so the next use of the object starts visible.
            MineRenderer.enabled = true;
        }
        #endregion
    }
}
