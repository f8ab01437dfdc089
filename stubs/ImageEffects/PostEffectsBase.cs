// Stand-in for Unity's standard assets image effects (UnityStandardAssets.ImageEffects): camera effects holding their settings (no drawing).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	[ExecuteInEditMode]
	[RequireComponent(typeof(Camera))]
	public class PostEffectsBase : MonoBehaviour
	{
		protected bool isSupported = true;

		protected void Start()
		{
			CheckResources();
		}

		public virtual bool CheckResources()
		{
			Debug.LogWarning("CheckResources () for " + ToString() + " should be overwritten.");
			return isSupported;
		}

		protected bool CheckSupport(bool needDepth)
		{
			isSupported = true;
			return true;
		}

		// The given material if it already uses the shader, else a new one; a missing shader disables the effect.
		protected Material CheckShaderAndCreateMaterial(Shader s, Material m2Create)
		{
			if (!s)
			{
				Debug.Log("Missing shader in " + ToString());
				enabled = false;
				return null;
			}
			if (m2Create && m2Create.shader == s) return m2Create;
			return new Material(s) { hideFlags = HideFlags.DontSave };
		}

		protected void ReportAutoDisable()
		{
			Debug.LogWarning("The image effect " + ToString() + " has been disabled as it's not supported on the current platform.");
		}
	}

	public class BlurOptimized : PostEffectsBase
	{
		public override bool CheckResources() { return CheckSupport(false); }
	}

	public class Tonemapping : PostEffectsBase
	{
		public override bool CheckResources() { return CheckSupport(false); }
	}
}
