/*
 * Makes a ground carry, lift and push grounded elements as it moves. The Position and
 * LocalPosition setters pass each world-space move to checkMovement before applying it. On an
 * upward move, checkMovement asks elements just above to test whether they land on it. If the
 * object sits on the Obstacle layer and EnablePush is true, it pushes elements in its path
 * vertically and horizontally. It then moves every element grounded on it by the full offset. One
 * static collider buffer is shared by every instance.
 */
using UnityEngine;
using Pankapu.Helper;

namespace Pankapu
{
  [RequireComponent(typeof(Collider2D))]
  public class MovingGround : Ground
  {
    public bool EnablePush { get; set; }

    /// <summary>
    /// Holds at most 20 results per query, so overlaps beyond 20 are ignored. Every query in every
    /// instance reuses it, so each loop reads its results before the next query runs.
    /// </summary>
    private static Collider2D[] m_collisions = new Collider2D[20];

    private int m_positionLayer;
    private int m_obstacleLayer;
    protected Collider2D m_collider;
    private bool m_isObstacle;

    public override Vector3 Position
    {
      get { return base.Position; }
      set
      {
        // Moves made while the collider is disabled skip all carry and push checks; the
        // LocalPosition setter has no such check.
        if (m_collider.enabled)
        {
          checkMovement(value - m_transform.position);
        }
        base.Position = value;
      }
    }

    public override Vector3 LocalPosition
    {
      get { return base.LocalPosition; }
      set
      {
        // The local delta is turned into a world-space vector through the parent, so checkMovement
        // always gets world offsets.
        checkMovement(m_transform.parent != null ? m_transform.parent.TransformVector(value - m_transform.localPosition) : value - m_transform.localPosition);
        base.LocalPosition = value;
      }
    }

    protected override void Awake()
    {
      base.Awake();

      m_collider = GetComponent<Collider2D>();
      EnablePush = true;
      // Both fields are single-bit masks built from layer indices, for use with Physics2D queries.
      m_positionLayer = 1 << LayerMask.NameToLayer("Position");
      m_obstacleLayer = 1 << LayerMask.NameToLayer("Obstacle");
      // True only when this object's own layer is the Obstacle layer.
      m_isObstacle = (m_obstacleLayer & 1 << gameObject.layer) > 0;
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      m_collider = null;
    }

    public virtual void checkMovement(Vector3 positionOffset)
    {
      if (positionOffset.y > 0)
      {
        Bounds bound = m_collider.bounds;
        Vector3 min = bound.min;
        Vector3 max = bound.max;

        // The probe reaches at least 0.15 above the top and is shifted sideways with the move. For
        // example, a rise of 0.05 still probes 0.15 up.
        max.y += Mathf.Max(0.15f, positionOffset.y);

        min.x += positionOffset.x;
        max.x += positionOffset.x;

        int count = Physics2D.OverlapAreaNonAlloc(min, max, m_collisions, m_positionLayer);

        for (int i = 0; i < count; i++)
        {
          var collider = m_collisions[i];

          IGroundedGameElement groundedElement;
          // Elements already grounded on this object are skipped here and in both push loops; they
          // are moved by MoveWithGround below.
          if (Pankapu.Helper.ColliderUtils.TryGetPositionCollider(collider, out groundedElement) && groundedElement.Ground != gameObject)
          {
            groundedElement.CheckMovingGround(m_collider, positionOffset);
          }
        }
      }

      if (m_isObstacle && EnablePush)
      {
        if (positionOffset.y != 0)
        {
          Bounds bound = m_collider.bounds;
          Vector2 min = new Vector2(bound.min.x, bound.center.y);
          // The probe runs from the vertical center to the leading edge plus the move. For
          // example, moving down by 0.2 covers center.y to min.y − 0.2.
          Vector3 max = new Vector2(bound.max.x, positionOffset.y < 0 ? bound.min.y + positionOffset.y : bound.max.y + positionOffset.y);

          int count = Physics2D.OverlapAreaNonAlloc(min, max, m_collisions, m_positionLayer);


          for (int i = 0; i < count; i++)
          {
            var collider = m_collisions[i];

            IGroundedGameElement groundedElement;
            if (Pankapu.Helper.ColliderUtils.TryGetPositionCollider(collider, out groundedElement) && groundedElement.Ground != gameObject)
            {
              // Moving down, elements whose top lies above this ground's bottom are skipped.
              // Moving up, elements whose bottom lies below its top are skipped. Only elements
              // fully on the far side of the leading face get pushed.
              if (positionOffset.y < 0 && groundedElement.PositionColliderBounds.max.y - bound.min.y > 0)
              {
                continue;
              }
              else if (positionOffset.y > 0 && groundedElement.PositionColliderBounds.min.y - bound.max.y < 0)
              {
                continue;
              }

              groundedElement.PushedByGround(this, m_collider, new Vector3(0, positionOffset.y, 0));
            }
          }
        }

        if (positionOffset.x != 0)
        {
          Bounds bound = m_collider.bounds;
          Vector2 min = new Vector2(bound.center.x, bound.min.y);
          // The probe runs from the horizontal center to the leading side edge extended by the
          // move.
          Vector2 max = new Vector2(positionOffset.x > 0 ? bound.max.x + positionOffset.x : bound.min.x + positionOffset.x, bound.max.y);

          int count = Physics2D.OverlapAreaNonAlloc(min, max, m_collisions, m_positionLayer);


          for (int i = 0; i < count; i++)
          {
            var collider = m_collisions[i];

            IGroundedGameElement groundedElement;
            if (Pankapu.Helper.ColliderUtils.TryGetPositionCollider(collider, out groundedElement) && groundedElement.Ground != gameObject)
            {
              groundedElement.PushedByGround(this, m_collider, new Vector3(positionOffset.x, 0, 0));
            }
          }
        }
      }

      // Grounded elements follow the full offset after any pushes, including the horizontal part
      // of an upward move.
      for (int i = 0; i < m_groundedElements.Count; i++)
      {
        var groundedElement = m_groundedElements[i];
        groundedElement.MoveWithGround(positionOffset);
      }
    }
  }
}
