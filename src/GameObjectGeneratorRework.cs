/*
 * A generator variant whose items stay active and are shown or hidden by toggling their renderers
 * and Animator. Items come from a queue filled with ten instances on Awake, and the queue grows by
 * instantiating when it is empty. GenerateObject places an item, then Initialize links it to the
 * generator and makes it visible. When the item's disable logic runs, it hides itself and hands
 * itself back through ItemDisabled. That call requeues the item and lowers the alive count that
 * lets Run deactivate the generator.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Pankapu {

	public class GameObjectGeneratorItem : AnimatorController
	{
		/// <summary>
		/// Hidden and shown together through RenderersVisibility, which assumes the array is
		/// assigned.
		/// </summary>
		public Renderer[] Renderers;
		public bool RenderersVisibility { set {  for (int i = 0; i < Renderers.Length; i++) Renderers[i].enabled = value; } }
		public GameObjectGeneratorV2 Source { get; set; }

		/// <summary>
		/// True only between Initialize and the next disable, which marks the item as in use.
		/// </summary>
		private bool m_initialized = false;

		
		protected override void OnEnable()
		{
			base.OnEnable();
			// A fresh instance runs OnEnable before the generator calls Initialize, so it starts
			// hidden and unanimated until then.
			if (!m_initialized) {
				RenderersVisibility = false;
				Animator.enabled = false;
			}
		}

		public void Initialize(GameObjectGeneratorV2 source)
		{
			Source = source;
			m_initialized = true;
			RenderersVisibility = true;
			Animator.enabled = true;
		}

		/// <summary>
		/// Hides the item and hands it back to its generator. Clearing Source afterward means a
		/// later disable does not requeue it a second time.
		/// </summary>
		protected override void disableImpl()
		{
			m_initialized = false;
			RenderersVisibility = false;
			Animator.enabled = false;

			if (Source)
			{
				Source.ItemDisabled(this);
				Source = null;
			}
		}
	}
	
	public class GameObjectGeneratorV2 : GameElement {
		public enum EShape {
			Box,
			Circle,
		}

		public GameObjectGeneratorItem Prefab;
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
			m_pool = new Queue<GameObjectGeneratorItem>();
			// Ten items are created up front so the first bursts can draw from the queue.
			for (int i = 0; i < 10; ++i)
			{
				m_pool.Enqueue(Instantiate(Prefab));
			}
		}

		protected override void OnDestroy() {
			base.OnDestroy();

			Prefab = null;

			if (m_pool != null)
			{
				// Only items waiting in the queue are destroyed here.
				foreach(var obj in m_pool)
                {
					Destroy(obj.gameObject);
                }

				m_pool = null;
			}
		}
		
		protected override void OnEnable() {
			base.OnEnable();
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
			// The timing rules match the pooled generator: Duration 0 never stops, the timer is
			// clamped at Duration, and surplus tick time carries over.
			if (m_timer < Duration || Duration == 0) {
				float previousTimer = m_timer;
				m_timer += Time.deltaTime;
				if (Duration > 0) {
					m_timer = Mathf.Min(Duration, m_timer);
				}
				float deltaTime = m_timer - previousTimer;
				m_tickTimer += deltaTime;
				while (m_tickTimer > GenerationTick) {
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
		public void Stop() {
			m_timer = Duration;
		}

		private Queue<GameObjectGeneratorItem> m_pool;
		private float m_tickTimer;
		private float m_timer;
		private int m_aliveObjects = 0;

		private GameObjectGeneratorItem getObject()
        {
			GameObjectGeneratorItem obj = null;

			// An empty queue grows the pool with a new instance, which later returns through
			// ItemDisabled.
			if (m_pool.Count > 0)
				obj = m_pool.Dequeue();
			else
				obj = Instantiate(Prefab);

			return obj;
        }

		private void GenerateObject() {
			GameObjectGeneratorItem generatedItem = getObject();			
			generatedItem.CachedTransform.SetParent(transform);

			switch(Shape) {
			case EShape.Box:
				generatedItem.LocalPosition = new Vector3(Offset.x + UnityEngine.Random.Range(-0.5f, 0.5f) * Size.x, Offset.y + UnityEngine.Random.Range(-0.5f, 0.5f) * Size.y, 0f);
				break;
			case EShape.Circle:
				Vector2 position = UnityEngine.Random.insideUnitCircle;
				// Circle placement scales both axes by Size.x.
				generatedItem.LocalPosition = new Vector3(Offset.x + position.x * Size.x, Offset.y + position.y * Size.x, 0f);
				break;
			default:
				throw new NotImplementedException();
			}

			if (RandomizeScale) {
				float scale = UnityEngine.Random.Range(MinScale, MaxScale);
				generatedItem.CachedTransform.localScale = new Vector3(scale, scale, scale);
			} else {
				generatedItem.CachedTransform.localScale = new Vector3(MinScale, MinScale, MinScale);
			}

			if (RandomizeRotation) {
				generatedItem.CachedTransform.localEulerAngles = new Vector3(UnityEngine.Random.Range(MinRotation.x, MaxRotation.x),
					UnityEngine.Random.Range(MinRotation.y, MaxRotation.y), UnityEngine.Random.Range(MinRotation.z, MaxRotation.z));
			} else {
				generatedItem.CachedTransform.localEulerAngles = Vector3.zero;
			}

			if (RandomNegativeScaleX || RandomNegativeScaleY) {
				Vector3 localScale = generatedItem.CachedTransform.localScale;
				if (RandomNegativeScaleX) {
					localScale.x = Mathf.Sign(UnityEngine.Random.Range(-1f, 1f)) * localScale.x;
				}
				if (RandomNegativeScaleY) {
					localScale.y = Mathf.Sign(UnityEngine.Random.Range(-1f, 1f)) * localScale.y;
				}
				generatedItem.CachedTransform.localScale = localScale;
			}

			if (World) {
				// Note : the true parameter mean to keep the same world local position, rotation and scale
				generatedItem.CachedTransform.SetParent(null, true);
			}

			// Called after placement, so the item becomes visible only at its final transform.
			generatedItem.Initialize(this);

			m_aliveObjects++;
		}

		/// <summary>
		/// Called from an item's disable logic. It requeues the item for reuse and lowers the alive
		/// count that Run checks before deactivating the generator.
		/// </summary>
		public void ItemDisabled(GameObjectGeneratorItem sender)
        {
			m_pool.Enqueue(sender);
			m_aliveObjects--;
		}
	}
}
