/*
 * Owns a pool of spawn effects and hands one out per Display call, placed, scaled, randomly
 * rotated and linked to an actor. The singleton is found lazily or set in Start. Pool items are
 * marked DontDestroyOnLoad so they survive scene loads, which is why the instance registered as
 * the singleton destroys them itself in OnDestroy.
 */
using UnityEngine;
using Pankapu;

namespace Pankapu
{
public class EnemySpawnFxManager : MonoBehaviour
{
  // Singleton
  private static EnemySpawnFxManager s_singleton;
  public static EnemySpawnFxManager Singleton
  {
    get
    {
      if (s_singleton == null)
      {
        // Stays null when no manager exists in the loaded scenes.
        s_singleton = FindObjectOfType<EnemySpawnFxManager>();
      }
      return s_singleton;
    }
  }

  public EnemySpawnFx EnemySpawnPrefab;

  // PRIVATE //
  private MonoBehaviourPool<EnemySpawnFx> m_pool;
	/////////////////////////////////////////////////////////////////////////////
  private void OnDestroy()
  {
    if (s_singleton == this)
    {
      for (int i = 0; i < m_pool.Items.Count; ++i)
      {
        EnemySpawnFx fx = m_pool.Items[i];
        if (fx)
        {
          Destroy(fx.gameObject);
        }
      }
      m_pool = null;
      s_singleton = null;
    }
  }
  
	private void Start()
  {
    if (s_singleton == null) s_singleton = this;

    // Create pool
    m_pool = new MonoBehaviourPool<EnemySpawnFx>(EnemySpawnPrefab, 1, true);

    // Keep alive
    for (int i = 0; i < m_pool.Items.Count; ++i)
    {
      DontDestroyOnLoad(m_pool.Items[i]);
    }
  }
	/////////////////////////////////////////////////////////////////////////////
	public EnemySpawnFx Display(Vector3 position, Vector3 scale, Actor actor)
	{
    EnemySpawnFx fx = m_pool.GetObject();
    fx.Position = position;
    fx.CachedTransform.localScale = scale;
    // The z rotation is random between 0 and 360 degrees, so repeated spawns look different.
    fx.LocalEulerAngles = new Vector3(0, 0, Random.Range(0f, 360f));
    fx.TargetController.LinkedActor = actor;
    fx.ElectricParticles.LinkedActor = actor;
    fx.gameObject.SetActive(true);
    // Applied again on each hand-out, so the effect given out here also survives scene loads.
    DontDestroyOnLoad(fx);

    return fx;
	}
}
}
