/*
 * Reports whether the main character stands inside ActivationZone, a rectangle defined relative to
 * this transform. Awake and the Position setter convert it to world space. Run tests the
 * character's position against the world rectangle each frame and raises IsActivatedChanged only
 * when the result flips.
 */
using UnityEngine;
using System;
using Pankapu.Helper;

namespace Pankapu
{
  public class PositionTriggerPlatform : GameElement
  {
    /// <summary>
    /// Defaults to a 10 by 5 rectangle at the local origin.
    /// </summary>
    public Rect ActivationZone = new Rect(0, 0, 10, 5);

    private Rect m_worldActivationZone;

    private bool m_isActivated;
    public bool IsActivated
    {
      get { return m_isActivated; }
      set
      {
        // The event fires only on a real change and always receives the same shared EventArgs
        // instance.
        bool valueChanged = !(value == m_isActivated);
        m_isActivated = value;
        if (valueChanged && IsActivatedChanged != null)
        {
          IsActivatedChanged(this, m_eventArgs);
        }
      }
    }

    public event EventHandler IsActivatedChanged;

    public override Vector3 Position
    {
      get
      {
        return base.Position;
      }
      set
      {
        base.Position = value;
        // Only moves made through this setter refresh the world rectangle.
        m_worldActivationZone = Pankapu.Helper.Math.ConvertFromLocalToWorldSpace(m_transform, ActivationZone, true);
      }
    }

    private EventArgs m_eventArgs = new EventArgs();

    protected override void Awake()
    {
      base.Awake();
      m_worldActivationZone = Pankapu.Helper.Math.ConvertFromLocalToWorldSpace(m_transform, ActivationZone, true);
    }

    public override void Run()
    {
      base.Run();

      IsActivated = m_worldActivationZone.Contains(GameManager.Singleton.MainCharacter.Position); 
    }
  }
}
