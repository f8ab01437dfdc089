/*
 * Raises the Lava transform on each Run, at a speed sampled from the chosen easing between 0 and
 * Speed over TimeToReachMaxSpeed seconds.
 */
using UnityEngine;
using Pankapu.Helper;

namespace Pankapu
{
  public class MovingLavaController : GameElement
  {
    public Transform Lava;

    public float Speed = 4f;
    public float TimeToReachMaxSpeed = 2f;
    public Math.EEasingType Easing = Math.EEasingType.CubicIn;

    private float m_timer;
    private bool m_timerEnabled = true;

    private float m_currentSpeed;

    protected override void OnDestroy ()
    {
      base.OnDestroy ();
      this.Lava = null;
    }

    public override void Run ()
    {
      base.Run ();

      if (m_timerEnabled)
      {
        m_timer += Time.deltaTime;
        m_currentSpeed = Math.Ease (Easing, m_timer, 0, Speed, TimeToReachMaxSpeed, true);
        // Once the timer passes TimeToReachMaxSpeed, the easing stops being sampled and the last
        // speed is kept.
        m_timerEnabled = m_timer < TimeToReachMaxSpeed;
      }

      this.Lava.transform.position += Vector3.up * m_currentSpeed * Time.deltaTime;
    }
  }
}
