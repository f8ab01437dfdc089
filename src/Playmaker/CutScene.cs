/*
 * A PlayMaker action that turns inspector fields into a new CutSceneAction on each call. A start
 * position Transform both enables the camera start translation and supplies its position. The end
 * camera info object is passed by reference, not copied. Each targeted actor entry becomes a
 * CutSceneAction.TargetedActorInfo, using its start Transform's position, or zero when it has
 * none.
 */
namespace Pankapu.Playmaker
{
	using System;

	using UnityEngine;

	public class CutScene : AbstractPlaymakerAction
	{
		#region Variables

		////////////////////////
		// Public Properties
		////////////////////////
		
		public CinemaDirector.Cutscene Cutscene;
		public bool BlackbarsEnabled;
		public TargetedActorInfo[] TargetedActors;

		public Transform CameraStartPosition;
		public bool CameraEndInfoEnabled = true;
		public bool DisableForcedZoomAtEnd = true;
		public CutSceneAction.CameraInfo CameraEndInfo = new CutSceneAction.CameraInfo();
		
		////////////////////////
		// Other Declarations
		////////////////////////
		
		[Serializable]
		public class TargetedActorInfo
		{
			public Actor Actor;
			public bool SetStartPosition;
			public Transform StartPosition;
			public EAegisType AegisNeeded;
			public bool MustBeGrounded = true;
		}

		#endregion//Variables

		#region Methods

		/// <summary>
		/// Reset leaves DisableForcedZoomAtEnd and the end camera target and limit flag as they
		/// were.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			this.Cutscene = null;

			this.BlackbarsEnabled = true;

			this.CameraEndInfoEnabled = true;
			this.CameraEndInfo.Mode = GameCamera.ECameraType.Box;
			this.CameraEndInfo.FixedPosition = Vector2.zero;

			this.CameraStartPosition = null;
			this.TargetedActors = new TargetedActorInfo[0];
		}

		public override void Awake()
		{
			base.Awake();
		}

		public override IAbstractAction CreateAction()
		{
			CutSceneAction action  = new CutSceneAction();
			action.Cutscene = this.Cutscene;
			action.BlackbarsEnabled = this.BlackbarsEnabled;
			// A Unity object converts to true only when it is assigned and not destroyed, so a
			// missing Transform disables the start translation.
			action.CameraStartPositionEnabled = this.CameraStartPosition;
			if(this.CameraStartPosition)
			{
				action.CameraStartPosition = this.CameraStartPosition.position;
			}
			action.CameraEndInfoEnabled = this.CameraEndInfoEnabled;
			action.CameraEndInfo = this.CameraEndInfo;
			action.DisableForcedZoomAtEnd = this.DisableForcedZoomAtEnd;

			///////////////////////////////
			// Adds characters information
			///////////////////////////////
			for (int i = 0; i < this.TargetedActors.Length; i++)
			{
				TargetedActorInfo info = this.TargetedActors[i];
				// Dictionary.Add throws if the same actor is listed twice.
				action.TargetedActors.Add(info.Actor, 
					new CutSceneAction.TargetedActorInfo
					(
						info.SetStartPosition,
						info.StartPosition ? info.StartPosition.position : Vector3.zero,
						info.AegisNeeded,
						info.MustBeGrounded
					)
				);
			}
			return action;
		}
		#endregion//Methods
	}
}
