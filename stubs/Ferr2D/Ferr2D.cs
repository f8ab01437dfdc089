// Stand-in for the Ferr2D terrain tool (Ferr2D_Path, Ferr2DT_PathTerrain): a path's points and the terrain built on it (no mesh).
using System.Collections.Generic;
using UnityEngine;

public class Ferr2D_Path : MonoBehaviour
{
	public bool closed;
	public List<Vector2> pathVerts = new List<Vector2>();

	public int Count { get { return pathVerts.Count; } }

	// Rebuilds the terrains on this object from the current points (only their colliders exist here).
	public void UpdateDependants(bool aRebuildCollider = false)
	{
		if (aRebuildCollider) foreach (var terrain in GetComponents<Ferr2DT_PathTerrain>()) terrain.RecreateCollider();
	}
}

public class Ferr2DT_PathTerrain : MonoBehaviour
{
	public Color vertexColor = Color.white;
	private List<List<Vector2>> m_colliderVerts;

	public void RecreateCollider()
	{
		m_colliderVerts = null;
	}

	// The collider's outline in local space: the path's points as one line (built on first request and on RecreateCollider).
	public List<List<Vector2>> GetColliderVerts()
	{
		if (m_colliderVerts == null)
		{
			var path = GetComponent<Ferr2D_Path>();
			m_colliderVerts = new List<List<Vector2>> { path != null ? new List<Vector2>(path.pathVerts) : new List<Vector2>() };
		}
		return m_colliderVerts;
	}
}
