/*
 * Sways a grass sprite through shader parameters. Each instance starts at a random phase between 0
 * and 2π, and Update sends the sine of the advancing phase to _Progress. The component turns
 * itself off while its renderer is off-screen, so the per-frame update runs only while the sprite
 * is visible.
 */
using UnityEngine;

namespace Pankapu
{
	[RequireComponent(typeof(SpriteRenderer))]
	public class GrassVegetation : MonoBehaviour
	{
		public SpriteRenderer Renderer;
		
	    public float Height = 1;
	    public float Origin;
	    public float Offset = 0.5f;
	    public float Speed = 1;

	    private float m_progress;

		void Awake()
		{
			m_progress = Random.Range(0, Mathf.PI * 2);
			
			Renderer.material.SetFloat("_Progress",	Mathf.Sin(m_progress) );
			Renderer.material.SetFloat("_Origin", Origin);
			Renderer.material.SetFloat("_Height",	Height);
			Renderer.material.SetFloat("_Offset",	Offset);

			if (!Renderer.isVisible)
			{
				enabled = false;
			}
		}

		void OnDestroy()
		{
			Renderer = null;
		}

	    void Update()
	    {
	        m_progress += Time.deltaTime * Speed;
	        Renderer.material.SetFloat("_Progress", Mathf.Sin(m_progress));
	    }
		
		void OnBecameVisible()
		{
			enabled = true;
		}
		
		void OnBecameInvisible()
		{
			enabled = false;
		}
	}
}
