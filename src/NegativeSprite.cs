/*
 * Mirrors an enabled sprite onto the negative layer through a child object that carries a copy of
 * its sprite and a NegativeManagerItem, so the negative view is active while this sprite is
 * enabled.
 */
using UnityEngine;

namespace Pankapu
{
[RequireComponent(typeof(SpriteRenderer))]
public class NegativeSprite : GameElement 
{
    public SpriteRenderer Renderer;

    private SpriteRenderer m_negativeRenderer;

    protected override void OnEnable()
    {
        base.OnEnable();

		if (!Renderer.enabled) { return; }

        // The child is built once and its sprite is copied only at creation; adding
        // NegativeManagerItem to the new active object registers it with the manager straight
        // away.
        if (m_negativeRenderer == null)
        {
            GameObject negativeObject = new GameObject("Negative");
            negativeObject.layer = (int)ELayerType.ObjectNegative;
            negativeObject.AddComponent<NegativeManagerItem>();

            m_negativeRenderer = negativeObject.AddComponent<SpriteRenderer>();
            m_negativeRenderer.sprite = Renderer.sprite;
            
            Transform negativeTransform = negativeObject.GetComponent<Transform>();
            negativeTransform.SetParent(CachedTransform);
            negativeTransform.localScale = Vector3.one;
            negativeTransform.localPosition = Vector3.zero;
            negativeTransform.localEulerAngles = Vector3.zero;
        }
        m_negativeRenderer.gameObject.SetActive(true);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if (m_negativeRenderer)
        {
            m_negativeRenderer.gameObject.SetActive(false);
        }
    }

}
}
