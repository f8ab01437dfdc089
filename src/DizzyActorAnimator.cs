/*
 * Plays hit animations when an actor becomes dizzy, and ends those dizziness actions when the
 * animations finish. On DizzinessStart, startDizziness chooses an animation. If that animation
 * should end the dizziness, the event's action is stored under the animation name. When Spine
 * reports that animation ended, every action stored under the name is stopped and the entry
 * removed. startDizziness and endDizziness raise and lower BlockingAnimationCount for the same
 * three reasons, so overrides must keep them paired. The actor can also be turned to face whatever
 * hit it.
 */
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

namespace Pankapu
{
  public abstract class DizzyActorAnimator : ActorAnimator
  {
    // PUBLIC //
    public const string HIT_ANIMATION = "OK_hit";
    
    [Header("Hit")]
    public bool HasAirHit;
    public const string HIT_AIR_ANIMATION = "OK_hit_air";
    /// <summary>
    /// Turns the actor toward the source for AttackHit and ActorHit only; LethalZone dizziness
    /// never flips it.
    /// </summary>
    public bool FaceSourceOfDizziness = true;

    // PRIVATE //
    private Dictionary<string, List<AbstractAction>> m_dizzinessByAnimation = new Dictionary<string, List<AbstractAction>>();

    protected override void OnEnable()
    {
      base.OnEnable();

      EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Display, OnDizzinessStartEventHandler);
      EventDispatcher.Singleton.addEventHandler(EEventType.DizzinessEnd, EventDispatcher.EPriority.Display, OnDizzinessEndEventHandler);
    }

    protected override void OnDisable()
    {
      base.OnDisable();

      EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessStart, EventDispatcher.EPriority.Display, OnDizzinessStartEventHandler);
      EventDispatcher.Singleton.removeEventHandler(EEventType.DizzinessEnd, EventDispatcher.EPriority.Display, OnDizzinessEndEventHandler);
    }

    private void OnDizzinessStartEventHandler(PankapuEventArgs args)
    {
      DizzinnessStartEvent e = args.Event as DizzinnessStartEvent;
      if (e.Actor == Actor)
      {
        switch (args.Priority)
        {
          case EventDispatcher.EPriority.Display:
            bool stopDizzinessAtAnimationEnd;
            string animation;
            startDizziness(e, out stopDizzinessAtAnimationEnd, out animation);
            if (stopDizzinessAtAnimationEnd)
            {
              List<AbstractAction> dizziness;
              // Several dizziness actions can wait on the same animation name. Each is appended,
              // so all of them are stopped together when that animation ends.
              if (!m_dizzinessByAnimation.TryGetValue(animation, out dizziness))
              {
                dizziness = new List<AbstractAction>();
                m_dizzinessByAnimation.Add(animation, dizziness);
              }
              dizziness.Add(e.Action);
            }

            if (FaceSourceOfDizziness)
            {
              switch (e.Reason)
              {
                case EDizzinessReason.AttackHit:
                  case EDizzinessReason.ActorHit:
                  // The facing vector is the z rotation's cos and sin scaled by lossyScale.x, so a
                  // mirrored actor points the other way. The dominant axis decides which
                  // coordinate of the source is compared. Example: rotation 0 and scale -1 give
                  // direction (-1,0). A source at greater x has sign +1, which differs from -1, so
                  // LookingToTheRight is toggled.
                  float rad = m_transform.eulerAngles.z * Mathf.Deg2Rad;
                Vector3 direction = new Vector3(Mathf.Cos(rad) * m_transform.lossyScale.x, Mathf.Sin(rad) * m_transform.lossyScale.x, 0.0f);
                if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
                {
                  if (Mathf.Sign(e.Source.Position.x - Position.x) != Mathf.Sign(direction.x))
                  {
                    LookingToTheRight = !LookingToTheRight;
                  }
                }
                else
                {
                  if (Mathf.Sign(e.Source.Position.y - Position.y) != Mathf.Sign(direction.y))
                  {
                    LookingToTheRight = !LookingToTheRight;
                  }
                }
                break;
                default:
                break;
              }
            }
            break;
        }
      }
    }

    private void OnDizzinessEndEventHandler(PankapuEventArgs args)
    {
      DizzinnessEndEvent e = args.Event as DizzinnessEndEvent;
      if (e.Actor == Actor)
      {
        switch (args.Priority)
        {
          case EventDispatcher.EPriority.Display:
            endDizziness(e);
            break;
        }
      }
    }
    /////////////////////////////////////////////////////////////////////////////

    // ANIMATION //
    ///////////
    // PROTECTED //
    ///////////
    protected virtual void startDizziness(DizzinnessStartEvent e, out bool stopDizzinessAtAnimationEnd, out string animation)
    {
      switch (e.Reason)
      {
        case EDizzinessReason.AttackHit:
          case EDizzinessReason.ActorHit:
          case EDizzinessReason.LethalZone:
          {
            stopDizzinessAtAnimationEnd = true;
            if (HasAirHit && !Actor.IsGrounded)
            {
              animation = HIT_AIR_ANIMATION;
            }
            else
            {
              animation = HIT_ANIMATION;
            }
            // Incremented before playing. endDizziness decrements for the same three reasons,
            // which keeps the count balanced across one start and end.
            BlockingAnimationCount++;
            PlayAnimation(animation, false);
            break;
          }
        default:
          {
            // Other reasons play nothing and store nothing, since the empty name is never added to
            // the map.
            stopDizzinessAtAnimationEnd = false;
            animation = string.Empty;
            break;
          }
      }
    }

    protected virtual void endDizziness(DizzinnessEndEvent e)
    {
      switch (e.Reason)
      {
        case EDizzinessReason.ActorHit:
          case EDizzinessReason.AttackHit:
          case EDizzinessReason.LethalZone:
          {
            BlockingAnimationCount--;
            break;
          }
      }
    }
    /////////////////////////////////////////////////////////////////////////////

    // SPINE //
    protected override void onAnimationEndEventHandler(Spine.TrackEntry trackEntry)
    {
      base.onAnimationEndEventHandler(trackEntry);

      // Stop dizziness actions if needed
      if (m_dizzinessByAnimation.Count > 0)
      {
        string animation = trackEntry.Animation.name;
        List<AbstractAction> dizziness;
        if (m_dizzinessByAnimation.TryGetValue(animation, out dizziness))
        {
          for (int i = 0; i < dizziness.Count; ++i)
          {
            dizziness[i].Stop();
          }
          // The key is removed only after all its actions are stopped. Actions under other names
          // keep waiting.
          m_dizzinessByAnimation.Remove(animation);
        }
      }
    }
  }
}
