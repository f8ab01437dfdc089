using FMODUnity;
using UnityEngine;
using UnityEngine.Serialization;

namespace Pankapu
{
	/// <summary>
	/// Specific vortex obstacle element.
	/// </summary>
	public class VortexObstacle : GameElement
	{
		/// <summary>
		/// The spawning obstacle of the vortex.
		/// </summary>
		public SpawningObstacle Obstacle;

		/// <summary>
		/// The lethal zone of the vortex.
		/// </summary>
		public LethalZone LethalObstacle;

		/// <summary>
		/// The animator.
		/// </summary>
		public Animator Animator;

		/// <summary>
		/// The enabled fx to show when vortex is activated.
		/// </summary>
		public GameObject EnabledFX;

		/// <summary>
		/// True if the vortex doesn't need the spawning obstacle system.
		/// </summary>
		public bool AlwaysEnabled;

		/// <summary>
		/// Sound emitter for loop.
		/// </summary>
		public StudioEventEmitter LoopEmitter;

		/// <summary>
		/// Id of the loop animation in animator.
		/// </summary>
		public const string VORTEX_LOOP_ANIMATION = "VortexLoop";

		/// <summary>
		/// Vortex parameters id for the loop emitter.
		/// </summary>
		public const string LOOP_EMITTER_VORTEX_PARAMETER = "vortex";

		/// <summary>
		/// Called on awake.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			// An always-enabled vortex never subscribes to the sequence, so Obstacle may be left
			// unassigned in that case.
			if (!AlwaysEnabled)
			{
				Obstacle.EnabledFromSequence += onEnabledFromSequenceEventHandler;
				Obstacle.DisabledFromSequence += onDisabledFromSequenceEventHandler;
			}
			else
			{
				LethalObstacle.enabled = true;
				DamagesEnabled = true;
			}
		}

		/// <summary>
		/// Called on start.
		/// </summary>
		protected override void Start()
		{
			base.Start();

			// Shifting random time for beginning the animation.
			Animator.Play(VORTEX_LOOP_ANIMATION, 0, Random.Range(0.0f, 1.0f));
		}

		/// <summary>
		/// Called when enabled.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			// The loop sound follows the component's enabled state, independently of
			// DamagesEnabled.
			LoopEmitter.Play();
		}

		/// <summary>
		/// Called when disabled.
		/// </summary>
		protected override void OnDisable()
		{
			base.OnDisable();
			LoopEmitter.Stop();
		}

		/// <summary>
		/// Called when vortex is enabled from the sequence.
		/// </summary>
		/// <param name="source">Source.</param>
		/// <param name="args">Arguments.</param>
		private void onEnabledFromSequenceEventHandler(SequencerItem source, SequencerItem.EnabledEventArgs args)
		{
			DamagesEnabled = true;
		}

		/// <summary>
		/// Called when vortex is disabled from the sequence.
		/// </summary>
		/// <param name="source">Source.</param>
		/// <param name="args">Arguments.</param>
		private void onDisabledFromSequenceEventHandler(SequencerItem source, SequencerItem.DisabledEventArgs args)
		{
			DamagesEnabled = false;
		}

		/// <summary>
		/// Sets a value indicating whether this vortex has its damages enabled.
		/// </summary>
		/// <value><c>true</c> if damages enabled; otherwise, <c>false</c>.</value>
		public bool DamagesEnabled 
		{
			// Damage, visual effects and the sound parameter must always switch together. The FMOD
			// parameter is inverted: 0 when active, 1 when inactive.
			set 
			{
				LethalObstacle.enabled = value;
				EnabledFX.gameObject.SetActive(value);
				LoopEmitter.SetParameter(LOOP_EMITTER_VORTEX_PARAMETER, value ? 0.0f : 1.0f);
			}        
		} 
	}
}
