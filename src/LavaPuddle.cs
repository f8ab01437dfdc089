/*
 * A temporary lava strip drawn along Ferr2D paths that burns for Duration seconds, spawning pooled
 * flame sprites at random spots along its first path, then fades its terrains' alpha and
 * deactivates itself. Path length is measured in OnEnable, so the vertices must be filled before
 * activation. It listens for ground-change events and disables itself once its gravity element is
 * no longer grounded. Disable restores the base colours, moves the object far away and deactivates
 * it a second later.
 */
using System;
using UnityEngine;

namespace Pankapu
{
	public class LavaPuddle : GameElement
	{
		public Ferr2DT_PathTerrain[] Terrains;
		public Ferr2D_Path[] Ferr2DPaths;

		public GravityGameElement GravityGameElement;
		public LethalZone LethalZone;
		

		// fire
		public AnimatorController FlamePrefab;
		/// <summary>
		/// Flames per second per unit of path length; with FlamePerUnit the pool is preallocated to
		/// their rounded product, e.g. 10 × 2 = 20.
		/// </summary>
		public float FlamePerSeconds = 10f;
		public float FlamePerUnit = 2f;
		public float FlameMinScale = 0.5f;
		public float FlameMaxScale = 1f;
		public float FlameVerticalOffset = 1f;
		private MonoBehaviourPool<AnimatorController> m_flamePool;

		

		private bool m_timerEnabled = false;
		private float m_timer = 0f;
		/// <summary>
		/// OnEnable runs the timer only when this is above 0; at 0 no flames spawn and no automatic
		/// fade starts.
		/// </summary>
		public float Duration = 5f;



		private bool m_fadeOutTimerEnabled = false;
		private float m_fadeOutTimer = 0f;
		public float FadeOutDuration = 0.5f;

		/// <summary>
		/// Unspent spawn time carried between frames so fractional flames are not lost.
		/// </summary>
		private float m_flameTimer = 0f;







		/// <summary>
		/// Vertex colours captured in Awake; the fade scales their alpha and Disable restores them.
		/// </summary>
		private Color[] m_terrainBaseColors;

		/// <summary>
		/// Sum of distances between consecutive vertices of Ferr2DPaths[0].
		/// </summary>
		private float m_length;

		#region Unity Methods
		protected override void Awake()
		{
			base.Awake();

			m_terrainBaseColors = new Color[Terrains.Length];
			for(int i = 0; i < m_terrainBaseColors.Length; ++i)
			{
				m_terrainBaseColors[i] = Terrains[i].vertexColor;
			}

			m_flamePool = new MonoBehaviourPool<AnimatorController>(FlamePrefab, Mathf.RoundToInt(FlamePerSeconds * FlamePerUnit), true, transform);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Terrains = null;
			Ferr2DPaths = null;
			GravityGameElement = null;
			LethalZone = null;
			FlamePrefab = null;
			m_terrainBaseColors = null;

			if(m_flamePool != null)
			{
				m_flamePool.Destroy();
				m_flamePool = null;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			m_length = 0f;
			// Only the first path is measured, and flames are placed on that same path.
			Ferr2D_Path path = Ferr2DPaths[0];
			for(int i = 0; i < path.pathVerts.Count - 1; ++i)
			{
				m_length += Vector2.Distance(path.pathVerts[i], path.pathVerts[i+1]);
			}

			m_timer = 0f;
			m_timerEnabled = Duration > 0f;

			EventDispatcher.Singleton.addEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, onGroundChangeEventHandler);
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			EventDispatcher.Singleton.removeEventHandler(EEventType.GroundChange, EventDispatcher.EPriority.Condition, onGroundChangeEventHandler);
		}
		#endregion

