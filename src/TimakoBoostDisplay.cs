/*
 * Mirrors a damage boost's enabled state onto a set of particle systems. Awake subscribes to the
 * boost's state-change event, and both that event and OnEnable call checkState. checkState plays
 * every particle system while the boost is enabled and stops each one otherwise.
 */
using UnityEngine;
using System;

namespace Pankapu
{
    public class TimakoBoostDisplay : MonoBehaviour
    {
        // ------------------------------------------------------
        // Properties
        // ------------------------------------------------------
        public BraveryTimakoDamageBoost Boost;
        public ParticleSystem[] Particles;

        // ------------------------------------------------------
        // Initialization
        // ------------------------------------------------------
        private void Awake()
        {
            this.Boost.DamageBoostStateChanged += onDamageBoostStateChangedEventHandler;
        }

        private void OnDestroy()
        {
            // Unsubscribes only while Boost is still set, so teardown with an unset reference does
            // not throw.
            if (this.Boost != null) { this.Boost.DamageBoostStateChanged -= onDamageBoostStateChangedEventHandler; }
            this.Boost = null;
            this.Particles = null;
        }

        private void OnEnable()
        {
            // Syncs the particles with the current boost state as soon as the object becomes
            // active, without waiting for a state-change event.
            this.checkState();
        }

        // ------------------------------------------------------
        // Events
        // ------------------------------------------------------
        private void onDamageBoostStateChangedEventHandler(System.Object sender, EventArgs e)
        {
            this.checkState();
        }

        // ------------------------------------------------------
        // Helpers
        // ------------------------------------------------------
        private void checkState()
        {
            if (this.Boost.DamageBoostEnabled)
            {
                for (int i = 0; i < this.Particles.Length; i++) { this.Particles[i].Play(); }
            }
            else
            {
                for (int i = 0; i < this.Particles.Length; i++) { this.Particles[i].Stop(); }
            }
        }
    }
}
