/*
 * Trigger relay on a 2D collider. It forwards enter, stay and exit contacts to its HittingWeapon,
 * passing itself so the weapon knows which collider touched. Each callback is skipped when the
 * matching trigger flag from the base class is off.
 */
using UnityEngine;
using System;

namespace Pankapu
{
    /// <summary>
    /// Ensures a Collider2D exists on the object, so the GetComponent fallback in Awake finds one.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class WeaponCollider : GameElement
    {
        public HittingWeapon Weapon;
        public Collider2D Collider;
        
        /// <summary>
        /// Casting -1 sets every bit, so all three hit types are on by default.
        /// </summary>
        [EnumFlagAttribute]
        public EHitType HitType = (EHitType) (-1);
        
        [Flags]
        public enum EHitType
        {
            HitActor = 1 << 0,
            HitObstacle = 1 << 1,
            AsProjectile = 1 << 2
        }
        
        protected override void Awake()
        {
            // base.Awake runs only in play mode, while the collider lookup below runs in any case.
            if (Application.isPlaying)
                base.Awake();
            
            // A collider assigned in the inspector is kept; only an empty field is filled.
            if (! Collider)
                Collider = GetComponent<Collider2D>();
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();

            Weapon = null;
            Collider = null;
        }
        
        ////////////////////////
        // MonoBehaviour Unity//
        ////////////////////////
        
        private void OnTriggerEnter2D(Collider2D collider) 
        {
            if (! triggerEnterEnabled)
                return;
            
            Weapon.TriggerEnter(this, collider);
        }
        
        private void OnTriggerStay2D(Collider2D collider) 
        {
            if (! triggerStayEnabled)
                return;
            
            Weapon.TriggerStay(this, collider);
        }
        
        private void OnTriggerExit2D(Collider2D collider) 
        {
            if (! triggerExitEnabled)
                return;
            
            Weapon.TriggerExit(this, collider);
        }
    }
}
