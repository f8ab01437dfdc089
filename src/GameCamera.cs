/*
 * Moves and zooms an orthographic Unity camera that follows a character each frame. UpdatePosition
 * picks the active mode (forced, the newest camera-type modifier, or the inspector defaults), has
 * ComputeViewTargetPosition turn it into a view point, eases toward that point, clamps it against
 * polyline limits through ApplyLimits, and writes Position, whose setter rounds the value and adds
 * the shake offset that Run computes from the queued shakes. Zoom is the ratio of the orthographic
 * size captured in Awake to the current size; changing the forced zoom or the zoom-modifier stack
 * starts a tween that UpdatePosition advances. Camera-type, limit and zoom modifiers are stacks in
 * which the newest entry applies. Spawn events snap and enable the camera, and dialog or hint
 * pauses count a blur and tonemapping switch up and down.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace Pankapu
{
  /// <summary>
  /// The attribute guarantees both image effects exist on the object, so the GetComponent calls in
  /// Awake find them and the BlurEnabled setter can switch them without a null check.
  /// </summary>
  [RequireComponent(typeof(BlurOptimized), typeof(Tonemapping))]
  public class GameCamera : GameElement
  {
    /// <summary>
    /// Shake parameters (for camera shaking)
    /// </summary>
    private class ShakeShakeShakeInfo
    {
      /// <summary>
      /// Amount
      /// </summary>
      public Vector2 Amount;

      /// <summary>
      /// Duration
      /// </summary>
      public float Duration;

      /// <summary>
      /// Should be tweening over the shake duration?
      /// </summary>
      public bool Tween;

      /// <summary>
      /// End amount (only used in combination with Tween)
      /// </summary>
      public Vector2 TweenEndAmount;

      /// <summary>
      /// Ease type (only useful if tweening)
      /// </summary>
      public Pankapu.Helper.Math.EEasingType TweenEasing;

      /// <summary>
      /// Timer
      /// </summary>
      private float m_timer;

      /// <summary>
      /// Run
      /// </summary>
      public bool Run(float deltaTime, out Vector2 amount)
      {
        // The check comes before the increment, so a shake stays active one frame past its
        // duration. Example: Duration 0.3 and a 0.2 s frame gives a timer of 0.2 (true), then 0.4
        // (still true, because 0.2 < 0.3 was tested first), and only the third call returns false.
        if (m_timer < Duration)
        {
          m_timer += deltaTime;
          if (Tween)
          {
            // Ease is given the elapsed time, a start of 0, a change of 1 and the duration, and
            // its result is used as the blend factor between the start and end amounts.
            // Vector2.Lerp clamps that factor to 0..1, so the amount always stays between Amount
            // and TweenEndAmount.
            float t = Pankapu.Helper.Math.Ease(TweenEasing, m_timer, 0.0f, 1.0f, Duration, true);
            amount = Vector2.Lerp(Amount, TweenEndAmount, t);
          }
          else
          {
            amount = Amount;
          }

          return true;
        }

        // A finished entry keeps returning a zero amount and false on every later call, so Run
        // skips it without taking it out of the list.
        amount = Vector2.zero;
        return false;
      }
    }

    /// <summary>
    /// Camera type
    /// </summary>
    public enum ECameraType
    {
      /// <summary>
      /// ComputeViewTargetPosition switches on these values. Fixed uses a set point, Centered uses
      /// the target plus the offset, Forward also leads in the direction the target faces, and Box
      /// only moves once the target pushes out of a dead-zone box.
      /// </summary>
      Fixed = 0,
      Centered,
      Forward,
      Box,
    }

    /// <summary>
    /// Move reason
    /// </summary>
    enum EMoveReason
    {
      /// <summary>
      /// One value is kept per axis in m_moveReasons. UpdatePosition writes OutOfLimit, Box mode
      /// writes FollowTarget or ImmobileTarget, and Undefined is the array's starting value because
      /// it is the enum's zero member.
      /// </summary>
      Undefined,
      OutOfLimit,
      FollowTarget,
      ImmobileTarget
    }

    /// <summary>
    /// Cameratype modifier info
    /// </summary>
    public class CameraTypeModifier
    {
      /// <summary>
      /// Camera type
      /// </summary>
      public ECameraType Type;

      /// <summary>
      /// Target (can be null if fixed)
      /// </summary>
      public Transform Target;

      /// <summary>
      /// Fixed position (only relevant if fixed camera type)
      /// </summary>
      public Vector2 FixedPosition;

      /// <summary>
      /// Related zone
      /// </summary>
      public CameraZone Zone;

      /// <summary>
      /// Constructor
      /// </summary>
      public CameraTypeModifier(ECameraType type, Transform target, Vector2 fixedPosition, CameraZone zone)
      {
        // Zone is the key that RemoveCameraTypeModifier matches on. Target and FixedPosition are
        // copied as given, and GetAppliedCameraType reads them only while this entry is the newest
        // one.
        Type = type;
        Target = target;
        FixedPosition = fixedPosition;
        Zone = zone;
      }
    }

    /// <summary>
    /// Limit modifier info
    /// </summary>
    public class LimitModifier
    {
      /// <summary>
      /// Limits
      /// </summary>
      public Transform[] Limits;

      /// <summary>
      /// Related zone
      /// </summary>
      public CameraZone Zone;

      /// <summary>
      /// Constructor
      /// </summary>
      public LimitModifier(Transform[] limits, CameraZone zone)
      {
        // The limit functions read the first point as the lowest (or leftmost) and the last as the
        // highest (or rightmost), so the points are expected in ascending y for left/right limits
        // and ascending x for top/bottom limits.
        Limits = limits;
        Zone = zone;
      }
    }

    /// <summary>
    /// Zoom modifier interface
    /// </summary>
    public interface IZoomModifier
    {
      /// <summary>
      /// Get zoom modifier info
      /// </summary>
      void GetZoomModifierInfo(out float zoom, out float speed, out Pankapu.Helper.Math.EEasingType easing);
    }

    //------------------------------------------------------------------------/
    // Properties - Camera Type
    //------------------------------------------------------------------------/

    /// <summary>
    /// Camera
    /// </summary>
    public Camera Camera = null;

    /// <summary>
    /// Black bars camera (ISO only)
    /// </summary>
    public Camera BlackBarsCamera = null;

    /// <summary>
    /// Camera type
    /// </summary>
    public ECameraType CameraType = ECameraType.Centered;

    /// <summary>
    /// Should we follow target rotation?
    /// </summary>
    public bool FollowRotation = false;

    /// <summary>
    /// Follow rotation target
    /// </summary>
    public Transform FollowRotationTarget = null;

    /// <summary>
    /// Follow rotation damping factor (as time proportion over which we lerp2angle)
    /// </summary>
    public float FollowRotationDampingFactor = 5.0f;

    /// <summary>
    /// Target
    /// </summary>
    public Transform Target = null;

    /// <summary>
    /// Last x offset sign (used for get)
    /// </summary>
    private float m_previousXOffsetSign = 0.0f;

    /// <summary>
    /// Time timer (to ease get time)
    /// </summary>
    private float m_goingInTheSameDirectionTimer = 0.0f;

    /// <summary>
    /// Target we look at (used to notify target changes, like when the character splits)
    /// </summary>
    private Transform m_target;

    /// <summary>
    /// Target last position (used to detect only position changes)
    /// </summary>
    private Vector3 m_targetLastPosition;

    /// <summary>
    /// Target immobile timer
    /// </summary>
    private float m_targetImmobileTimer = 0.0f;

    /// <summary>
    /// Cameratype modifiers
    /// </summary>
    List<CameraTypeModifier> m_cameraTypeModifiers = new List<CameraTypeModifier>();

    /// <summary>
    /// Target offset (the offset position of the target on the box - ignored by the fixed camera type)
    /// </summary>
    public Rect TargetOffset = new Rect(0, 1, 1, 2);

    /// <summary>
    /// Camera speed factor
    /// </summary>
    public float CameraSpeed = 8.0f;

    /// <summary>
    /// Fixed position
    /// </summary>
    public Vector2 FixedPosition = Vector2.zero;

    /// <summary>
    /// Box size
    /// </summary>
    public Vector2 BoxSize = new Vector2(3, 6.5f);

    /// <summary>
    /// Box position ; left / bottom corner
    /// </summary>
    protected Vector2 m_boxPosition = Vector2.zero;

    /// <summary>
    /// Move reasons (horizontal / vertical)
    /// </summary>
    EMoveReason[] m_moveReasons = new EMoveReason[2];

    /// <summary>
    /// Box position as of last computation
    /// </summary>
    Vector3 m_previousBoxComputation = Vector3.zero;

    /// <summary>
    /// View target position
    /// </summary>
    protected Vector3 m_viewTargetPosition = Vector3.zero;

    //------------------------------------------------------------------------/
    // Procedures - Forced mode
    //------------------------------------------------------------------------/

    /// <summary>
    /// Force mode
    /// </summary>
    public void ForceMode(ECameraType type, Transform target, Vector2 fixedPosition, bool ignoreLimits)
    {
      // While enabled, forced mode outranks the modifier stack and the defaults in
      // GetAppliedCameraType, and ignoreLimits takes the place of IgnoreLimits in LimitsEnabled.
      ForcedModeEnabled = true;
      ForcedMode = type;
      ForcedTarget = target;
      ForcedFixedPosition = fixedPosition;
      ForcedModeIgnoreLimits = ignoreLimits;
    }
    /// <summary>
    /// Setting this back to false through its setter returns control to the modifier stack or the
    /// defaults. The other forced values are kept but go unused.
    /// </summary>
    public bool ForcedModeEnabled { get; set; }
    public ECameraType ForcedMode { get; set; }
    public Transform ForcedTarget { get; set; }
    public Vector2 ForcedFixedPosition { get; set; }
    public bool ForcedModeIgnoreLimits { get; set; }

    //------------------------------------------------------------------------/
    // Procedures - Limits
    //------------------------------------------------------------------------/

    /// <summary>
    /// Ignore limits
    /// </summary>
    public bool IgnoreLimits { get; set; }

    /// <summary>
    /// Get applied camera type
    /// </summary>
    public void GetAppliedCameraType(out ECameraType type, out Transform target, out Rect targetOffset, out Vector2 fixedPosition)
    {
      // The order of precedence is forced mode, then the newest camera-type modifier, then the
      // inspector fields. The offset always comes from TargetOffset, whichever branch is taken.
      if (ForcedModeEnabled)
      {
        type                           = ForcedMode;
        target                         = ForcedTarget;
        targetOffset                   = TargetOffset;
        fixedPosition                  = ForcedFixedPosition;
      }
      else if (m_cameraTypeModifiers.Count > 0)
      {
        // The newest entry wins. Example: zone A is added, then zone B, so B's type applies;
        // removing B makes A's type apply again.
        CameraTypeModifier modifier = m_cameraTypeModifiers[m_cameraTypeModifiers.Count - 1];
        type                        = modifier.Type;
        target                      = modifier.Target;
        targetOffset                = TargetOffset;
        fixedPosition               = modifier.FixedPosition;
      }
      else
      {
        type                         = CameraType;
        target                       = Target;
        targetOffset                 = TargetOffset;
        fixedPosition                = FixedPosition;
      }
    }

    /// <summary>
    /// Add cameratype modifier
    /// </summary>
    /// <param name="type">camera type</param>
    /// <param name="target">target position</param>
    /// <param name="fixedPosition">fixed position</param>
    /// <param name="zone">camera zone</param>
    public void AddCameraTypeModifier(ECameraType type, Transform target, Vector2 fixedPosition, CameraZone zone)
    {
      // Nothing checks for duplicates, so the same zone added twice gives two entries.
      m_cameraTypeModifiers.Add(new CameraTypeModifier(type, target, fixedPosition, zone));
    }

    /// <summary>
    /// Remove cameratype modifier
    /// </summary>
    /// <param name="zone">related zone</param>
    public void RemoveCameraTypeModifier(CameraZone zone)
    {
      // Only the first entry whose zone matches is removed, and that is the oldest one. A zone
      // added twice needs two calls, and a zone that is not found changes nothing.
      for (int i = 0; i < m_cameraTypeModifiers.Count; ++i)
      {
        CameraTypeModifier modifier = m_cameraTypeModifiers[i];
        if (modifier.Zone == zone)
        {
          m_cameraTypeModifiers.RemoveAt(i);
          break;
        }
      }
    }

    /// <summary>
    /// Instant position update
    /// </summary>
    public int InstantPositionUpdate { get; set; }

    //------------------------------------------------------------------------/
    // Procedures - Box
    //------------------------------------------------------------------------/

    /// <summary>
    /// Get box size
    /// </summary>
    public Vector2 GetBoxSizeWithAppliedZoom()
    {
      // The dead-zone box shrinks in world units as zoom grows, so it covers the same share of the
      // screen. Example: BoxSize (3, 6.5) at zoom 2 gives (1.5, 3.25); with no zoom source the
      // applied zoom is 1 and the size is unchanged.
      return BoxSize / AppliedZoom;
    }

    //------------------------------------------------------------------------/
    // Procedures - Limits
    //------------------------------------------------------------------------/

    /// <summary>
    /// Horizontal / Vertical limits enabled
    /// </summary>
    public bool LimitsEnabled
    {
      get
      {
        // Only ApplyHorizontalLimits and ApplyVerticalLimits read this flag. The out-of-limit
        // checks in UpdatePosition call the Get*Limit functions directly, whatever the flag says.
        return ForcedModeEnabled ? !ForcedModeIgnoreLimits : !IgnoreLimits;
      }
    }

    /// <summary>
    /// There is one stack per side, and each follows the same newest-wins rule as the camera-type
    /// modifiers through the Applied*Limits properties.
    /// </summary>
    List<LimitModifier> m_leftLimitModifiers   = new List<LimitModifier>();
    List<LimitModifier> m_rightLimitModifiers  = new List<LimitModifier>();
    List<LimitModifier> m_topLimitModifiers    = new List<LimitModifier>();
    List<LimitModifier> m_bottomLimitModifiers = new List<LimitModifier>();

    /// <summary>
    /// Add limit modifier
    /// </summary>
    void AddLimitModifier(ref List<LimitModifier> list, Transform[] limits, CameraZone zone)
    {
      // The new entry goes at the end, which makes it the one the matching Applied*Limits property
      // returns.
      list.Add(new LimitModifier(limits, zone));
    }

    /// <summary>
    /// Remove limit modifier
    /// </summary>
    /// <param name="zone">related zone</param>
    public void RemoveLimitModifier(ref List<LimitModifier> list, CameraZone zone)
    {
      // Only the first entry with a matching zone is removed; a zone that is not found leaves the
      // list as it was.
      for (int i = 0; i < list.Count; ++i)
      {
        LimitModifier modifier = list[i];
        if (modifier.Zone == zone)
        {
          list.RemoveAt(i);
          break;
        }
      }
    }

    /// <summary>
    /// Get horizontal limit
    /// </summary>
    /// <param name="position">position</param>
    /// <param name="limits">limits</param>
    /// <param name="cameraMidHeight">half height</param>
    /// <param name="leftLimits">are we computing left limits?</param>
    /// <returns>horizontal limit</returns>
    public float GetHorizontalLimit(Vector3 position, Transform[] limits, float cameraMidHeight, bool leftLimits)
    {
      // The result is the x of the left or right boundary across the camera's vertical span. It
      // starts as negative infinity for a left limit and positive infinity for a right limit, so
      // an empty array means no clamp at all.
      float value = (leftLimits ? float.NegativeInfinity : float.PositiveInfinity);
      // A single point acts as a vertical line at its x, whatever the camera's height.
      if (limits.Length == 1)
      {
        // If there is only one, use it
        value = limits[0].position.x;
      }
      else if (limits.Length > 0)
      {
        // In between limits ?
        bool compute = true;
        {
          // Bottom limit
          Transform limit = limits[0];
          // The top edge of the camera is at or below the lowest point, so the whole view lies
          // beneath the polyline and the first point's x is used.
          if (position.y + cameraMidHeight <= limit.position.y)
          {
            value   = limit.position.x;
            compute = false;
          }
          else
          {
            // Top limit
            limit = limits[limits.Length - 1];
            // The bottom edge of the camera is at or above the highest point, so the last point's
            // x is used.
            if (position.y - cameraMidHeight >= limit.position.y)
            {
              value   = limit.position.x;
              compute = false;
            }
          }
        }
        if (compute)
        {
          // yp and yn are the top and bottom edges of the camera's view. Only segments that
          // overlap this band add a value.
          float yp = position.y + cameraMidHeight;
          float yn = position.y - cameraMidHeight;

          // General case
          for(int i = 0; i < limits.Length - 1; ++i)
          {
            Transform limiti  = limits[i];
            Transform limitip = limits[i + 1];

            // A segment that ends at or below the band's bottom is skipped. Segments lying wholly
            // above the band fail both inner tests.
            if (yn < limitip.position.y)
            {
              if (yp > limiti.position.y)
              {
                // Mathf.Lerp clamps its factor, so a segment that ends inside the band gives its
                // far endpoint's x, and corners inside the band count this way. Example: left
                // points (0,0) and (2,10) with the camera at y 5 and half height 2 give 2*0.7 =
                // 1.4 here.
                float v = Mathf.Lerp(limiti.position.x, limitip.position.x, (yp - limiti.position.y) / (limitip.position.y - limiti.position.y));
                // The most restrictive value is kept: the largest x for a left limit and the
                // smallest for a right limit.
                value = leftLimits ? Mathf.Max(v, value) : Mathf.Min(v, value);
              }

              if (yn > limiti.position.y)
              {
                // This samples the band's bottom edge. Continuing the example, 2*0.3 = 0.6, and
                // max(1.4, 0.6) leaves the left limit at 1.4.
                float v = Mathf.Lerp(limiti.position.x, limitip.position.x, (yn - limiti.position.y) / (limitip.position.y - limiti.position.y));
                value = leftLimits ? Mathf.Max(v, value) : Mathf.Min(v, value);
              }
            }
          }
        }
      }

      return value;
    }

    /// <summary>
    /// Get vertical limit
    /// </summary>
    /// <param name="position">position</param>
    /// <param name="limits">limits</param>
    /// <param name="cameraMidWidth">half width</param>
    /// <param name="bottomLimits">are we computing bottom limits?</param>
    /// <returns>vertical limit</returns>
    public float GetVerticalLimit(Vector3 position, Transform[] limits, float cameraMidWidth, bool bottomLimits)
    {
      // This mirrors GetHorizontalLimit with the axes swapped. Points run left to right, the band
      // is the camera's horizontal span, and the start value is negative infinity for a bottom
      // limit and positive infinity for a top limit.
      float value = (bottomLimits ? float.NegativeInfinity : float.PositiveInfinity);
      if (limits.Length == 1)
      {
        // If there is only one, use it
        value = limits[0].position.y;
      }
      else if (limits.Length > 0)
      {
        // In between limits ?
        bool compute = true;
        {
          // Bottom limit
          Transform limit = limits[0];
          // The view lies wholly left of the first point, so that point's y is used.
          if (position.x + cameraMidWidth <= limit.position.x)
          {
            value   = limit.position.y;
            compute = false;
          }
          else
          {
            // Top limit
            limit = limits[limits.Length - 1];
            if (position.x - cameraMidWidth >= limit.position.x)
            {
              value   = limit.position.y;
              compute = false;
            }
          }
        }
        if (compute)
        {
          // xp and xn are the right and left edges of the view.
          float xp = position.x + cameraMidWidth;
          float xn = position.x - cameraMidWidth;

          // General case
          for(int i = 0; i < limits.Length - 1; ++i)
          {
            Transform limiti  = limits[i];
            Transform limitip = limits[i + 1];

            if (xn < limitip.position.x)
            {
              if (xp > limiti.position.x)
              {
                // Example: bottom points (0,0) and (10,4) with the camera at x 5 and half width 3
                // give 4*0.8 = 3.2 at the right edge and 4*0.2 = 0.8 at the left edge; the max
                // keeps 3.2 as the floor.
                float v = Mathf.Lerp(limiti.position.y, limitip.position.y, (xp - limiti.position.x) / (limitip.position.x - limiti.position.x));
                value = bottomLimits ? Mathf.Max(v, value) : Mathf.Min(v, value);
              }

              if (xn > limiti.position.x)
              {
                float v = Mathf.Lerp(limiti.position.y, limitip.position.y, (xn - limiti.position.x) / (limitip.position.x - limiti.position.x));
                value = bottomLimits ? Mathf.Max(v, value) : Mathf.Min(v, value);
              }
            }
          }
        }
      }

      return value;
    }

    /// <summary>
    /// Apply vertical limits on position
    /// </summary>
    public void ApplyVerticalLimits(ref Vector3 position)
    {
      // With limits off the position passes through untouched.
      if (!LimitsEnabled)
        return;

      // The half extents come from the live camera. Example: orthographic size 5 with aspect 16/9
      // gives a half width of about 8.89.
      float     cameraMidHeight = Camera.orthographicSize;
      float     cameraMidWidth  = cameraMidHeight * Camera.aspect;

      // The bottom limit is applied first and the top limit second, using the already moved
      // position. When the view is taller than the gap, the top limit wins. Example: bottom 0, top
      // 8, half height 5 moves y to 5 and then to 3.
      float lockPositionBottom = GetVerticalLimit(position, AppliedBottomLimits, cameraMidWidth, true);
      if (position.y - cameraMidHeight < lockPositionBottom)
      {
        position.y = lockPositionBottom + cameraMidHeight;
      }

      float lockPositionTop = GetVerticalLimit(position, AppliedTopLimits, cameraMidWidth, false);
      if (position.y + cameraMidHeight > lockPositionTop)
      {
        position.y = lockPositionTop - cameraMidHeight;
      }
    }

    /// <summary>
    /// Apply horizontal limits on position
    /// </summary>
    public void ApplyHorizontalLimits(ref Vector3 position)
    {
      if (!LimitsEnabled)
        return;

      float     cameraMidHeight = Camera.orthographicSize;
      float     cameraMidWidth  = cameraMidHeight * Camera.aspect;

      // The half height picks which part of the left and right polylines applies to the view's
      // vertical band.
      float lockPositionLeft  = GetHorizontalLimit(position, AppliedLeftLimits, cameraMidHeight, true);
      if (position.x - cameraMidWidth < lockPositionLeft)
      {
        position.x = lockPositionLeft + cameraMidWidth;
      }

      float lockPositionRight = GetHorizontalLimit(position, AppliedRightLimits, cameraMidHeight, false);
      if (position.x + cameraMidWidth > lockPositionRight)
      {
        position.x = lockPositionRight - cameraMidWidth;
      }
    }

    /// <summary>
    /// Apply limits on position
    /// </summary>
    public void ApplyLimits(ref Vector3 position)
    {
      // Moving on one axis changes which segments the other axis's polylines give, for example
      // against a sloped floor, so the two clamps alternate. The loop stops once the vertical pass
      // leaves the position unchanged, or after 10 rounds.
      int   maxIter = 10;
      int   iter = 0;
      while (iter < maxIter)
      {
        ApplyHorizontalLimits(ref position);

        // The snapshot is taken after the horizontal pass, so only a vertical change keeps the
        // loop going.
        Vector3 previousPosition = position;

        ApplyVerticalLimits(ref position);

        if (position == previousPosition)
        {
          break;
        }

        iter++;
      }
    }

    /// <summary>
    /// Apply limits on Vector2 position
    /// </summary>
    public void ApplyLimits(ref Vector2 position)
    {
      // Z is set to 0 because the limit functions read only x and y; just x and y are copied back.
      Vector3 xp = new Vector3(position.x, position.y, 0.0f);
      ApplyLimits(ref xp);
      position.x = xp.x;
      position.y = xp.y;
    }

    /// <summary>
    /// Add left limit modifier
    /// </summary>
    /// <param name="limits">limits</param>
    /// <param name="zone">related zone</param>
    public void AddLeftLimitModifier(Transform[] limits, CameraZone zone)
    {
      // The new array becomes the applied left limits until its zone is removed or a newer entry
      // is added.
      AddLimitModifier(ref m_leftLimitModifiers, limits, zone);
    }

    /// <summary>
    /// Remove left limit modifier
    /// </summary>
    /// <param name="zone">related zone</param>
    public void RemoveLeftLimitModifier(CameraZone zone)
    {
      RemoveLimitModifier(ref m_leftLimitModifiers, zone);
    }

    /// <summary>
    /// Get applied left limits
    /// </summary>
    public Transform[] AppliedLeftLimits
    {
      get
      {
        if (m_leftLimitModifiers.Count > 0)
        {
          // The newest entry's array replaces the inspector LeftLimits completely; the arrays are
          // not merged.
          return m_leftLimitModifiers[m_leftLimitModifiers.Count - 1].Limits;
        }
        else
        {
          return LeftLimits;
        }
      }
    }

    /// <summary>
    /// Add right limit modifier
    /// </summary>
    /// <param name="limits">limits</param>
    /// <param name="zone">related zone</param>
    public void AddRightLimitModifier(Transform[] limits, CameraZone zone)
    {
      // The new array becomes the applied right limits until its zone is removed or a newer entry
      // is added.
      AddLimitModifier(ref m_rightLimitModifiers, limits, zone);
    }

    /// <summary>
    /// Remove right limit modifier
    /// </summary>
    /// <param name="zone">related zone</param>
    public void RemoveRightLimitModifier(CameraZone zone)
    {
      RemoveLimitModifier(ref m_rightLimitModifiers, zone);
    }

    /// <summary>
    /// Get applied right limits
    /// </summary>
    public Transform[] AppliedRightLimits
    {
      get
      {
        if (m_rightLimitModifiers.Count > 0)
        {
          // The newest entry's array replaces the inspector RightLimits completely.
          return m_rightLimitModifiers[m_rightLimitModifiers.Count - 1].Limits;
        }
        else
        {
          return RightLimits;
        }
      }
    }

    /// <summary>
    /// Add top limit modifier
    /// </summary>
    /// <param name="limits">limits</param>
    /// <param name="zone">related zone</param>
    public void AddTopLimitModifier(Transform[] limits, CameraZone zone)
    {
      // The new array becomes the applied top limits until its zone is removed or a newer entry is
      // added.
      AddLimitModifier(ref m_topLimitModifiers, limits, zone);
    }

    /// <summary>
    /// Remove top limit modifier
    /// </summary>
    /// <param name="zone">related zone</param>
    public void RemoveTopLimitModifier(CameraZone zone)
    {
      RemoveLimitModifier(ref m_topLimitModifiers, zone);
    }

    /// <summary>
    /// Get applied top limits
    /// </summary>
    public Transform[] AppliedTopLimits
    {
      get
      {
        if (m_topLimitModifiers.Count > 0)
        {
          // The newest entry's array replaces the inspector TopLimits completely.
          return m_topLimitModifiers[m_topLimitModifiers.Count - 1].Limits;
        }
        else
        {
          return TopLimits;
        }
      }
    }

    /// <summary>
    /// Add bottom limit modifier
    /// </summary>
    /// <param name="limits">limits</param>
    /// <param name="zone">related zone</param>
    public void AddBottomLimitModifier(Transform[] limits, CameraZone zone)
    {
      // The new array becomes the applied bottom limits until its zone is removed or a newer entry
      // is added.
      AddLimitModifier(ref m_bottomLimitModifiers, limits, zone);
    }

    /// <summary>
    /// Remove bottom limit modifier
    /// </summary>
    /// <param name="zone">related zone</param>
    public void RemoveBottomLimitModifier(CameraZone zone)
    {
      RemoveLimitModifier(ref m_bottomLimitModifiers, zone);
    }

    /// <summary>
    /// Get applied bottom limits
    /// </summary>
    public Transform[] AppliedBottomLimits
    {
      get
      {
        if (m_bottomLimitModifiers.Count > 0)
        {
          // The newest entry's array replaces the inspector BottomLimits completely.
          return m_bottomLimitModifiers[m_bottomLimitModifiers.Count - 1].Limits;
        }
        else
        {
          return BottomLimits;
        }
      }
    }

    /// <summary>
    /// Is enabled?
    /// </summary>
    public bool IsEnabled { get; protected set; }

    //------------------------------------------------------------------------/
    // Properties - Limits
    //------------------------------------------------------------------------/
    
    /// <summary>
    /// Left / Right / Top / Bottom limits
    /// </summary>
    public Transform[] LeftLimits;
    /// <summary>
    /// These are the default polylines used when no limit modifier is stacked. Left and right
    /// arrays run in ascending y, and top and bottom arrays in ascending x, as GetHorizontalLimit
    /// and GetVerticalLimit read them.
    /// </summary>
    public Transform[] RightLimits;
    public Transform[] TopLimits;
    public Transform[] BottomLimits;

    /// <summary>
    /// Debug box?
    /// </summary>
    public bool DebugBox;

    //------------------------------------------------------------------------/
    // Properties - Zoom
    //------------------------------------------------------------------------/

    /// <summary>
    /// Initial orthographic size
    /// </summary>
    private float m_initialOrthographicSize = 0.0f;

    /// <summary>
    /// Initial orthographic size
    /// </summary>
    public float InitialOrthographicSize
    {
      get
      {
        // Awake takes this from Camera.main. Every zoom value is this size divided by the current
        // orthographic size, and every size is set back as this divided by a zoom.
        return m_initialOrthographicSize;
      }
    }

    /// <summary>
    /// Zoom tween timer enabled
    /// </summary>
    private bool m_zoomTweenTimerEnabled = false;

    /// <summary>
    /// Zoom tween timer
    /// </summary>
    private float m_zoomTweenTimer = 0.0f;

    /// <summary>
    /// Zoom tween timer duration
    /// </summary>
    private float m_zoomTweenTimerDuration = 0.0f;

    /// <summary>
    /// Zoom tween start value
    /// </summary>
    private float m_zoomTweenStartValue = 0.0f;

    /// <summary>
    /// Zoom tween modifier
    /// </summary>
    private float m_zoomTweenModifier = 0.0f;

    /// <summary>
    /// Zoom tween easing
    /// </summary>
    private Pankapu.Helper.Math.EEasingType m_zoomTweenEasing = Helper.Math.EEasingType.Linear;

    /// <summary>
    /// Forced zoom enabled
    /// </summary>
    private bool m_forcedZoomEnabled = false;

    /// <summary>
    /// Last zoom speed (for AppliedZoom accurracy)
    /// </summary>
    private float m_lastZoomSpeed = 0.1f;

    /// <summary>
    /// Last zoom easing (for AppliedZoom accurracy)
    /// </summary>
    private Pankapu.Helper.Math.EEasingType m_lastZoomEasing = Pankapu.Helper.Math.EEasingType.Linear;

    /// <summary>
    /// Zoom modifiers
    /// </summary>
    private List<IZoomModifier> m_zoomModifiers = new List<IZoomModifier>();

    //------------------------------------------------------------------------/
    // Methods - Zoom
    //------------------------------------------------------------------------/

    /// <summary>
    /// Force zoom
    /// </summary>
    public void ForceZoom(float zoom, float speed, Pankapu.Helper.Math.EEasingType easing)
    {
      // The applied zoom has to be read before the forced values change. Reading it afterward
      // would compare equal, and no tween would start.
      float appliedZoom = AppliedZoom;
      ForcedZoom        = zoom;
      ForcedZoomSpeed   = speed;
      ForcedZoomEasing  = easing;
      m_forcedZoomEnabled = true;
      CheckIfAppliedZoomHasChanged(appliedZoom);
    }

    /// <summary>
    /// Disable forced zoom
    /// </summary>
    public void DisableForcedZoom()
    {
      // The snapshot is taken before disabling for the same reason as in ForceZoom.
      float appliedZoom   = AppliedZoom;
      m_forcedZoomEnabled = false;
      CheckIfAppliedZoomHasChanged(appliedZoom);
    }

    /// <summary>
    /// Forced zoom level
    /// </summary>
    public float ForcedZoom { get; set; }

    /// <summary>
    /// Forced zoom speed
    /// </summary>
    public float ForcedZoomSpeed { get; set; }

    /// <summary>
    /// Forced zoom easing
    /// </summary>
    public Pankapu.Helper.Math.EEasingType ForcedZoomEasing { get; set; }

    public float AppliedZoom
    {
      get
      {
        float   zoom;
        float   speed;
        Pankapu.Helper.Math.EEasingType easing;
        GetAppliedZoom(out zoom, out speed, out easing);
        // Reading this also runs GetAppliedZoom, which stores the last speed and easing, so a
        // plain read can change what a later return to zoom 1 uses.
        return zoom;
      }
    }

    /// <summary>
    /// Get applied zoom
    /// </summary>
    public void GetAppliedZoom(out float zoom, out float speed, out Pankapu.Helper.Math.EEasingType easing)
    {
      if (m_forcedZoomEnabled)
      {
        // The speed and easing are stored as well as returned, so that zoom 1 later tweens with
        // them.
        zoom        = ForcedZoom;
        speed       = m_lastZoomSpeed = ForcedZoomSpeed;
        easing      = m_lastZoomEasing = ForcedZoomEasing;
      }
      else if (m_zoomModifiers.Count > 0)
      {
        // The newest zoom modifier wins. Its speed and easing are stored in the same way.
        IZoomModifier modifier = m_zoomModifiers[m_zoomModifiers.Count - 1];
        modifier.GetZoomModifierInfo(out zoom, out speed, out easing);
        m_lastZoomSpeed     = speed;
        m_lastZoomEasing    = easing;
      }
      else
      {
        // With no zoom source the zoom is 1, tweened with whatever speed and easing were read
        // last. Example: a modifier with speed 0.5 is removed, so the return to 1 also uses 0.5.
        zoom            = 1.0f;
        speed           = m_lastZoomSpeed;
        easing          = m_lastZoomEasing;
      }
    }

    /// <summary>
    /// Add zoom modifier
    /// </summary>
    public void AddZoomModifier(float zoom, IZoomModifier modifier)
    {
      // The zoom is snapshotted first, then the modifier is pushed as the newest entry; a tween
      // starts only if the applied zoom differs.
      float appliedZoom = AppliedZoom;
      m_zoomModifiers.Add(modifier);
      CheckIfAppliedZoomHasChanged(appliedZoom);
    }

    /// <summary>
    /// Remove zoom modifier
    /// </summary>
    public void RemoveZoomModifier(IZoomModifier modifier)
    {
      for (int i = 0; i < m_zoomModifiers.Count; ++i)
      {
        IZoomModifier zoomModifier = m_zoomModifiers[i];
        // Matching is by reference, and only the first match is removed.
        if (ReferenceEquals(zoomModifier, modifier))
        {
          // Removing an entry that is not the newest usually leaves the applied zoom as it was, so
          // no tween starts.
          float appliedZoom = AppliedZoom;
          m_zoomModifiers.RemoveAt(i);
          CheckIfAppliedZoomHasChanged(appliedZoom);
          break;
        }
      }
    }

    /// <summary>
    /// Check if applied zoom changed
    /// </summary>
    private void CheckIfAppliedZoomHasChanged(float previousAppliedZoom)
    {
      // Until a spawn end sets IsEnabled, zoom changes start no tween; the spawn start handler
      // sets the size directly instead.
      if (!Camera || !IsEnabled)
        return;

      float   appliedZoom;
      float   speed;
      Pankapu.Helper.Math.EEasingType easing;
      GetAppliedZoom(out appliedZoom, out speed, out easing);
      if (appliedZoom != previousAppliedZoom)
      {
        // The tween starts from the zoom the camera shows now, so a tween cut off midway carries
        // on smoothly. Example: initial size 5 and current size 4 give a start of 1.25; a target
        // of 2 gives a change of 0.75, and speed 0.5 gives a duration of 1.5 s.
        m_zoomTweenStartValue     = m_initialOrthographicSize / Camera.orthographicSize;
        m_zoomTweenModifier       = appliedZoom - m_zoomTweenStartValue;
        m_zoomTweenTimerDuration  = Mathf.Abs(m_zoomTweenModifier) / speed;
        m_zoomTweenEasing         = easing;
        // A zero change leaves the tween off, so the duration is never used.
        m_zoomTweenTimerEnabled   = m_zoomTweenModifier != 0.0f;
        m_zoomTweenTimer          = 0.0f;
      }
    }

    //------------------------------------------------------------------------/
    // Methods - Position
    //------------------------------------------------------------------------/

    /// <summary>
    /// Box position initialized (force first pass)
    /// </summary>
    public bool BoxPositionInitialized { get; set; }

    /// <summary>
    /// Shakeshakeshake!
    /// </summary>
    public void ShakeShakeShake(Vector2 amount, float duration, bool tween = false, Vector2 endAmount = default(Vector2), Pankapu.Helper.Math.EEasingType easing = Pankapu.Helper.Math.EEasingType.Linear)
    {
      // Shakes do not replace each other. Each is queued, and Run uses the strongest active one
      // each frame.
      var info        = new ShakeShakeShakeInfo();
      info.Amount     = amount;
      info.Duration   = duration;
      info.Tween      = tween;
      info.TweenEndAmount = endAmount;
      info.TweenEasing    = easing;
      m_shakeShakeShakeInfos.Add(info);
      m_isShaking = true;
    }

    /// <summary>
    /// Should the camera shake?
    /// </summary>
    private bool m_isShaking = false;
    private List<ShakeShakeShakeInfo>  m_shakeShakeShakeInfos = new List<ShakeShakeShakeInfo>();

    /// <summary>
    /// Shake was applied last frame?
    /// </summary>
    private bool m_shakeApplied = false;

    /// <summary>
    /// Shake values which have been applied at last frame
    /// </summary>
    private Vector2 m_appliedShakeValues = new Vector2();

    /// <summary>
    /// Shake values
    /// </summary>
    private Vector2 m_shakeValues = Vector2.zero;

    /// <summary>
    /// Position without shake
    /// </summary>
    public Vector3 PositionWithoutShake
    {
      get
      {
        Vector3 value = Position;
        // Only the offset that the last Position set actually added is removed, so this gives the
        // rounded, unshaken position.
        if(m_shakeApplied)
        {
          value.x -= m_appliedShakeValues.x;
          value.y -= m_appliedShakeValues.y;
        }
        return value;
      }
    }

    /// <summary>
    /// Position
    /// </summary>
    public override Vector3 Position
    {
      get
      {
        return base.Position;
      }
      set
      {
        // Rounding happens before the shake offset is added, so the shaken result is not itself
        // rounded.
        Vector3 vpix = DisplayHelper.PixelPerfectRound(value);
        if(m_isShaking)
        {
          Vector3 previousPosition  = vpix;
          vpix.x                   += m_shakeValues.x;
          vpix.y                   += m_shakeValues.y;
          // The applied offset is stored as the difference, so PositionWithoutShake can subtract
          // exactly what was added.
          m_appliedShakeValues.x    = vpix.x - previousPosition.x;
          m_appliedShakeValues.y    = vpix.y - previousPosition.y;
          m_shakeApplied            = true;
        }
        else
        {
          m_shakeApplied            = false;
        }
        base.Position = vpix;
      }
    }

    /// <summary>
    /// Awake
    /// </summary>
    protected override void Awake()
    {
      base.Awake();

      // The size is read from Camera.main, not from the Camera field.
      m_initialOrthographicSize = UnityEngine.Camera.main.orthographicSize;

      m_blur        = GetComponent<BlurOptimized>();
      m_tonemapping = GetComponent<Tonemapping>();

      // The camera registers with GameManager here and unregisters in OnDestroy.
      InSceneSingleton<GameManager>.Singleton.AddCamera(this);

      // All four handlers are registered at Display priority, and each acts only on that priority.
      EventDispatcher.Singleton.addEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Display, new PankapuEventHandler(OnSpawnStartEventHandler));
      EventDispatcher.Singleton.addEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Display, new PankapuEventHandler(OnSpawnEndEventHandler));
      EventDispatcher.Singleton.addEventHandler(EEventType.PauseStart, EventDispatcher.EPriority.Display, new PankapuEventHandler(OnPauseStartEventHandler));
      EventDispatcher.Singleton.addEventHandler(EEventType.PauseEnd, EventDispatcher.EPriority.Display, new PankapuEventHandler(OnPauseEndEventHandler));
    }

    protected override void Start()
    {
      base.Start();

      // Invoke looks the method up by its string name after 0.5 s, so renaming
      // LaunchLevelStartAction stops the call without a compile error.
      Invoke("LaunchLevelStartAction", 0.5f);
    }

    /// <summary>
    /// On destroy
    /// </summary>
    protected override void OnDestroy()
    {
      base.OnDestroy();

      // Unity calls OnApplicationQuit before it destroys scene objects on exit, so unregistering
      // is skipped during shutdown.
      if (!m_applicationIsQuitting && InSceneSingleton<GameManager>.Singleton)
      {
        InSceneSingleton<GameManager>.Singleton.RemoveCamera(this);
      }

      // These mirror the Awake registrations with the same event types and priority.
      EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnStart, EventDispatcher.EPriority.Display, new PankapuEventHandler(OnSpawnStartEventHandler));
      EventDispatcher.Singleton.removeEventHandler(EEventType.SpawnEnd, EventDispatcher.EPriority.Display, new PankapuEventHandler(OnSpawnEndEventHandler));
      EventDispatcher.Singleton.removeEventHandler(EEventType.PauseStart, EventDispatcher.EPriority.Display, new PankapuEventHandler(OnPauseStartEventHandler));
      EventDispatcher.Singleton.removeEventHandler(EEventType.PauseEnd, EventDispatcher.EPriority.Display, new PankapuEventHandler(OnPauseEndEventHandler));
    }

    /// <summary>
    /// Texture for debugging purposes
    /// </summary>
    protected Texture2D   m_debugBoxTexture = null;

    /// <summary>
    /// Application Is quitting
    /// </summary>
    bool  m_applicationIsQuitting = false;

    void OnApplicationQuit()
    {
      m_applicationIsQuitting = true;
    }

    /// <summary>
    /// Run
    /// </summary>
    public override void Run()
    {
      // Run only computes the offset. It takes effect the next time Position is set, which
      // UpdatePosition does each frame.
      base.Run();

      if (m_isShaking)
      {
        Vector2   shakeBase     = Vector2.zero;
        float     shakeValue    = 0.0f;
        for (int i = 0; i < m_shakeShakeShakeInfos.Count; ++i)
        {
          ShakeShakeShakeInfo info = m_shakeShakeShakeInfos[i];

          Vector2 amount;
          if (info.Run(Time.deltaTime, out amount))
          {
            // The strongest active shake is picked by magnitude; shakes are not added together.
            float value = amount.magnitude;
            if (value > shakeValue)
            {
              shakeBase   = amount;
              shakeValue  = value;
            }
          }
        }

        if (shakeValue > 0.0f)
        {
          Vector2 random1 = UnityEngine.Random.insideUnitCircle;
          float zoomLocal = AppliedZoom;
          // The random point inside the unit circle is scaled per axis and divided by zoom, so the
          // shake keeps its on-screen size. Example: amount (0.4, 0.4) at zoom 2 gives at most 0.2
          // units on each axis.
          m_shakeValues.x = (random1.x * shakeBase.x / zoomLocal);
          m_shakeValues.y = (random1.y * shakeBase.y / zoomLocal);
        }
        else
        {
          // Clearing the flag first makes the Position setter reset m_shakeApplied, and setting
          // the unshaken position removes the last offset.
          m_isShaking = false;
          Position = PositionWithoutShake;
        }
      }
    }

    /// <summary>
    /// Update position
    /// </summary>
    public void UpdatePosition()
    {
      // Nothing moves until a spawn end sets IsEnabled.
      if (IsEnabled)
      {
        // Target changed ? (ex. character split)
        if (Target != m_target)
        {
          // On a target switch the last position is reset, so the jump does not count as movement.
          m_target            = Target;
          m_targetLastPosition = m_target ? m_target.position : Vector3.zero;
        }

        // Target movement
        if (m_target)
        {
          // Frames with zero delta time are skipped so the speed division is never by zero.
          if (Time.deltaTime > 0.0f)
          {
            // This gives the speed in units per second against the last recorded position. That
            // position is only updated when the target moves, so slow drift builds up until it
            // passes 0.01 times the frame time (0.0002 units at 0.02 s).
            float d = Vector3.Distance(Target.position, m_targetLastPosition) / Time.deltaTime;
            if(d > 0.01f)
            {
              m_targetImmobileTimer   = 0.0f;
              m_targetLastPosition    = Target.position;
            }
            else
            {
              // Box mode treats more than 5 s of this timer as an idle target.
              m_targetImmobileTimer   += Time.deltaTime;
            }
          }
        }

        // Work starts from the unshaken position. targetPosition keeps this start-of-frame camera
        // position for the zoom-out check and the box easing.
        Vector3                             currentPosition   = PositionWithoutShake;
        Vector3                             targetPosition    = currentPosition;
        float                               localHalfHeight, localHalfWidth, lockPositionLeft, lockPositionRight, lockPositionBottom, lockPositionTop;

        // Zoom tween
        if (m_zoomTweenTimerEnabled)
        {
          m_zoomTweenTimer          += Time.deltaTime;
          // The eased value runs from the start zoom to start plus change. It is a zoom factor,
          // and it becomes a size on the next lines.
          float     orthographicSize = Pankapu.Helper.Math.Ease(m_zoomTweenEasing, m_zoomTweenTimer, m_zoomTweenStartValue, m_zoomTweenModifier, m_zoomTweenTimerDuration, true);

          // Apply a zoom centralized on the camera target
          ECameraType type;
          Transform target;
          Rect targetOffset;
          Vector2 fixedPosition;
          GetAppliedCameraType(out type, out target, out targetOffset, out fixedPosition);
          Vector2 appliedFixedTargetPosition = Vector2.zero;
          Vector2 relative = Vector2.zero;
          if (target && type != ECameraType.Fixed)
          {
            appliedFixedTargetPosition = new Vector2(target.position.x + targetOffset.x, target.position.y + targetOffset.y);

            // The camera's offset from the target anchor is stored in half-extent units, so the
            // target keeps its screen position through the size change. Example: half width 8 with
            // the camera 4 right of the anchor gives 0.5; at half width 4 the camera ends up 2
            // right.
            relative = new Vector2((currentPosition.x - appliedFixedTargetPosition.x) / (Camera.orthographicSize * Camera.aspect), (currentPosition.y - appliedFixedTargetPosition.y) / Camera.orthographicSize);
          }

          float oldOrthographicSize = Camera.orthographicSize;
          Camera.orthographicSize = m_initialOrthographicSize / orthographicSize;

          if(target && type != ECameraType.Fixed)
          {
            // The view target is overwritten too, so this frame's easing starts with no leftover
            // gap.
            Position = currentPosition = m_viewTargetPosition = new Vector3(appliedFixedTargetPosition.x + relative.x * Camera.orthographicSize * Camera.aspect, appliedFixedTargetPosition.y + relative.y * Camera.orthographicSize, Position.z);
          }

          // If zoom out, verify we have not left the limits
          if (Camera.orthographicSize > oldOrthographicSize)
          {
            localHalfHeight = Camera.orthographicSize;
            localHalfWidth  = localHalfHeight * Camera.aspect;

            lockPositionLeft  = GetHorizontalLimit(currentPosition, AppliedLeftLimits, localHalfWidth, true);
            lockPositionRight = GetHorizontalLimit(currentPosition, AppliedRightLimits, localHalfWidth, false);
            lockPositionBottom = GetVerticalLimit(currentPosition, AppliedBottomLimits, localHalfHeight, true);
            lockPositionTop = GetVerticalLimit(currentPosition, AppliedTopLimits, localHalfHeight, false);

            if (currentPosition.x - localHalfWidth < lockPositionLeft ||
                currentPosition.x + localHalfWidth > lockPositionRight ||
                currentPosition.y - localHalfHeight < lockPositionBottom ||
                currentPosition.y + localHalfHeight > lockPositionTop)
            {
              localHalfHeight         = oldOrthographicSize;
              localHalfWidth          = localHalfHeight * Camera.aspect;

              float   nextLockPositionLeft  = GetHorizontalLimit(targetPosition, AppliedLeftLimits, localHalfWidth, true);
              float   nextLockPositionRight = GetHorizontalLimit(targetPosition, AppliedRightLimits, localHalfWidth, false);
              float   nextLockPositionBottom = GetVerticalLimit(targetPosition, AppliedBottomLimits, localHalfHeight, true);
              float   nextLockPositionTop   = GetVerticalLimit(targetPosition, AppliedTopLimits, localHalfHeight, false);

              // The start-of-frame position is tested at the old size with a 0.01 tolerance. The
              // new view is clamped only if the camera was inside the limits before this step.
              if (targetPosition.x - localHalfWidth >= nextLockPositionLeft - 0.01f &&
                  targetPosition.x + localHalfWidth <= nextLockPositionRight + 0.01f &&
                  targetPosition.y - localHalfHeight >= nextLockPositionBottom - 0.01f &&
                  targetPosition.y + localHalfHeight <= nextLockPositionTop + 0.01f)
              {
                ApplyLimits(ref currentPosition);
                Position                = currentPosition;
              }
            }
          }

          // The tween switches off on the first frame its timer passes the duration.
          if(m_zoomTweenTimer > m_zoomTweenTimerDuration)
          {
            m_zoomTweenTimerEnabled   = false;
          }
        }

        // Limits
        bool    outOfHorizontalLimit    = false;
        bool    outOfVerticalLimit      = false;

        // The limits are measured at the size after any zoom step this frame.
        localHalfHeight         = Camera.orthographicSize;
        localHalfWidth          = localHalfHeight * Camera.aspect;

        lockPositionLeft  = GetHorizontalLimit(currentPosition, AppliedLeftLimits, localHalfWidth, true);
        lockPositionRight = GetHorizontalLimit(currentPosition, AppliedRightLimits, localHalfWidth, false);
        lockPositionBottom = GetVerticalLimit(currentPosition, AppliedBottomLimits, localHalfHeight, true);
        lockPositionTop = GetVerticalLimit(currentPosition, AppliedTopLimits, localHalfHeight, false);

        if (currentPosition.x - localHalfWidth < lockPositionLeft)
        {
          // The reason is recorded per axis: index 0 is horizontal and index 1 is vertical. In
          // modes other than Box, nothing later in this class writes another reason.
          m_moveReasons[0] = EMoveReason.OutOfLimit;
          outOfHorizontalLimit = true;
        }

        if (currentPosition.x + localHalfWidth > lockPositionRight)
        {
          m_moveReasons[0] = EMoveReason.OutOfLimit;
          outOfHorizontalLimit = true;
        }

        if (currentPosition.y - localHalfHeight < lockPositionBottom)
        {
          m_moveReasons[1] = EMoveReason.OutOfLimit;
          outOfVerticalLimit = true;
        }

        if (currentPosition.y + localHalfHeight > lockPositionTop)
        {
          m_moveReasons[1] = EMoveReason.OutOfLimit;
          outOfVerticalLimit = true;
        }

        // Target position
        ECameraType     appliedCameraType;
        // Passing false makes the view target follow the applied target's transform.
        m_viewTargetPosition = ComputeViewTargetPosition(out appliedCameraType, false, Vector3.zero);

        // Instant position update
        if (InstantPositionUpdate == 0)
        {
          // When InstantPositionUpdate is 0 the camera eases; any other value snaps it to the view
          // target. Nothing in this class changes the counter.
          Vector2       cameraSpeed   = new Vector2(CameraSpeed, CameraSpeed);

          // Speed control
          if (outOfHorizontalLimit || outOfVerticalLimit)
          {
            // The unclamped view target is kept in bounds before the target is clamped.
            Vector3     bounds      = m_viewTargetPosition;
            ApplyLimits(ref m_viewTargetPosition);

            if (outOfVerticalLimit)
            {
              // While out of limits, the camera moves at speed 1 instead of CameraSpeed when the
              // reason is still OutOfLimit or it is within a third of the half height of either
              // point. Example: size 5 gives a threshold of 1.665.
              float     localFactor = Camera.orthographicSize * 0.333f;

              if (m_moveReasons[1] == EMoveReason.OutOfLimit ||
                  (Mathf.Abs(m_viewTargetPosition.y - Position.y) < localFactor ||
                    Mathf.Abs(bounds.y - Position.y) < localFactor))
              {
                cameraSpeed.y   = 1.0f;
              }
            }

            if (outOfHorizontalLimit)
            {
              // This is the horizontal counterpart, with the same 0.333 threshold.
              float     localFactor = Camera.orthographicSize * 0.333f;

              if (m_moveReasons[0] == EMoveReason.OutOfLimit ||
                (Mathf.Abs(m_viewTargetPosition.x - Position.x) < localFactor ||
                  Mathf.Abs(bounds.y - Position.y) < localFactor))
              {
                cameraSpeed.x = 1.0f;
              }
            }
          }

          // Easing X from/to box modification
          if (m_moveReasons[0] != EMoveReason.OutOfLimit)
          {
            if (appliedCameraType == ECameraType.Box)
            {
              // xOffset is how far the view target lies from where the camera started this frame.
              float xOffset = m_viewTargetPosition.x - targetPosition.x;

              // Low ease
              if (Mathf.Abs(xOffset) > 0.05f)
              {
                float sign = Mathf.Sign(xOffset);

                // A change of direction restarts the ramp.
                if (sign != m_previousXOffsetSign)
                {
                  m_previousXOffsetSign         = sign;
                  m_goingInTheSameDirectionTimer = 0.0f;
                }
                else
                {
                  m_goingInTheSameDirectionTimer += Time.deltaTime;
                }
              }
              else
              {
                m_goingInTheSameDirectionTimer = 0.0f;
              }

              // Horizontal speed ramps with time spent moving one way. Example with CameraSpeed 8:
              // a timer of 0 gives max(0.25, -0.25) = 0.25, so 2; 0.75 gives 0.5, so 4; 1.25 or
              // more gives 1, so 8.
              cameraSpeed.x = Mathf.Max(0.25f, Mathf.Min(1.0f, (m_goingInTheSameDirectionTimer - 0.25f) / 1.0f)) * CameraSpeed;
            }
          }

          // Each frame covers delta time times speed of the remaining gap. Example: 0.016 s at
          // speed 8 covers 12.8%. Mathf.Lerp clamps the factor, so a factor above 1 lands exactly
          // on the target.
          currentPosition.x = Mathf.Lerp(currentPosition.x, m_viewTargetPosition.x, Time.deltaTime * cameraSpeed.x);
          currentPosition.y = Mathf.Lerp(currentPosition.y, m_viewTargetPosition.y, Time.deltaTime * cameraSpeed.y);
        }
        else
        {
          currentPosition = m_viewTargetPosition;
        }

        // && binds tighter than ||. The position is clamped when it was inside the limits this
        // frame or the update is instant; otherwise the camera glides back toward the clamped view
        // target.
        if(!outOfVerticalLimit && !outOfHorizontalLimit || InstantPositionUpdate > 0)
        {
          ApplyLimits(ref currentPosition);
        }

        Position = currentPosition;

        // Apply target rotation
        if (FollowRotation)
        {
          // FollowRotationTarget has to be set whenever FollowRotation is on.
          Vector3   targetEulerAngles = FollowRotationTarget.eulerAngles;
          float     dampingFactor = Time.deltaTime * FollowRotationDampingFactor;
          Vector3   resultEulerAngles = EulerAngles;

          // LerpAngle takes the shortest way around the 0/360 wrap, so 350 to 10 degrees passes
          // through 0.
          resultEulerAngles.x = Mathf.LerpAngle(resultEulerAngles.x, targetEulerAngles.x, dampingFactor);
          resultEulerAngles.y = Mathf.LerpAngle(resultEulerAngles.y, targetEulerAngles.y, dampingFactor);
          resultEulerAngles.z = Mathf.LerpAngle(resultEulerAngles.z, targetEulerAngles.z, dampingFactor);

          EulerAngles = resultEulerAngles;
        }
      }
    }

    private void LaunchLevelStartAction()
    {
      // The action is created and started once, 0.5 s after Start.
      LevelStartAction action = new LevelStartAction();
      action.Start();
    }

    /// <summary>
    /// Compute view target position
    /// </summary>
    /// <param name="appliedCameraType">applied camera type</param>
    /// <param name="overrideTargetPosition">use the given target position instead of the applied target's one?</param>
    /// <param name="targetPosition">target position (only used if overridden)</param>
    public Vector3 ComputeViewTargetPosition(out ECameraType appliedCameraType, bool overrideTargetPosition, Vector3 targetPosition)
    {
      // View position
      Vector3 viewPosition = new Vector3(0.0f, 0.0f, Position.z);

      Transform appliedTarget;
      Rect appliedTargetOffset;
      Vector2 appliedFixedPosition;
      // The applied target takes its position from the same precedence that UpdatePosition uses.
      GetAppliedCameraType(out appliedCameraType, out appliedTarget, out appliedTargetOffset, out appliedFixedPosition);

      // With no applied target and no override, the targetPosition argument is used as given;
      // UpdatePosition passes zero.
      if (!overrideTargetPosition && appliedTarget)
      {
        targetPosition = appliedTarget.position;
      }

      switch (appliedCameraType)
      {
        case ECameraType.Fixed:
          {
            // Every mode except Box clears the flag, so a later switch back to Box builds a fresh
            // box around the target.
            BoxPositionInitialized = false;

            viewPosition.x = appliedFixedPosition.x;
            viewPosition.y = appliedFixedPosition.y;
          }
          break;

        case ECameraType.Centered:
          {
            BoxPositionInitialized = false;

            // Only the offset's x and y are used here; its width and height matter only to Box
            // mode.
            viewPosition.x = targetPosition.x + appliedTargetOffset.x;
            viewPosition.y = targetPosition.y + appliedTargetOffset.y;
          }
          break;

        case ECameraType.Forward:
          {
            BoxPositionInitialized = false;

            // The lead distance is a tenth of this width. Example: size 5 at zoom 1 gives 10;
            // aspect 16/9 gives 17.78, so the lead is about 1.78, in the direction of the sign of
            // Target's lossyScale.x.
            float localHalfHeight         = UnityEngine.Camera.main.orthographicSize * 2.0f / AppliedZoom;
            float localHalfWidth          = localHalfHeight * UnityEngine.Camera.main.aspect;

            float forwardOffset = localHalfWidth / 10.0f;
            viewPosition.x = targetPosition.x + appliedTargetOffset.x + (Target.lossyScale.x > 0.0f ? forwardOffset : -forwardOffset);
            viewPosition.y = targetPosition.y + appliedTargetOffset.y;
          }
          break;

        case ECameraType.Box:
          {
            // Box size
            Vector2 boxSize = GetBoxSizeWithAppliedZoom();

            // Target position
            if (!BoxPositionInitialized)
            {
              // The first Box pass builds the box around the target. m_boxPosition.x is the box's
              // left edge, and m_boxPosition.y acts as its top edge in every check below. Example:
              // target (10, 0), offset (0, 1, 1, 2) and box (3, 6.5) give x 8.5, top 6.5 and a
              // view at (10, 3.25).
              BoxPositionInitialized = true;

              // Compute box position
              m_boxPosition.x = targetPosition.x + appliedTargetOffset.x - boxSize.x / 2;
              m_boxPosition.y = targetPosition.y + appliedTargetOffset.y - appliedTargetOffset.height / 2 + boxSize.y;

              viewPosition.x = targetPosition.x + appliedTargetOffset.x;
              viewPosition.y = m_boxPosition.y - boxSize.y / 2;

              m_previousBoxComputation = viewPosition;
            }
            else
            {
              // This sizing uses the Camera field; Forward mode uses Camera.main.
              float localHalfHeight         = Camera.orthographicSize * 2.0f / AppliedZoom;
              float localHalfWidth          = localHalfHeight * Camera.aspect;

              // Horizontal val
              float forwardOffset = localHalfWidth / 10.0f;

              // The box moves left when the target's left edge crosses the box's left edge, or
              // when the target has been idle for more than 5 s facing left. Example: the target
              // moves to 8.6 with width 1, its left edge 8.1 is below 8.5, so the box edge becomes
              // 8.1 and the view leads left.
              if (targetPosition.x + appliedTargetOffset.x - appliedTargetOffset.width / 2 < m_boxPosition.x || (m_targetImmobileTimer > 5.0f && m_target.lossyScale.x < 0.0f))
              {
                viewPosition.x = targetPosition.x + appliedTargetOffset.x - forwardOffset;
                m_boxPosition.x = targetPosition.x + appliedTargetOffset.x - appliedTargetOffset.width / 2;

                if (m_targetImmobileTimer > 5.0f)
                {
                  m_moveReasons[0] = EMoveReason.ImmobileTarget;
                }
                else
                {
                  m_moveReasons[0] = EMoveReason.FollowTarget;
                }
              }
              else if (targetPosition.x + appliedTargetOffset.x + appliedTargetOffset.width / 2 > m_boxPosition.x + boxSize.x || (m_targetImmobileTimer > 5.0f && m_target.lossyScale.x > 0.0f))
              {
                viewPosition.x = targetPosition.x + appliedTargetOffset.x + forwardOffset;
                m_boxPosition.x = targetPosition.x + appliedTargetOffset.x + appliedTargetOffset.width / 2 - boxSize.x;

                if (m_targetImmobileTimer > 5.0f)
                {
                  m_moveReasons[0] = EMoveReason.ImmobileTarget;
                }
                else
                {
                  m_moveReasons[0] = EMoveReason.FollowTarget;
                }
              }
              else
              {
                // While the target stays inside the box, the horizontal view holds still.
                viewPosition.x = m_previousBoxComputation.x;
              }

              // Vertical val
              if (m_targetImmobileTimer > 5.0f)
              {
                // An idle target re-centers the view vertically on the box without moving the box.
                viewPosition.y = m_boxPosition.y - boxSize.y / 2;
                m_moveReasons[1] = EMoveReason.ImmobileTarget;
              }
              else if (targetPosition.y + appliedTargetOffset.y + appliedTargetOffset.height / 2 > m_boxPosition.y)
              {
                // The target's top rose above the box top, so the box is raised to it.
                m_boxPosition.y = targetPosition.y + appliedTargetOffset.y + appliedTargetOffset.height / 2;
                viewPosition.y = m_boxPosition.y - boxSize.y / 2;

                m_moveReasons[1] = EMoveReason.FollowTarget;
              }
              else if (targetPosition.y + appliedTargetOffset.y - appliedTargetOffset.height / 2 < m_boxPosition.y - boxSize.y)
              {
                // The target's bottom fell below the box bottom (the top minus the height), so the
                // box drops until its bottom edge meets the target's.
                m_boxPosition.y = targetPosition.y + appliedTargetOffset.y - appliedTargetOffset.height / 2 + boxSize.y;
                viewPosition.y = m_boxPosition.y - boxSize.y / 2;

                m_moveReasons[1] = EMoveReason.FollowTarget;
              }
              else
              {
                viewPosition.y = m_previousBoxComputation.y;
              }

              // The result is stored so the next frame can hold the same view on an axis that did
              // not move.
              m_previousBoxComputation = viewPosition;
            }
          }
          break;
      }

      return viewPosition;
    }

    /// <summary>
    /// Spawn start event handler
    /// </summary>
    void OnSpawnStartEventHandler(PankapuEventArgs args)
    {
      SpawnStartEvent spawnStartEvent  = args.Event as SpawnStartEvent;

      // Only the main character's spawn with ResetCameraPosition set moves the camera, and only at
      // Display priority.
      if (spawnStartEvent.Target.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter) && spawnStartEvent.ResetCameraPosition)
      {
        switch (args.Priority)
        {
          case EventDispatcher.EPriority.Display:
          {
            float zoom = AppliedZoom;
            // The size is set directly, with no tween, to match the applied zoom.
            Camera.orthographicSize = m_initialOrthographicSize / zoom;

            ECameraType     appliedCameraType;
            // The spawn position is used when there is no Target or Target is the spawning
            // character; otherwise Target's current position is used.
            Vector3 spawnTargetPosition = (!Target || Target == spawnStartEvent.Target.GetComponent<Transform>()) ? spawnStartEvent.Position : Target.position;
            Vector3 newPosition = ComputeViewTargetPosition(out appliedCameraType, true, spawnTargetPosition);
            ApplyLimits(ref newPosition);
            // Setting the view target as well means the next UpdatePosition has no gap left to
            // ease across.
            Position = m_viewTargetPosition = newPosition;
          }
          break;
        }
      }
    }

    /// <summary>
    /// Spawn end event handler
    /// </summary>
    void OnSpawnEndEventHandler(PankapuEventArgs args)
    {
      SpawnEndEvent spawnEndEvent  = args.Event as SpawnEndEvent;

      if (spawnEndEvent.Target.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter))
      {
        switch (args.Priority)
        {
          case EventDispatcher.EPriority.Display:
          {
            // Enabling here lets UpdatePosition and the zoom tweens run from now on.
            IsEnabled = true;
          }
          break;
        }
      }
    }

    /// <summary>
    /// Pause blur component
    /// </summary>
    protected BlurOptimized         m_blur;

    /// <summary>
    /// Tonemapping component
    /// </summary>
    protected Tonemapping           m_tonemapping;

    /// <summary>
    /// Blur enabled (counter : >0 == enable)
    /// </summary>
    private int BlurEnabled
    {
      get
      {
        return m_blurEnabled;
      }
      set
      {
        m_blurEnabled               = value;
        // Both effects share one counter and stay on while it is above zero. Example: two dialog
        // starts and one end leave it at 1, still blurred.
        m_tonemapping.enabled         = m_blur.enabled = ( m_blurEnabled > 0 );
      }
    }
    int m_blurEnabled = 0;

    /// <summary>
    /// Pause start event handler
    /// </summary>
    void OnPauseStartEventHandler(PankapuEventArgs args)
    {
      PauseStartEvent pauseStartEvent  = args.Event as PauseStartEvent;
      // Only dialog and hint pauses count; the end handler applies the same filter, so each
      // matched start and end pair cancels out.
      if (pauseStartEvent.PauseType == EPauseType.Dialog || pauseStartEvent.PauseType == EPauseType.Hint)
      {
        BlurEnabled++;
      }
    }

    /// <summary>
    /// Pause end event handler
    /// </summary>
    void OnPauseEndEventHandler(PankapuEventArgs args)
    {
      PauseEndEvent pauseEndEvent  = args.Event as PauseEndEvent;
      if (pauseEndEvent.PauseType == EPauseType.Dialog || pauseEndEvent.PauseType == EPauseType.Hint)
      {
        BlurEnabled--;
      }
    }
  }
}
