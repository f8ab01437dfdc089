/*
 * Plays a door's open and close animations in response to its Door's IsLockedChanged event. On
 * unlock it either plays Open directly, or starts a cutscene that moves and zooms the camera
 * toward the door and plays Open once the cutscene starts. Locking plays Close. onOpenFinished and
 * onCloseFinished turn the Animator off again, and onOpenFinished also stops the cutscene. At
 * Start, the objects in DisabledWhenOpened are hidden if the door is already unlocked.
 */
using UnityEngine;

namespace Pankapu
{
	public class ItopiaDoor : GameElement
	{
		public Door Door;

		public GameObject[] DisabledWhenOpened;
		
		public Animator Animator;

	    public bool PlayCutsceneWhenUnlocked;

	    private CutSceneAction m_cutSceneAction = new CutSceneAction();

	    private const string OPEN_ANIMATION = "Open";
	    private const string CLOSE_ANIMATION = "Close";

		protected override void Awake()
		{
			base.Awake();

			Door.IsLockedChanged += onDoorIsLockedChangedEventHandler;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (Door)
			{
	            Door.IsLockedChanged -= onDoorIsLockedChangedEventHandler;
			}
			Door = null;
			DisabledWhenOpened = null;
			Animator = null;
			m_cutSceneAction = null;
		}

		protected override void Start()
		{
			base.Start();

			// On checke si les objets du layout faut les désactiver
			if (Door.IsLocked == false)
			{
				// This only happens at Start for a door that is already unlocked; unlocking later
				// does not deactivate these objects here.
				for (int i = 0; i < DisabledWhenOpened.Length; i++)
				{
					DisabledWhenOpened[i].SetActive(false);
				}
			}
		}

		void onDoorIsLockedChangedEventHandler (object sender, System.EventArgs e)
	    {
			if (Door.IsLocked == false)
			{
	            if (PlayCutsceneWhenUnlocked)
	            {
	                // On crée la cutscene
	                GameCamera camera = GameManager.Singleton.MainCamera;
	                m_cutSceneAction.CutSceneStart += OnCutSceneStartEventHandler;
	                m_cutSceneAction.CameraStartPositionEnabled = true;
	                // The camera heads to two units above the door at speed 10. Its start zoom is
	                // the current orthographic size times AppliedZoom over 7, so size 5 with zoom
	                // 1.4 gives 1.
	                m_cutSceneAction.CameraStartPosition = new Vector2(Position.x, (Position.y + 2));
	                m_cutSceneAction.CameraStartPositionSpeed = 10;
	                m_cutSceneAction.CameraStartZoomEnabled = true;
	                m_cutSceneAction.CameraStartZoom = (camera.Camera.orthographicSize * camera.AppliedZoom) / 7.0f;
	                m_cutSceneAction.CameraEndInfoEnabled = true;
	                m_cutSceneAction.CameraEndInfo.Mode = GameCamera.ECameraType.Box;
	                m_cutSceneAction.CameraEndInfo.CameraTarget = camera.Target;
	                m_cutSceneAction.Start();
	            }
	            else
	            {
	                // La porte s'ouvre
					Animator.enabled = true;
					Animator.Play(OPEN_ANIMATION);
	            }
			}
			else
			{
	            // La porte se ferme
				Animator.enabled = true;
				Animator.Play(CLOSE_ANIMATION);
			}
		}

	    void OnCutSceneStartEventHandler(object sender, System.EventArgs e)
	    {
	        // Removing the handler here balances the subscription made on each unlock, so handlers
	        // do not pile up across repeated unlocks.
	        m_cutSceneAction.CutSceneStart -= OnCutSceneStartEventHandler;

	        // La porte s'ouvre
			Animator.enabled = true;
			Animator.Play(OPEN_ANIMATION);
	    }

		void onCloseFinished()
		{
			// On désactive l'animator pour libérer l'animation
			Animator.enabled = false;
		}

		void onOpenFinished()
		{
			// On désactive l'animator pour libérer l'animation
			Animator.enabled = false;

			m_cutSceneAction.Stop();
		}
	}
}
