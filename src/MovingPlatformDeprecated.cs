/*
 * Moves a platform along a graph of Points, stored as offsets from InitialPosition, linked by
 * Edges. Each edge is traced as a line, a semicircle or a quadratic Bézier, with separate
 * durations and pauses per travel direction. PhysicRun does the work: on the first active frame it
 * starts at StartEdge, then times travel, pauses at the destination point and picks the next edge.
 * It samples the position on the current edge's shape and lifts airborne gravity actors when
 * moving up. AddPoint, AddEdge, RemovePoint, RemoveEdge and the Update*Count methods edit the
 * arrays while keeping edge indices valid. A GroundChange event can switch IsActive on.
 */
using UnityEngine;
using Pankapu.Helper;
using System;
using System.Collections.Generic;

namespace Pankapu
{
  /// <summary>
  /// Platform will follow the path set with edges (linear, bezier, semi circle...)
  /// This kind of platform will check if it should move Actor out of the way.
  /// Actor and MovingPlatformDeprecated do not get along well (eg: pushing Actor close to the ground will act as if Actor is clipping inside the ground)
  /// </summary>
  [RequireComponent(typeof(Collider2D))]
  [AddComponentMenu("")]
  [Obsolete("Use the new MovingPlatform instead")]
  public class MovingPlatformDeprecated : GameElement
  {
    public bool IsActive;
    public bool GroundActiveTrigger;
    protected Edge.EDirection[] m_directionsBackup;

    [System.Serializable]
    public class Point
    {
      public Vector2 Position;
      [Tooltip("Pause lors du passage sur le point")]
      public float Pause;
      [Tooltip("Pause lors du passage sur le point lorsque la direction du déplacement de la plateforme est inversée")]
      public float PauseReverse;

      /// <summary>
      /// Clones position and both pauses; UpdatePointsCount uses it to fill new slots from the last
      /// point.
      /// </summary>
      public Point(Point other)
      {
        Position = other.Position;
        Pause = other.Pause;
        PauseReverse = other.PauseReverse;
      }

      public Point()
      {
        Pause = 0;
        PauseReverse = 0;
      }
    }

    [System.Serializable]
    public class Edge
    {
      public int Point1;
      public int Point2;
      public EDirection Direction;
      public EType Type;
      public bool SemiCirclePositiveAngle;
      public Vector2 ControlPoint;
      public int BezierPrecision;
      public float Duration;
      public float DurationReverse;
      /// <summary>
      /// BezierPoints and Distance are computed by SetCurrentEdge each time the edge becomes
      /// current, not stored in the scene.
      /// </summary>
      public Vector2[] BezierPoints { get; set; }
      public float Distance { get; set; }

      /// <summary>
      /// Copies durations, direction, semicircle side, control point and Bézier precision.
      /// </summary>
      public Edge(Edge other)
      {
        Duration = other.Duration;
        DurationReverse = other.DurationReverse;
        Direction = other.Direction;
        SemiCirclePositiveAngle = other.SemiCirclePositiveAngle;
        ControlPoint = other.ControlPoint;
        BezierPrecision = other.BezierPrecision;
      }

      public Edge()
      {
        // A new edge takes 2 s each way, runs Point1 to Point2 and samples its Bézier curve at
        // precision 10.
        Duration = 2;
        DurationReverse = 2;
        Direction = EDirection.OneTwo;
        SemiCirclePositiveAngle = true;
        ControlPoint = Vector2.zero;
        BezierPrecision = 10;
      }

      // Nested declarations.
      public enum EDirection
      {
        OneTwo,
        TwoOne,
      }

      public enum EType
      {
        Line,
        SemiCircle,
        Bezier
      }
    }
    // Fields.
    public int StartEdge { get; set; }
    /// <summary>
    /// Read only when PhysicRun first selects an edge, where it flips the direction of every edge
    /// once.
    /// </summary>
    public bool InvertEdgesDirectionOnStart { get; set; }

    // Edge/s.
    public Point[] Points;
    public Edge[] Edges;
    protected Edge m_currentEdge;
    protected int m_currentEdgeIndex;

    // Point/s.
    protected Point m_sourcePoint;
    protected int m_sourcePointIndex;
    protected Point m_destinationPoint;
    protected int m_destinationPointIndex;

    // Timer.
    protected Vector2 m_startPosition;