		#region Implement GameElement
		public override void Run()
		{
			base.Run();

			if(m_fadeOutTimerEnabled)
			{
				m_fadeOutTimer += Time.deltaTime;

				for(int i =0; i < Terrains.Length; ++i)
				{
					// Linear fade, e.g. 0.25 s into 0.5 s gives half the base alpha.
					float alpha = Mathf.Max(0f, 1f - m_fadeOutTimer / FadeOutDuration);
					Color col = Terrains[i].vertexColor;
					col.a = alpha * m_terrainBaseColors[i].a;
					Terrains[i].vertexColor = col;

					// Ferr2DPaths is read with Terrains indices, so it needs at least as many
					// entries.
					Ferr2DPaths[i].UpdateDependants();
				}

				if(m_fadeOutTimer > FadeOutDuration)
				{
					m_fadeOutTimerEnabled = false;

					Disable();
				}
			}
			if(m_timerEnabled)
			{
				m_timer += Time.deltaTime;
				m_flameTimer += Time.deltaTime;

				// spawn flames
				int count = Mathf.FloorToInt(m_flameTimer * FlamePerSeconds * FlamePerUnit * m_length);
				for(int i = 0; i < count; ++i)
				{
					Vector3 position = Vector3.zero;
					Vector3 rotation = Vector3.zero;

					float oldLength = 0f;
					// Picks a random distance along the path, then walks segments until the one
					// containing it.
					float flameLength = UnityEngine.Random.value * m_length;
					Ferr2D_Path path = Ferr2DPaths[0];
					for(int j = 0; j < path.pathVerts.Count - 1; ++j)
					{
						Vector2 point = path.pathVerts[j];
						Vector2 nextPoint = path.pathVerts[j+1];

						Vector2 diff = nextPoint - point;
						float currentLength = diff.magnitude;
						if(oldLength + currentLength > flameLength)
						{
							float angle = Mathf.Atan2(diff.y, diff.x);
							rotation.z = angle * Mathf.Rad2Deg;
							Vector3 pos = Vector3.Lerp(point, nextPoint, (flameLength - oldLength) / currentLength);
							// Offsets along the segment normal (angle + 90°) by
							// FlameVerticalOffset.
							position.x = pos.x + Mathf.Cos(angle + Mathf.PI * 0.5f) * FlameVerticalOffset;
							position.y = pos.y + Mathf.Sin(angle + Mathf.PI * 0.5f) * FlameVerticalOffset;
							break;
						}

						oldLength += currentLength;
					}

					AnimatorController flame = m_flamePool.GetObject();
					flame.LocalEulerAngles = rotation;
					flame.LocalPosition = position;
					float scale = UnityEngine.Random.Range(FlameMinScale, FlameMaxScale);
					Vector3 localScale = flame.CachedTransform.localScale;
					// Random horizontal flip.
					localScale.x = UnityEngine.Random.value < 0.5f ? -scale : scale;
					flame.CachedTransform.localScale = localScale;
					flame.gameObject.SetActive(true);
				}
				m_flameTimer -= count / (FlamePerUnit * m_length *FlamePerSeconds);
				if(m_flameTimer < 0f) { m_flameTimer = 0f; }

				if(m_timer > Duration)
				{
					m_timerEnabled = false;
					FadeOut();
				}
			}
		}
		#endregion

		#region Event Handler
		private void onGroundChangeEventHandler(PankapuEventArgs args)
		{
			var eventArgs = args.Event as GroundChangeEvent;
			// Only events about this puddle's own gravity element matter.
			if(GravityGameElement.Equals(eventArgs.Target))
			{
				if(!GravityGameElement.IsGrounded)
				{
					Disable();
				}
			}
		}
		#endregion

		public void FadeOut()
		{
			m_fadeOutTimerEnabled = true;
			m_fadeOutTimer = 0f;
		}

		public void Disable()
		{
			m_timerEnabled = false;
			m_fadeOutTimerEnabled = false;
			for(int i =0; i < Terrains.Length; ++i)
			{
				Terrains[i].vertexColor = m_terrainBaseColors[i];
			}

			// Moves the puddle far away at once, then deactivates it a second later.
			Position += Vector3.up * 100000f + Vector3.left * 100000f;

			Invoke("realDisable", 1f);
		}

		private void realDisable()
		{
			gameObject.SetActive(false);
		}
	}
}
