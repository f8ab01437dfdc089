/*
 * Sets up a zone when it is enabled and deactivates it once KingGelatoController has moved well
 * past it. An object whose IsInstance is false records each parallax layer's offset from the main
 * camera in Start and then turns itself off; objects with IsInstance set place their layers using
 * those offsets. On enable each active crystal gets a mudjin from KingGelatoController, kept at
 * the same index, and an unblocked weapon hit on that crystal asks the controller to attack with
 * its mudjin.
 */
using UnityEngine;

namespace Pankapu
{
    public class KingGelatoRunnerZone : GameElement
    {
        #region Fields
        public Vector2 Size = new Vector2(10, 10);
        public BraveryCrystal[] MudjinCrystals;
        public StuckOnWallActorMovementBehaviour[] StuckOnWallBehaviour;
        public Parallax[] Parallaxes;
        public GameObject LifeOrb;

        /// <summary>
        /// Filled in Start on the object whose IsInstance is false; indexed like Parallaxes.
        /// </summary>
        [HideInInspector]
        public Vector3[] ParallaxesOffset;
        public GameObject StartCrystals;

        /// <summary>
        /// Same indices as MudjinCrystals; slots for crystals inactive at enable stay null.
        /// </summary>
        private KingGelatoMudjin[] m_mudjins;
        #endregion

        #region Properties
        public bool IsInstance { get; set; }
        #endregion

        #region Monobehaviour

        protected override void Start()
        {
            base.Start();

            if (!IsInstance)
            {
                ParallaxesOffset = new Vector3[Parallaxes.Length];
                for (int i = 0; i < Parallaxes.Length; ++i)
                {
                    Vector3 pos = InSceneSingleton<GameManager>.Singleton.MainCamera.Position - Parallaxes[i].Position;
                    // z is dropped so adding the offset later keeps each layer's own depth.
                    pos.z = 0;
                    ParallaxesOffset[i] = pos;
                }

                gameObject.SetActive(false);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            MudjinCrystals = null;
            StuckOnWallBehaviour = null;
            Parallaxes = null;
            LifeOrb = null;
            ParallaxesOffset = null;
            StartCrystals = null;
            m_mudjins = null;
        }
        #endregion

        #region GameElement Callback

        protected override void OnEnable()
        {
            base.OnEnable();

            for (int i = 0; i < Parallaxes.Length; ++i)
            {
                Parallax p = Parallaxes[i];
                // An inactive layer is only switched on here; an active one is re-initialised,
                // shifted by its recorded offset when IsInstance is true.
                if (!p.gameObject.activeSelf)
                {
                    p.gameObject.SetActive(true);
                }
                else
                {
                    p.Initialize(IsInstance, IsInstance ? p.transform.position + ParallaxesOffset[i] : Vector3.zero);
                }
            }

            LifeOrb.SetActive(false);
            if (StartCrystals)
            {
                StartCrystals.SetActive(false);
            }

            // Rebuilt on every enable, so mudjins from an earlier enable are no longer tracked
            // here.
            m_mudjins = new KingGelatoMudjin[MudjinCrystals.Length];
            for (int i = 0; i < MudjinCrystals.Length; ++i)
            {
                BraveryCrystal c = MudjinCrystals[i];

                if (c.gameObject.activeInHierarchy)
                {
                    m_mudjins[i] = KingGelatoController.Singleton.GenerateMudjin(c.transform.position);
                }
            }

            for (int i = 0; i < StuckOnWallBehaviour.Length; ++i)
            {
                StuckOnWallBehaviour[i].ComputePath();
            }

            if (MudjinCrystals.Length > 0)
            {
                // Zones without crystals never subscribe; OnDisable checks the same length so
                // adding and removing stay paired.
                EventDispatcher.Singleton.addEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, onWeaponHitEventHandler);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (MudjinCrystals.Length > 0)
            {
                EventDispatcher.Singleton.removeEventHandler(EEventType.WeaponHit, EventDispatcher.EPriority.Condition, onWeaponHitEventHandler);
            }
        }

        public override void Run()
        {
            base.Run();

            // Deactivates once the zone's right edge is more than 10 units left of the controller,
            // e.g. a zone at x 0 with width 10 goes when the controller passes x 20.
            if (Position.x + Size.x < KingGelatoController.Singleton.Position.x - 10)
            {
                gameObject.SetActive(false);
            }
        }

        private void onWeaponHitEventHandler(PankapuEventArgs args)
        {
            WeaponHitEvent weaponHit = args.Event as WeaponHitEvent;
            // Index -1 means the hit target is not one of this zone's crystals.
            int id = System.Array.IndexOf<GameElement>(MudjinCrystals, weaponHit.Target);

            if (id != -1 && !weaponHit.IsBlocked)
            {
                // Slots of crystals that were inactive at enable are null; Unity's bool check also
                // treats a destroyed mudjin as absent.
                if (m_mudjins[id])
                {
                    KingGelatoMudjin mudjin = m_mudjins[id];
                    KingGelatoController.Singleton.MudjinAttack(mudjin);
                }
            }
        }
        #endregion
    }
}
