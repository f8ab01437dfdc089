/*
 * Places, scales and sorts a shadow sprite for a grounded target once per late update. When the
 * target stands on ground, the shadow sits at its feet and takes the sorting of the ground's
 * ShadowSortingOrder. That component is looked up once per new ground and reused while the ground
 * stays the same. In the air, the ground distance comes from the sibling ShadowProjection, or from
 * the circle collider under circular gravity, and the shadow is moved down and shrunk by it. Awake
 * stores the initial scale and sorting so they can be restored when no sorting source is found.
 */
using UnityEngine;

namespace Pankapu
{
    /// <summary>
    /// Target is read in LateRun without a null check, so it must be assigned before the first late
    /// update.
    /// </summary>
    [RequireComponent(typeof(ShadowProjection))]
    public abstract class  GroundedElementShadow : GameElement
    {
        /// <summary>
        /// May be left null; LateRun then treats gravity as Normal and uses the collider
        /// projection.
        /// </summary>
        public GravityBehaviourSelector GravityBehaviourSelector;

        public ShadowProjection ShadowProjection;

        public SpriteRenderer Renderer;

        /// <summary>
        /// Search reach for the projection; the shadow scale reaches its 0.2 floor at 80% of this
        /// distance.
        /// </summary>
        public float MaxGroundProjection = 8;

        /// <summary>
        /// Cleared whenever the target is airborne, so landing again on the same ground fetches its
        /// component afresh.
        /// </summary>
        private GameObject m_previousGround;

        private ShadowSortingOrder m_previousGroundShadowSortingOrder;

        private Vector3 m_initialScale;

        private int m_initialSortingLayer;

        private int m_initialSortingOrder;

	    public IGroundedGameElement Target
	    {
		    get;
		    set;
	    }

        protected override void Awake()
        {
            base.Awake();

            // Kept as the base so each frame scales from it instead of compounding the previous
            // frame's scale.
            m_initialScale = CachedTransform.localScale;

            m_initialSortingLayer = Renderer.sortingLayerID;

            m_initialSortingOrder = Renderer.sortingOrder;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            GravityBehaviourSelector = null;

            ShadowProjection = null;

            Renderer = null;

            m_previousGround = null;

            m_previousGroundShadowSortingOrder = null;
        }

        public override bool HasLateRun { get { return true; } }
        public override void LateRun()
        {
            base.LateRun();

            if (Renderer.enabled)
            { 
                bool result = false;
                Vector2 distance;
                ShadowSortingOrder shadowSortingOrder = null;

                bool hideShadow = false;
                if (Target.IsGrounded)
                {
                    // GetComponent runs only when the ground changes; otherwise the cached result
                    // is reused, even when it is null.
                    if(Target.Ground != m_previousGround)
                    {
                        shadowSortingOrder = Target.Ground.GetComponent<ShadowSortingOrder>();
                        m_previousGroundShadowSortingOrder = shadowSortingOrder;
                        m_previousGround = Target.Ground;
                    }
                    else
                    {
                        shadowSortingOrder = m_previousGroundShadowSortingOrder;
                    }

                    result = true;

                    // On intangible ground the shadow goes to the top of the ground collider's
                    // bounds at full size, instead of to the feet.
                    if (Target.IntangibleGround)
                    { 
                        var bounds = Target.GroundCollider.bounds;

                        // Signed: positive when the bounds top is above the target, and kept that
                        // way because hideShadow is set.
                        distance = new Vector2(0, bounds.max.y - Target.Position.y);

                        hideShadow = true;
                    }
                    else
                    {
                        distance = Vector2.zero;
                    }
                }
                else
                { 
                    GroundType groundType = null;

                    // A null selector or Normal gravity uses the collider projection along the
                    // target's gravity; only Circle is handled otherwise, and any other type
                    // throws.
                    if (GravityBehaviourSelector == null ||  GravityBehaviourSelector.SelectedBehaviour.BehaviourType == AbstractGravityBehaviour.EGravityBehaviourType.Normal)
                    {
                        result = ShadowProjection.ComputeProjection(Target.GravityDirection, MaxGroundProjection, out distance, out groundType, out shadowSortingOrder);
                    }
                    else
                    {
                        switch (GravityBehaviourSelector.SelectedBehaviour.BehaviourType)
                        {
                            case AbstractGravityBehaviour.EGravityBehaviourType.Circle:
                                result = true;
                                CircleGravityBehaviour gravityBehaviour = GravityBehaviourSelector.SelectedBehaviour as CircleGravityBehaviour; 

                                // Height above the circle surface is the distance to its centre
                                // minus its radius, e.g. 5 from the centre with radius 3 gives 2.
                                distance = new Vector2(0, (Target.Position - gravityBehaviour.CircleColliderTransform.position).magnitude  - gravityBehaviour.CircleCollider.radius);

                                break;
                            default: throw new System.NotSupportedException();
                        }
                    }

                    // groundType is only filled by the projection, so in the Circle case the
                    // shadow is never hidden.
                    hideShadow = groundType ? groundType.Intangible : false;

                    m_previousGround = null;
                }


                if (result)
                { 
                    // Normally the shadow drops by the absolute distance; hidden shadows keep the
                    // signed y so they can sit above the origin.
                    LocalPosition = new Vector3(LocalPosition.x, hideShadow ? distance.y : -Mathf.Abs(distance.y), LocalPosition.z);

                    // With MaxGroundProjection 8, distance 2 gives 1 - 0.25 = 0.75, and distance 7
                    // gives 0.125, which is clamped to 0.2.
                    float deltaSize = hideShadow ? 1 : Mathf.Max(0.2f, 1 - distance.magnitude / MaxGroundProjection);

                    CachedTransform.localScale = m_initialScale * deltaSize;
                }
                else
                { 
                    // A failed projection, or a HideShadow hit, shrinks the shadow to zero instead
                    // of disabling the renderer.
                    CachedTransform.localScale = Vector3.zero;
                }

                if (shadowSortingOrder)
                {
                    Renderer.sortingLayerID = shadowSortingOrder.Renderer.sortingLayerID;
                    // One above the ground's order, so the shadow draws over that ground in the
                    // same layer.
                    Renderer.sortingOrder = shadowSortingOrder.Renderer.sortingOrder + 1;
                }
                else
                {
                    Renderer.sortingLayerID = m_initialSortingLayer;
                    Renderer.sortingOrder = m_initialSortingOrder;
                }
            }
        }
    }
}