    /// <summary>
    /// m_positionTimer counts travel time on the current edge against m_duration. m_pauseTimer
    /// counts time spent waiting at a point against m_pauseDuration.
    /// </summary>
    protected Vector2 m_targetPosition;
    protected float m_positionTimer;
    protected float m_duration;
    protected bool m_pauseEnabled;
    protected float m_pauseTimer;
    protected float m_pauseDuration;

    /// <summary>
    /// Midpoint of the chord, used as the arc center of a semicircle edge.
    /// </summary>
    protected Vector2 m_center;

    /// <summary>
    /// Captured in Start; every point and Bézier control point is an offset from it.
    /// </summary>
    public Vector2 InitialPosition { get; protected set; }
    private Collider2D m_collider;


    /// <summary>
    /// Holds at most 20 overlaps for the upward-move check.
    /// </summary>
    private Collider2D[] m_movingUpColliders = new Collider2D[20];

    // Methods.
    protected override void Awake()
    {
      base.Awake();
      m_pauseEnabled = false;
    }

    /// <summary>
    /// Appends a point and returns its index, linking it from linkedTo when that index is valid.
    /// For example, with 3 points, AddPoint(p, 2) returns 3 and adds edge 2→3.
    /// </summary>
    public int AddPoint(Vector2 position, int linkedTo = -1)
    {
      Point pt = new Point();
      pt.Position = position;

      int indexAdded = Points.Length;
      Array.Resize(ref Points, indexAdded + 1);
      Points[indexAdded] = pt;

      if (linkedTo >= 0 && linkedTo < Points.Length)
      {
        AddEdge(linkedTo, indexAdded);
      }

      return indexAdded;
    }

    public void AddEdge(int pt1, int pt2)
    {
      if (EdgeCanBeAdded(pt1, pt2))
      {
        Edge edge = new Edge();
        edge.Point1 = pt1;
        edge.Point2 = pt2;
        Array.Resize(ref Edges, Edges.Length + 1);
        Edges[Edges.Length - 1] = edge;
      }
    }

    /// <summary>
    /// Requires two distinct, in-range indices; an existing edge between them is not checked here.
    /// </summary>
    public bool EdgeCanBeAdded(int pt1, int pt2)
    {
      return (pt1 != pt2 && pt1 >= 0 && pt1 < Points.Length && pt2 >= 0 && pt2 < Points.Length);
    }

    /// <summary>
    /// Matches in either direction.
    /// </summary>
    public bool HasEdge(int pt1, int pt2)
    {
      foreach (Edge edge in Edges)
      {
        if ((edge.Point1 == pt1 && edge.Point2 == pt2) || (edge.Point2 == pt1 && edge.Point1 == pt2))
        {
          return true;
        }
      }
      return false;
    }

    public void RemovePoint(int index)
    {
      if (Points.Length > 0 && index >= 0 && index < Points.Length)
      {
        List<int> fromPoints = new List<int>();
        List<int> toPoints = new List<int>();
        // Walks backwards so that RemoveEdge shifting later entries does not skip any edge. The
        // neighbours it collects are stored with post-removal indices.
        for (int i = Edges.Length - 1; i >= 0; i--)
        {
          Edge edge = Edges[i];
          if (edge.Point1 == index)
          {
            toPoints.Add(edge.Point2 >= index ? edge.Point2 - 1 : edge.Point2);
          }
          if (edge.Point2 == index)
          {
            fromPoints.Add(edge.Point1 >= index ? edge.Point1 - 1 : edge.Point1);
          }

          if (edge.Point1 == index || edge.Point2 == index)
          {
            RemoveEdge(i);
          }
          else
          {
            if (edge.Point1 >= index)
            {
              edge.Point1--;
            }
            if (edge.Point2 >= index)
            {
              edge.Point2--;
            }
          }
        }

        // After the points shift down, each recorded predecessor is linked to each successor. For
        // example, with edges 0→1 and 1→2, removing point 1 yields the single edge 0→1, whose new
        // point 1 is the former point 2.
        for (int i = index; i < Points.Length - 1; i++)
        {
          Points[i] = Points[i + 1];
        }

        Array.Resize(ref Points, Points.Length - 1);

        for (int i = 0; i < fromPoints.Count; i++)
        {
          for (int j = 0; j < toPoints.Count; j++)
          {
            AddEdge(fromPoints[i], toPoints[j]);
          }
        }
      }
    }

