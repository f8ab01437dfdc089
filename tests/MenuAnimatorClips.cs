// The engine's animator playing a menu's clips: the fade-in clip when enabled, the fade-out clip once "in" goes off and
// the background's transition when "sub" changes; each clip sends its end message as its animation event does.
using UnityEngine;

sealed class MenuAnimatorClips : MonoBehaviour
{
	float m_fadeIn = -1, m_fadeOut = -1, m_transition = -1;
	bool m_in, m_sub;

	void OnEnable()
	{
		GetComponent<Animator>().SetBool("in", m_in = true);
		m_fadeIn = 0.25f;
		m_fadeOut = -1;
	}

	void Update()
	{
		var animator = GetComponent<Animator>();
		if (m_in && !animator.GetBool("in")) m_fadeOut = 0.25f;
		if (m_sub != animator.GetBool("sub")) m_transition = 0.25f;
		m_in = animator.GetBool("in");
		m_sub = animator.GetBool("sub");
		End(ref m_fadeIn, "fadeInFinished");
		End(ref m_transition, "transitionFinished");
		End(ref m_fadeOut, "fadeOutFinished");
	}

	void End(ref float timer, string message)
	{
		if (timer < 0 || (timer -= Time.deltaTime) >= 0) return;
		timer = -1;
		SendMessage(message, SendMessageOptions.DontRequireReceiver);
	}
}
