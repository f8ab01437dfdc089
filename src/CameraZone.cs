/*
 * While a qualifying actor is inside this trigger, it pushes its chosen camera changes onto a
 * GameCamera: camera type, zoom and per-side limit transforms. It pulls them off again when the
 * last actor leaves or the component is disabled. Colliders inside are tracked in a list, and the
 * IsEnabled setter turns a change in the list's non-emptiness into one add or one remove per
 * option. The zone itself is the key the camera removes by. Limit arrays are sorted just before
 * they are handed over.
 */
using UnityEngine;
using System.Collections.Generic;
using Pankapu.Helper;
using EEasingType = Pankapu.Helper.Math.EEasingType;

namespace Pankapu
{
	[RequireComponent(typeof(Collider2D))]
	public class CameraZone : MonoBehaviour, GameCamera.IZoomModifier
	{
		public GameCamera Camera;
		public Actor[] Actors;
		public bool IncludePankapu = true;
		public bool ChangeCameraType;
		public GameCamera.ECameraType CameraType;
		public Transform CameraTarget;
		public Vector2 CameraPosition;

		public bool ChangeZoom;
		public float Zoom = 1f;
		public float ZoomSpeed = 0.2f;
		public EEasingType ZoomEasing = EEasingType.CubicOut;

		public bool ChangeTopLimit;
		public Transform[] TopLimits;
		public bool ChangeBottomLimit;
		public Transform[] BottomLimits;
		public bool ChangeLeftLimit;
		public Transform[] LeftLimits;
		public bool ChangeRightLimit;
		public Transform[] RightLimits;

		bool m_isEnabled = false;
		List<Collider2D> m_collidersInside = new List<Collider2D>();

		// ##### Unity Methods
		void Reset()
		{
			// These are editor reset defaults: the zone finds the scene's GameCamera and targets
			// the object named Pankapu through Actors rather than through the IncludePankapu flag.
			Camera = GameObject.FindObjectOfType<GameCamera>();
			IncludePankapu = false;
			GameObject pankapu = GameObject.Find("Pankapu");
			if (pankapu)
			{
				Actors = new Actor[] { pankapu.GetComponent<Actor>() };
			}
		}

		void OnDisable()
		{
			IsEnabled = false;
		}

		// ##### Event Handlers
		void OnTriggerEnter2D(Collider2D collider)
		{
			Actor actor;
			// A collider is accepted only when it resolves to an Actor that is either the main
			// character (with IncludePankapu) or listed in Actors.
			if (ColliderUtils.TryGetPositionCollider<Actor>(collider, out actor) &&
				((IncludePankapu && actor.Equals(InSceneSingleton<GameManager>.Singleton.MainCharacter)) ||
				 (Actors != null && System.Array.IndexOf(Actors, actor) != -1)))
			{
				// Each collider is held once, so repeated enters need no matching extra exits.
				if (!m_collidersInside.Contains(collider))
				{
					m_collidersInside.Add(collider);
				}
				IsEnabled = m_collidersInside.Count > 0;
			}
		}

		void OnTriggerExit2D(Collider2D collider)
		{
			int index = m_collidersInside.IndexOf(collider);
			// Exits from objects that are inactive in the hierarchy are ignored, so their collider
			// stays counted and the zone stays enabled.
			if (index > -1 &&
				collider.gameObject.activeInHierarchy)
			{
				m_collidersInside.RemoveAt(index);
				IsEnabled = m_collidersInside.Count > 0;
			}
		}

		public bool IsEnabled
		{
			get
			{
				return m_isEnabled;
			}

			set
			{
				// Work happens only on a real change, so setting the same value twice never adds
				// or removes a modifier twice.
				bool changed = m_isEnabled != value;
				m_isEnabled = value;

				if (changed)
				{
					if (value)
					{
						// The Change flags are read again on removal, so they must keep their
						// values while the zone is enabled or the matching removal is skipped.
						if (ChangeCameraType)
						{
							// With a CameraTarget its current world position is passed, otherwise
							// the fixed CameraPosition.
							Camera.AddCameraTypeModifier(CameraType, CameraTarget, CameraTarget ? (Vector2)CameraTarget.transform.position : CameraPosition, this);
						}

						if (ChangeZoom)
						{
							Camera.AddZoomModifier(Zoom, this);
						}

						if (ChangeTopLimit)
						{
							SortTopLimits();
							Camera.AddTopLimitModifier(TopLimits, this);
						}

						if (ChangeBottomLimit)
						{
							SortBottomLimits();
							Camera.AddBottomLimitModifier(BottomLimits, this);
						}

						if (ChangeLeftLimit)
						{
							SortLeftLimits();
							Camera.AddLeftLimitModifier(LeftLimits, this);
						}

						if (ChangeRightLimit)
						{
							SortRightLimits();
							Camera.AddRightLimitModifier(RightLimits, this);
						}
					}
					else
					{
						if (ChangeCameraType)
						{
							Camera.RemoveCameraTypeModifier(this);
						}

						if (ChangeZoom)
						{
							Camera.RemoveZoomModifier(this);
						}

						if (ChangeTopLimit)
						{
							Camera.RemoveTopLimitModifier(this);
						}

						if (ChangeBottomLimit)
						{
							Camera.RemoveBottomLimitModifier(this);
						}

						if (ChangeLeftLimit)
						{
							Camera.RemoveLeftLimitModifier(this);
						}

						if (ChangeRightLimit)
						{
							Camera.RemoveRightLimitModifier(this);
						}
					}
				}
			}
		}

		public void SortLimits()
		{
			SortTopLimits();
			SortBottomLimits();
			SortLeftLimits();
			SortRightLimits();
		}

		public void SortTopLimits()
		{
			if (TopLimits != null)
			{
				// Top and bottom limits are ordered by ascending x, and left and right limits by
				// ascending y; null entries are placed after all real transforms.
				System.Array.Sort(TopLimits, delegate (Transform t1, Transform t2)
				{
					if (!t1 || !t2)
					{
						return t2 ? 1 : -1;
					}
					return t1.position.x < t2.position.x ? -1 : 1;
				});
			}
		}

		public void SortBottomLimits()
		{
			if (BottomLimits != null)
			{
				System.Array.Sort(BottomLimits, delegate (Transform t1, Transform t2)
				{
					if (!t1 || !t2)
					{
						return t2 ? 1 : -1;
					}
					return t1.position.x < t2.position.x ? -1 : 1;
				});
			}
		}

		public void SortLeftLimits()
		{
			if (LeftLimits != null)
			{
				System.Array.Sort(LeftLimits, delegate (Transform t1, Transform t2)
				{
					if (!t1 || !t2)
					{
						return t2 ? 1 : -1;
					}
					return t1.position.y < t2.position.y ? -1 : 1;
				});
			}
		}

		public void SortRightLimits()
		{
			if (RightLimits != null)
			{
				System.Array.Sort(RightLimits, delegate (Transform t1, Transform t2)
				{
					if (!t1 || !t2)
					{
						return t2 ? 1 : -1;
					}
					return t1.position.y < t2.position.y ? -1 : 1;
				});
			}
		}

		// ##### IZoomModifier Methods
		public void GetZoomModifierInfo(out float zoom, out float speed, out EEasingType easing)
		{
			// These are the values the camera reads back for this zone's zoom modifier, and
			// ZoomSpeed and ZoomEasing reach it only through here.
			zoom = Zoom;
			speed = ZoomSpeed;
			easing = ZoomEasing;
		}
	}
}
