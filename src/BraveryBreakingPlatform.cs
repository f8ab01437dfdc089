/*
 * Runs a platform that breaks at once under a MovableActor whose InstantBreakPlatform is set, then
 * respawns once its spot is clear. Break hides Body and disables GroundCollider, then starts the
 * respawn timer. Run advances that timer each frame and turns on RespawnFX during the last 0.9 s.
 * When the time is up, it tests the GroundCollider area against the RespawnCheck layers. If
 * nothing overlaps, the body and collider come back; otherwise it waits half a second and tests
 * again. Body selects which entry of Bodies is shown.
 */
using UnityEngine;

namespace Pankapu
{
  [ExecuteInEditMode]
  public class BraveryBreakingPlatform : AbstractInstantBreakingPlatform
  {
    public float RespawnTime = 5;

    public GameObject[] Bodies;
    public BoxCollider2D GroundCollider;
    public LayerMask RespawnCheck;
    public GameObject DestroyFX;
    public GameObject RespawnFX;

    public FMODUnity.StudioEventEmitter DestroyEmitter;

    private bool m_respawnTimerEnabled;
    private float m_respawnTimer;

    [SerializeField]
    private GameObject m_body;

    public GameObject Body
    {
      get { return m_body; }
      set
      {
        if (m_body != value)
        {
          m_body = value;
          UpdateBodyVisibility();
        }
      }
    }

    public void UpdateBodyVisibility()
    {
      for (int i = 0; i < Bodies.Length; i++)
      {
        var body = Bodies[i];
        // Only the entry equal to Body stays active, and if Body is not in Bodies every entry is
        // hidden.
        body.SetActive(body == Body);
        // Random.Range with int arguments excludes the upper bound, so it returns 0 or 1 and each
        // body gets a 50% chance of a horizontal flip.
        body.GetComponent<Transform>().localScale = new Vector3(Random.Range(0, 2) == 0 ? -1 : 1, 1, 1);
      }
    }

    public override void Run()
    {
      base.Run();
      if (m_respawnTimerEnabled)
      {
        m_respawnTimer += Time.deltaTime;
        
        // With RespawnTime 5, the respawn effect turns on once the timer reaches 4.1.
        if (RespawnTime - m_respawnTimer <= 0.9f)
        {
          RespawnFX.gameObject.SetActive(true);
        }

        if (m_respawnTimer >= RespawnTime)
        {
          Vector2 pos = Position;
          Vector2 halfSizeCollier = GroundCollider.size / 2;

          // The area tested is the collider's size and offset placed at the current Position, as
          // an axis-aligned box with rotation and scale ignored.
          var collider = Physics2D.OverlapArea(pos + GroundCollider.offset - halfSizeCollier, pos + GroundCollider.offset + halfSizeCollier, RespawnCheck);

          if (!collider)
          {
            m_respawnTimerEnabled = false;
            Body.SetActive(true);
            GroundCollider.enabled = true;
          }
          else
          {
            // With RespawnTime 5 the timer goes back to 4.5, so the test repeats after 0.5 s.
            // RespawnFX stays on because 0.5 is below the 0.9 threshold.
            m_respawnTimer = RespawnTime - 0.5f; // will retry a bit after to see if it not block anymore 
          }
        }
      }
    }

    public override bool CheckBreak(IGroundedGameElement gameElement)
    {
      var actor = gameElement as MovableActor;
      return actor ? actor.InstantBreakPlatform : false;
    }

    public override void Break()
    {
      DestroyEmitter.Play();
      DestroyFX.SetActive(true);
      Body.SetActive(false);
      GroundCollider.enabled = false;
      m_respawnTimer = 0;
      m_respawnTimerEnabled = true;

      ClearGroundedElements();
    }
  }
}
