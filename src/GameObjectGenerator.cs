/*
 * Spawns pooled copies of a prefab at random points in a box or circle around the generator. It
 * spawns one copy when enabled, then a burst every GenerationTick until Duration elapses. Each
 * copy gets a scale, a rotation and optional mirroring. A copy counts as alive until its
 * AnimatorController raises Disabled. Once time is up and none are alive, the generator
 * deactivates itself and raises its own Disabled event.
 */
using UnityEngine;
using System;

namespace Pankapu {
	public class GameObjectGenerator : GameElement {
		public enum EShape {
			Box,
			Circle,
		}

		public GameObject Prefab;
		public Vector2 Size = new Vector2(10f, 5f);
		public Vector2 Offset = new Vector2(0f, 0f);
		public EShape Shape = EShape.Box;
		public float Duration = 5f;
		[Range(0.01f, float.MaxValue)]
		public float GenerationTick = 0.1f;
		public int GenerationAmountMinValue = 1;
		public int GenerationAmountMaxValue = 1;
		public bool World = false;
		
		[Header("Scale")]
		public bool RandomizeScale = false;
		public float MinScale = 0.5f;
		public float MaxScale = 1.5f;
		public bool RandomNegativeScaleX = false;
		public bool RandomNegativeScaleY = false;

		[Header("Rotation")]
		public bool RandomizeRotation = false;
		public Vector3 MinRotation = Vector3.zero;
		public Vector3 MaxRotation = new Vector3(0f, 0f, 360f);

		public event EventHandler Disabled;
		private EventArgs m_eventArgs = new EventArgs();

		protected override void Awake() {
			base.Awake();
			if (m_pool == null) {
				// The pool starts with ten instances of Prefab and is created only if not already
				// present.
				m_pool = new GameObjectPool(Prefab, 10, true, null);
			}
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			if (m_pool != null) {
				m_pool.Destroy();
				m_pool = null;
			}
		}
		
		protected override void OnEnable() {
			base.OnEnable();
			// One object appears as soon as the generator is enabled, before any tick has elapsed.
			GenerateObject();
			m_timer = 0;
		}

		protected override void OnDisable() {
			base.OnDisable();
			if (Disabled != null) {
				Disabled.Invoke(this, m_eventArgs);
			}
		}

		public override void Run() {
			base.Run();
			// A Duration of 0 means generate forever. Otherwise generation stops once the timer
			// reaches Duration.
			if (m_timer < Duration || Duration == 0) {
				float previousTimer = m_timer;
				m_timer += Time.deltaTime;
				if (Duration > 0) {
					// Clamping limits the last frame's contribution. For example, Duration 5,
					// timer 4.98 and a 0.05 frame give a timer of 5, with only 0.02 added to the
					// tick timer.
					m_timer = Mathf.Min(Duration, m_timer);
				}
				float deltaTime = m_timer - previousTimer;
				m_tickTimer += deltaTime;
				// Leftover time carries to the next frame. For example, a tick of 0.1 and an
				// accumulated 0.25 give two bursts and leave 0.05.
				while (m_tickTimer > GenerationTick) {
					// The integer Range excludes its upper bound, so the +1 lets the maximum count
					// occur.
					int generationAmount = UnityEngine.Random.Range(GenerationAmountMinValue, GenerationAmountMaxValue + 1);
					for (int i = 0; i < generationAmount; i++) {
						GenerateObject();
					}
					m_tickTimer -= GenerationTick;
				}
			}
			// Check if we have to disable this game object.
			else if (m_aliveObjects == 0) {
				gameObject.SetActive(false);
			}
		}
		/// <summary>
		/// Ends generation by pushing the timer to Duration. Objects already alive finish normally.
		/// </summary>
		public void Stop() {
			m_timer = Duration;
		}

		private GameObjectPool m_pool;
		private float m_tickTimer;
		private float m_timer;
		private int m_aliveObjects = 0;

		private void GenerateObject() {
			GameObject gameObject = m_pool.GetObject();
			Transform objectTransform = gameObject.GetComponent<Transform>();
			objectTransform.SetParent(transform);

			switch(Shape) {
			case EShape.Box:
				objectTransform.localPosition = new Vector3(Offset.x + UnityEngine.Random.Range(-0.5f, 0.5f) * Size.x, Offset.y + UnityEngine.Random.Range(-0.5f, 0.5f) * Size.y, 0f);
				break;
			case EShape.Circle:
				Vector2 position = UnityEngine.Random.insideUnitCircle;
				// Both axes scale by Size.x, so the circle has radius Size.x and Size.y does not
				// apply.
				objectTransform.localPosition = new Vector3(Offset.x + position.x * Size.x, Offset.y + position.y * Size.x, 0f);
				break;
			default:
				throw new NotImplementedException();
			}

			if (RandomizeScale) {
				float scale = UnityEngine.Random.Range(MinScale, MaxScale);
				objectTransform.localScale = new Vector3(scale, scale, scale);
			} else {
				// Without randomizing, MinScale is used as the fixed scale.
				objectTransform.localScale = new Vector3(MinScale, MinScale, MinScale);
			}

			if (RandomizeRotation) {
				objectTransform.localEulerAngles = new Vector3(UnityEngine.Random.Range(MinRotation.x, MaxRotation.x),
					UnityEngine.Random.Range(MinRotation.y, MaxRotation.y), UnityEngine.Random.Range(MinRotation.z, MaxRotation.z));
			} else {
				objectTransform.localEulerAngles = Vector3.zero;
			}

			if (RandomNegativeScaleX || RandomNegativeScaleY) {
				Vector3 localScale = objectTransform.localScale;
				if (RandomNegativeScaleX) {
					// Mathf.Sign yields 1 or -1 here, so the axis is mirrored about half the time.
					localScale.x = Mathf.Sign(UnityEngine.Random.Range(-1f, 1f)) * localScale.x;
				}
				if (RandomNegativeScaleY) {
					localScale.y = Mathf.Sign(UnityEngine.Random.Range(-1f, 1f)) * localScale.y;
				}
				objectTransform.localScale = localScale;
			}

			if (World) {
				// Note : the true parameter mean to keep the same world local position, rotation and scale
				objectTransform.SetParent(null, true);
			}

			AnimatorController gameObjectAnimatorController = gameObject.GetComponent<AnimatorController>();
			// Subscribes on every generation. The handler unsubscribes itself, so a pooled object
			// reused later is counted only once per life.
			gameObjectAnimatorController.Disabled += onGameObjectAnimatorDisabledEventHandler;

			gameObject.SetActive(true);

			m_aliveObjects++;
		}

		private void onGameObjectAnimatorDisabledEventHandler(object sender, EventArgs e) {
			AnimatorController animatorController = sender as AnimatorController;
			animatorController.Disabled -= onGameObjectAnimatorDisabledEventHandler;
			m_aliveObjects--;
		}
	}
}
