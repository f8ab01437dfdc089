/*
 * Turns a rectangular trigger area into quicksand. Elements that enter while airborne, or leave
 * the ground inside it, get a slowing QuicksandAction. Each Run also gives a jump-height modifier
 * to elements sunk past a set depth, and sets life points to zero for elements whose top is under
 * the surface. Trigger enter and exit keep m_elementsInside and the per-element action maps in
 * step, and the GroundChange listener is held only while something is inside. UpdateSize fits the
 * collider, the Ferr2D outline and the surface particles to Size.
 */
using System.Collections.Generic;
using UnityEngine;
using Pankapu.Helper;

namespace Pankapu
{
    /// <summary>
    /// Awake, and with it UpdateSize, also runs in the editor, so the collider, outline and
    /// particles follow Size outside play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class Quicksand : GameElement
    {
        public BoxCollider2D PositionCollider;
        public Ferr2D_Path[] Ferr2D;
        /// <summary>
        /// Horizontal inset applied to both sides of every Ferr2D outline; the bottom and top
        /// offsets are added to the lower and upper edge heights.
        /// </summary>
        public float Ferr2DHorizontalOffset = 0;
        public float Ferr2DBottomOffset;
        public float Ferr2DTopOffset;

        [Header("Particles")]
        public Transform ParticlesTransform;
        public ParticleSystem Particles;
        public float ParticlesVerticalOffset = 0;


        [Range(0, 8)]
        public float SpeedModifier = 1;

        [Range(0, 4)]
        public float JumpHeightModifier = 1;
        /// <summary>
        /// Depth below the collider's top edge that an element's bottom must pass before
        /// JumpHeightModifier applies to it.
        /// </summary>
        public float JumpHeightModifierPosition = 0.5f;


        [Range(-10, 0)]
        public float FallingVelocity = -0.5f;

        public Vector2 Size = Vector2.one;
        /// <summary>
        /// Size last applied by UpdateSize; it starts at zero, so the first call applies any
        /// non-zero Size.
        /// </summary>
        private Vector2 m_generatedSize = Vector2.zero;
        public float ParticlesByUnit = 10;

        /// <summary>
        /// Slowing action per element, created only for elements that are off the ground while
        /// inside the zone.
        /// </summary>
        private Dictionary<IGroundedGameElement, AbstractAction> m_actions = new Dictionary<IGroundedGameElement, AbstractAction>();
        /// <summary>
        /// A List, not a set: each trigger enter adds an entry and each exit removes one, so an
        /// element counts as inside until its entries are gone.
        /// </summary>
        private List<IGroundedGameElement> m_elementsInside = new List<IGroundedGameElement>();

        /// <summary>
        /// Jump-height actions per element, started and stopped by Run by depth and also stopped by
        /// stopActions.
        /// </summary>
        private Dictionary<IGroundedGameElement, JumpHeightChangeAction> m_jumpHeightChangeActions = new Dictionary<IGroundedGameElement, JumpHeightChangeAction>();

        /// <summary>
        /// Keeps the listener from being registered or removed twice.
        /// </summary>
        private bool m_hasGroundChangeListener;


        #region Unity API

        protected override void Awake()
        {
            base.Awake();

            this.UpdateSize();


        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // Forgets all tracked elements and stops their actions, so nothing stays slowed or
            // jump-modified once the zone is disabled.
            m_elementsInside.Clear();
            this.clearAllActions();
            this.removeGroundChangeListener();


        }

        /// <summary>
        /// Stops every action in both maps before clearing them, so pooled actions are not left
        /// running.
        /// </summary>
        private void clearAllActions()
        {
            foreach (var item in m_actions)
            {
                item.Value.Stop();
            }

            m_actions.Clear();

            foreach (var item in m_jumpHeightChangeActions)
            {
                item.Value.Stop();
            }

            m_jumpHeightChangeActions.Clear();
        }

        #endregion Unity API


        #region Events Handler

        private void addGroundChangeListener()
        {
            if (!m_hasGroundChangeListener)
            {
                EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, this.onGroundChangeEventHandler);
                m_hasGroundChangeListener = true;
            }
        }