    public void RemoveEdge(int index)
    {
      // Out-of-range indices are ignored; the shrink goes through UpdateEdgesCount, which creates
      // no edges when reducing.
      if (Edges.Length > 0 && index >= 0 && index < Edges.Length)
      {
        for (int i = index; i < Edges.Length - 1; i++)
        {
          Edges[i] = Edges[i + 1];
        }
        UpdateEdgesCount(Edges.Length - 1);
      }
    }

    /// <summary>
    /// New points copy the last existing point, or take defaults when there were none. The edge
    /// count then becomes count − 1, forming a chain. For example, going from 0 to 3 points gives
    /// three default points with edges 0→1 and 1→2.
    /// </summary>
    public void UpdatePointsCount(int count, bool updateEdgeCount = true)
    {
      int pointsCount = Points.Length;
      Array.Resize<Point>(ref Points, count);
      if (pointsCount < count)
      {
        Point lastPoint = pointsCount > 0 ? Points[pointsCount - 1] : new Point();

        for (int i = pointsCount; i < count; i++)
          Points[i] = new Point(lastPoint);
      }
      if (updateEdgeCount)
      {
        UpdateEdgesCount(count > 0 ? count - 1 : 0);
      }
    }

    /// <summary>
    /// New edge i links i to i+1. Point1 is clamped to the last point, and Point2 wraps to 0 past
    /// the end. With 3 points and 3 edges, edge 2 becomes 2→0 and closes a loop. Shrinking drops
    /// trailing edges.
    /// </summary>
    public void UpdateEdgesCount(int count)
    {
      int edgesCount = Edges.Length;
      Array.Resize<Edge>(ref Edges, count);
      for (int i = edgesCount; i < Edges.Length; i++)
      {
        var edge = new Edge();
        edge.Point1 = i >= Points.Length ? Points.Length - 1 : i;
        edge.Point2 = i + 1 >= Points.Length ? 0 : i + 1;
        Edges[i] = edge;
      }
    }

    protected override void Start()
    {
      base.Start();
      InitialPosition = Position;
      m_collider = GetComponent<Collider2D>();
    }

    protected override void OnEnable()
    {
      base.OnEnable();
      // Subscribed while enabled and removed in OnDisable, so a disabled platform ignores ground
      // changes.
      EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, OnGroundChangeEventHandler);
    }

