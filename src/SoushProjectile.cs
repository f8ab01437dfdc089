/*
 * Moves a Soush projectile horizontally at Speed in its facing direction on each run until it
 * impacts. A send-back flips its facing so it travels back the other way. An impact stops the
 * movement, sets the Animator's impact flag and plays the impact sound.
 */
namespace Pankapu
{
    public class SoushProjectile : Projectile
    {
        // Inspector
        public UnityEngine.Animator Animator;
        public FMODUnity.StudioEventEmitter ImpactEmitter;

        // Public Vars
        public float Speed { get; set; }

        // Private Vars
        private bool m_isAlive;

        // Init Methods
        public override void Initialize()
        {
            base.Initialize();
            this.m_isAlive = true;
        }

        // Run
        public override void RunImpl(float deltaTime)
        {
            if(this.m_isAlive == true)
            {
                UnityEngine.Vector3 position = this.Position;
                // Speed is a magnitude and the sign comes from the facing. For example, Speed 2
                // facing left over a deltaTime of 0.5 moves x by -1.
                float speed = this.LookingToTheRight ? this.Speed : -this.Speed;

                position.x += speed * deltaTime;

                this.Position = position;
            }
        }

        // SendBack/Impact
        protected override void sendBackImpl(UnityEngine.Vector3 normal)
        {
            this.LookingToTheRight = !this.LookingToTheRight;
        }
        protected override void impactImpl()
        {
            this.m_isAlive = false;
            this.Animator.SetBool("impact", true);
            this.ImpactEmitter.Play();
        }
    }
}