        private void removeGroundChangeListener()
        {
            if (m_hasGroundChangeListener)
            {
                EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, this.onGroundChangeEventHandler);
                m_hasGroundChangeListener = false;
            }
        }

        #endregion Events Handler


        #region IGameElement

        public override void Run()
        {
            base.Run();

            foreach (var item in m_elementsInside)
            {
                JumpHeightChangeAction jumpHeightChange;
                bool hasAction = m_jumpHeightChangeActions.TryGetValue(item, out jumpHeightChange);



                // Example: surface top at y 5 and JumpHeightModifierPosition 0.5 give a threshold
                // of 4.5; a bottom at 4.2 starts the modifier, and rising to 4.6 stops it.
                bool help = (item.PositionColliderBounds.min.y < this.PositionCollider.bounds.max.y - this.JumpHeightModifierPosition);
                if (help && !hasAction)
                {
                    jumpHeightChange = ActionPool<JumpHeightChangeAction>.GetAction();
                    jumpHeightChange.Target = item;
                    jumpHeightChange.Modifier = this.JumpHeightModifier;
                    jumpHeightChange.Start();

                    m_jumpHeightChangeActions.Add(item, jumpHeightChange);
                }
                else if (!help && hasAction)
                {
                    jumpHeightChange.Stop();
                    m_jumpHeightChangeActions.Remove(item);
                }

                // The element's top is below the surface, so it is fully submerged; a new pooled
                // FeatureChangeAction setting LifePoints to 0 is started on each Run while this
                // holds.
                if (item.PositionColliderBounds.max.y < this.PositionCollider.bounds.max.y)
                {
                    FeatureChangeAction action = ActionPool<FeatureChangeAction>.GetAction();
                    action.Target = item;
                    action.FeatureType = EFeatureType.LifePoints;
                    action.Operation = EOperationType.Set;
                    action.BaseModifier = 0;
                    action.Reason = EFeatureChangeReason.Quicksand;
                    action.Source = this;
                    action.Start();
                }
            }
        }

		#endregion IGameElement


		#region Physics Events

		private void OnTriggerEnter2D(Collider2D collider)
		{
			if( !this.triggerEnterEnabled ) return;

			IGroundedGameElement element;
			if( collider.TryGetPositionCollider( out element ) )
			{
				// A grounded element gets no slowing action here; the GroundChange handler adds
				// one once it leaves the ground.
				m_elementsInside.Add( element );

				if( !element.IsGrounded )
				{
					createAction( element );
				}

				// The listener is needed as soon as one element is inside, because slowing depends
				// on later ground changes.
				addGroundChangeListener();
			}
		}

		private void OnTriggerExit2D(Collider2D collider)
		{
			if( !this.triggerExitEnabled ) return;

			IGroundedGameElement element;
			if( collider.TryGetPositionCollider( out element ) )
			{
				m_elementsInside.Remove( element );

				// The listener is dropped only when the last tracked entry has left.
				if( m_elementsInside.Count == 0 )
				{
					removeGroundChangeListener();
				}

				stopActions( element );
			}
		}
		#endregion Physics Events



		/// <summary>
		/// Stops and forgets both actions of one element; either may be missing, and then it is
		/// skipped.
		/// </summary>
		private void stopActions(IGroundedGameElement element)
		{
			AbstractAction action;
			if (m_actions.TryGetValue(element, out action))
			{
				action.Stop();
				m_actions.Remove(element);
			}

			JumpHeightChangeAction jumpHeightAction;
			if (m_jumpHeightChangeActions.TryGetValue(element, out jumpHeightAction))
			{
				jumpHeightAction.Stop();
				m_jumpHeightChangeActions.Remove(element);
			}
		}

		private void createAction(IGroundedGameElement element)
		{
			// The check keeps one slowing action per element, since both trigger entry and later
			// ground changes can request one.
			if (!m_actions.ContainsKey(element))
			{
				var action = ActionPool<QuicksandAction>.GetAction();
				action.Source = this;
				action.Target = element;
				action.SpeedModifier = this.SpeedModifier;
				action.Start();

				m_actions.Add(element, action);
			}
		}

        #region Events Handler

        private void onGroundChangeEventHandler(PankapuEventArgs args)
        {
            GroundChangeEvent groundEvent = args.Event as GroundChangeEvent;
            // A null NewGround means the element became airborne inside the zone, so it is slowed.
            // Landing on any other ground stops both its actions. Landing on this quicksand object
            // itself leaves them as they are.
            if (m_elementsInside.Contains(groundEvent.Target))
            {
                if (groundEvent.NewGround == null)
                {
                    this.createAction(groundEvent.Target);
                }
                else if (groundEvent.NewGround != this.gameObject)
                {
                    this.stopActions(groundEvent.Target);
                }
            }
        }

        #endregion Events Handler


        public void UpdateSize()
        {
            // Returns early when Size is unchanged, so changing only the offsets does not
            // regenerate the outline or particles.
            if (m_generatedSize == this.Size)
                return;

            m_generatedSize = this.Size;

            this.PositionCollider.size = this.Size;
            this.PositionCollider.offset = Vector2.zero;

			for (int i = 0; i < this.Ferr2D.Length; i++)
			{
                // Vertices go bottom-left, top-left, top-right, bottom-right, so each path needs
                // at least four pathVerts. Example: Size (4,2), horizontal 0.1, bottom -0.2, top
                // 0.3 give (-1.9,-1.2), (-1.9,1.3), (1.9,1.3), (1.9,-1.2).
                this.Ferr2D[i].pathVerts[0] = new Vector2(-this.Size.x * 0.5f + this.Ferr2DHorizontalOffset, -this.Size.y * 0.5f + this.Ferr2DBottomOffset);
                this.Ferr2D[i].pathVerts[1] = new Vector2(-this.Size.x * 0.5f + this.Ferr2DHorizontalOffset, +this.Size.y * 0.5f + this.Ferr2DTopOffset);
                this.Ferr2D[i].pathVerts[2] = new Vector2(+this.Size.x * 0.5f - this.Ferr2DHorizontalOffset, +this.Size.y * 0.5f + this.Ferr2DTopOffset);
                this.Ferr2D[i].pathVerts[3] = new Vector2(+this.Size.x * 0.5f - this.Ferr2DHorizontalOffset, -this.Size.y * 0.5f + this.Ferr2DBottomOffset);

                this.Ferr2D[i].UpdateDependants(false);
            }

            // Particles sit on the top edge and spread over half the width; emission grows with
            // width, so 10 per unit on a width of 4 gives 40 per second.
            this.ParticlesTransform.localPosition = new Vector3(0, this.Size.y * 0.5f + this.ParticlesVerticalOffset);
            var shape = this.Particles.shape;
            shape.radius = this.Size.x * 0.5f;

            var emission = this.Particles.emission;
            emission.rateOverTime = this.ParticlesByUnit * Size.x;
        }
    }

}