    protected override void OnDisable()
    {
      base.OnDisable();
      EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, OnGroundChangeEventHandler);
    }

    public override bool HasPhysicRun
    {
      get
      {
        return true;
      }
    }

    public override void PhysicRun()
    {
      base.PhysicRun();

      if (!IsActive)
      {
        return;
      }


      // Edge setup runs once, on the first active frame; after that m_currentEdge stays set.
      if (m_currentEdge == null)
      {
        if (InvertEdgesDirectionOnStart)
        {
          for (int i = 0; i < Edges.Length; i++)
          {
            var edge = Edges[i];

            if (edge.Direction == Edge.EDirection.OneTwo)
            {
              edge.Direction = Edge.EDirection.TwoOne;
            }
            else
            {
              edge.Direction = Edge.EDirection.OneTwo;
            }
          }
        }

        SetCurrentEdge(StartEdge);
      }

      if (m_currentEdge != null)
      {
        m_pauseTimer += Time.deltaTime;
        m_positionTimer += Time.deltaTime;

        // On reaching the end of an edge, it pauses for the destination's Pause when travelling
        // OneTwo, or PauseReverse otherwise. m_positionTimer is not reset, so the clamped
        // interpolation keeps the platform at the destination during the pause.
        if (!m_pauseEnabled && m_positionTimer > m_duration)
        {
          m_pauseEnabled = true;
          m_pauseTimer = 0;

          if (m_currentEdge.Direction == Edge.EDirection.OneTwo)
          {
            m_pauseDuration = m_destinationPoint.Pause;
          }
          else
          {
            m_pauseDuration = m_destinationPoint.PauseReverse;
          }
        }

        if (m_pauseEnabled)
        {
          if (m_pauseTimer >= m_pauseDuration)
          {
            // SelectNextEdge clears the pause and resets the position timer, so travel restarts
            // from the new edge's source.
            SelectNextEdge();
          }
        }
        else
        {
          float positionTimer = m_positionTimer;
          while (positionTimer > m_duration)
          {
            positionTimer -= SelectNextEdge();
          }
          if (positionTimer > 0)
            m_positionTimer = positionTimer;
        }

        // A zero duration snaps straight to the target point.
        if (m_duration != 0)
        {
          Vector2 position = Vector2.zero;
          switch (m_currentEdge.Type)
          {
            case Edge.EType.Line:
              position = Vector2.Lerp(m_startPosition, m_targetPosition, m_positionTimer / m_duration);
              break;
            case Edge.EType.SemiCircle:
              // The angle is measured from the +y axis, with x from sin and y from cos, and sweeps
              // π over the duration. Example: from (0,0) to (2,0), the center is (1,0) and the
              // start angle is −π/2. With SemiCirclePositiveAngle set and OneTwo, it decreases to
              // −3π/2, passing (1,−1) halfway. Travelling back retraces the same arc.
              float angle = (Mathf.PI / 2f) - Mathf.Atan2(m_startPosition.y - m_center.y, m_startPosition.x - m_center.x);
              float angleTmp = angle;
              if (m_currentEdge.SemiCirclePositiveAngle)
              {
                if (m_currentEdge.Direction == Edge.EDirection.OneTwo)
                  angleTmp -= Mathf.Lerp(0, Mathf.PI, m_positionTimer / m_duration);
                else
                  angleTmp += Mathf.Lerp(0, Mathf.PI, m_positionTimer / m_duration);
              }
              else
              {
                if (m_currentEdge.Direction == Edge.EDirection.OneTwo)
                  angleTmp += Mathf.Lerp(0, Mathf.PI, m_positionTimer / m_duration);
                else
                  angleTmp -= Mathf.Lerp(0, Mathf.PI, m_positionTimer / m_duration);
              }

              position.x = m_center.x + (Mathf.Sin(angleTmp) * (float)(Vector2.Distance(m_targetPosition, m_startPosition) / 2f));
              position.y = m_center.y + (Mathf.Cos(angleTmp) * (float)(Vector2.Distance(m_targetPosition, m_startPosition) / 2f));

              break;
            case Edge.EType.Bezier:
              // Moves at constant speed along the sampled polyline. It walks segments until the
              // accumulated length passes coef × Distance, then interpolates inside that segment.
              // If the target is never passed, the last sample is used.
              float coef = m_positionTimer / m_duration;
              float distance = m_currentEdge.Distance * coef;
              var points = m_currentEdge.BezierPoints;
              float currentDistance = 0;
              Vector2 prevPoint = points[0];
              position = points[points.Length - 1];
              for (int i = 0; i < points.Length; i++)
              {
                Vector2 currPoint = points[i];
                if (i > 0)
                {
                  float dist = Vector2.Distance(currPoint, prevPoint);
                  if (currentDistance + dist > distance)
                  {
                    float currDist = distance - currentDistance;
                    float currCoef = currDist / dist;
                    position = Vector2.Lerp(prevPoint, currPoint, currCoef);
                    break;
                  }
                  else
                  {
                    currentDistance += Vector2.Distance(currPoint, prevPoint);
                    prevPoint = currPoint;
                  }
                }
              }
              break;
          }

          float positionDif = position.y - Position.y;
          // When rising, it probes above the collider by at least 0.05 on all layers. Airborne
          // gravity-driven actors found there get this frame's offset to test landing on the
          // platform.
          if (positionDif > 0)
          {
            Bounds bound = m_collider.bounds;
            Vector3 min = bound.min;
            Vector3 max = bound.max;
            max.y += Mathf.Max(0.05f, positionDif);

            int overlapCount = Physics2D.OverlapAreaNonAlloc(min, max, m_movingUpColliders);

            for (int i = 0; i < overlapCount; i++)
            {
              var overlapCollider = m_movingUpColliders[i];
              if (overlapCollider.tag == "ActorCollider")
              {
                ActorCollider actorCollider = overlapCollider.GetComponent<ActorCollider>();
                if (actorCollider.MovableActor && actorCollider.MovableActor.Behaviour.Type == AbstractActorMovementBehaviour.EType.Gravity && actorCollider.MovableActor.Ground == null)
                {
                  GravityActorMovementBehaviour gravityBehaviour = actorCollider.MovableActor.Behaviour as GravityActorMovementBehaviour;

                  gravityBehaviour.GravityBehaviour.CheckMovingPlatformAsGround(m_collider, (Vector2)((Vector3)position - Position));
                }
              }
            }
          }

          // Position is rounded to the pixel grid before being applied.
          Position = DisplayHelper.PixelPerfectRound(position);
        }
        else
        {
          Position = m_targetPosition;
        }
      }
    }

    /// <summary>
    /// Picks the first other edge whose travel starts at the current destination. If none does, it
    /// reverses every edge and reuses the current one, so an open path ping-pongs. It returns the
    /// new edge's duration. Example: with edges 0→1 and 1→2, at point 2 all edges flip, it travels
    /// 2→1, and then takes edge 0 back to 0.
    /// </summary>
    protected float SelectNextEdge()
    {
      m_pauseEnabled = false;
      int selectedIndex = -1;

      for (int i = 0; i < Edges.Length; i++)
      {
        var edge = Edges[i];
        if (i != m_currentEdgeIndex)
        {
          if (edge.Point1 == m_destinationPointIndex && edge.Direction == Edge.EDirection.OneTwo || edge.Point2 == m_destinationPointIndex && edge.Direction == Edge.EDirection.TwoOne)
          {
            selectedIndex = i;
            break;
          }
        }
      }

      if (selectedIndex == -1)
      {
        selectedIndex = m_currentEdgeIndex;

        foreach (var edge in Edges)
        {
          edge.Direction = edge.Direction == Edge.EDirection.OneTwo ? Edge.EDirection.TwoOne : Edge.EDirection.OneTwo;
        }
      }

      return SetCurrentEdge(selectedIndex);
    }

    protected float SetCurrentEdge(int index)
    {
      // The source and destination follow the edge direction, with positions made absolute from
      // InitialPosition. It resets the travel timer and caches the shape data for the current
      // edge: for a semicircle, the center and the length π × half the chord.
      m_currentEdgeIndex = index;
      m_currentEdge = Edges[m_currentEdgeIndex];

      if (m_currentEdge.Direction == Edge.EDirection.OneTwo)
      {
        m_sourcePointIndex = m_currentEdge.Point1;
        m_destinationPointIndex = m_currentEdge.Point2;
      }
      else
      {
        m_sourcePointIndex = m_currentEdge.Point2;
        m_destinationPointIndex = m_currentEdge.Point1;
      }

      m_sourcePoint = Points[m_sourcePointIndex];
      m_destinationPoint = Points[m_destinationPointIndex];

      m_startPosition = InitialPosition + m_sourcePoint.Position;
      m_targetPosition = InitialPosition + m_destinationPoint.Position;

      m_positionTimer = 0;
      m_duration = m_currentEdge.Direction == Edge.EDirection.OneTwo ? m_currentEdge.Duration : m_currentEdge.DurationReverse;

      switch (m_currentEdge.Type)
      {
        case Edge.EType.Line:
          m_currentEdge.Distance = Vector2.Distance(m_targetPosition, m_startPosition);
          break;
        case Edge.EType.SemiCircle:
          m_center = m_startPosition + (m_destinationPoint.Position - m_sourcePoint.Position) / 2;
          m_currentEdge.Distance = Mathf.PI * (Vector2.Distance(m_targetPosition, m_startPosition) / 2f);
          break;
        case Edge.EType.Bezier:
          m_currentEdge.BezierPoints = Pankapu.Helper.Math.GetBezierPointsV2(m_startPosition, InitialPosition + m_currentEdge.ControlPoint, m_targetPosition, m_currentEdge.BezierPrecision);
          m_currentEdge.Distance = Pankapu.Helper.Math.ComputeApproximativeBezierCurveLength(m_startPosition, InitialPosition + m_currentEdge.ControlPoint, m_targetPosition, m_currentEdge.BezierPrecision);
          break;
      }

      return m_duration;
    }

    private void OnGroundChangeEventHandler(PankapuEventArgs args)
    {
      GroundChangeEvent groundChangeEvent = args.Event as GroundChangeEvent;
      // Activates only when GroundActiveTrigger is set and this object becomes the new ground; it
      // never deactivates here.
      if (GroundActiveTrigger && groundChangeEvent.NewGround == gameObject)
      {
        IsActive = true;
      }
    }
  }
}
