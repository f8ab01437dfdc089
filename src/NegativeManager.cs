/*
 * Renders objects through a separate camera into a render texture and shows it on a tinted mesh,
 * keeping that camera aligned with the game's main camera. NegativeManagerItem components register
 * and unregister themselves. The camera and mesh are active only while at least one item is
 * registered. The texture is created at Start with the main camera's pixel size.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pankapu
{
[ExecuteInEditMode]
public class NegativeManager : MonoBehaviour
{
    public Camera Camera;
    public MeshRenderer MeshRenderer;
    public Color[] NegativeTints;

    private RenderTexture m_renderTexture;
    private Transform m_cameraCachedTransform;
    protected static NegativeManager s_singleton;
    private HashSet<NegativeManagerItem> m_items = new HashSet<NegativeManagerItem>();

    /// <summary>
    /// Found lazily and cached; under Unity's rules a destroyed instance compares equal to null, so
    /// the next access searches again.
    /// </summary>
    public static NegativeManager Singleton
    {
        get
        {
            if(s_singleton == null)
                s_singleton = FindObjectOfType<NegativeManager>();
            return s_singleton;
        }
    }

    public void AddItem(NegativeManagerItem item)
    {
        m_items.Add(item);
        itemsUpdated();
    }

    public void RemoveItem(NegativeManagerItem item)
    {
        // m_items is nulled in OnDestroy, so items disabled after the manager is destroyed are
        // ignored.
        if (m_items != null)
        {
            m_items.Remove(item);
            itemsUpdated();
        }
    }

    private void itemsUpdated()
    {
        // The set ignores duplicate adds, so one removal always clears an item.
        bool active = m_items.Count > 0;
        Camera.enabled = active;
        MeshRenderer.gameObject.SetActive(active);
    }

    private void Start()
    {
        initialize();
    }

    private void OnDestroy()
    {
        if(m_renderTexture)
        {
            Destroy(m_renderTexture);
            m_renderTexture = null; 
        }
        if(s_singleton == this)
            s_singleton = null;

        Camera = null;
        m_cameraCachedTransform = null;
        MeshRenderer = null;
        m_items = null;
    }

    private void initialize()
    {
        m_cameraCachedTransform = Camera.GetComponent<Transform>();

        Camera mainCamera = InSceneSingleton<GameManager>.Singleton.MainCamera.Camera;
        m_renderTexture = new RenderTexture(mainCamera.pixelWidth, mainCamera.pixelHeight, 0, RenderTextureFormat.ARGB32);
        m_renderTexture.wrapMode = TextureWrapMode.Clamp;
        Camera.targetTexture = m_renderTexture;

        UpdateTint(NegativeTints[0]);

        MeshRenderer.material.mainTexture = m_renderTexture;
    }

    public void UpdateTint(Color tint)
    {
        MeshRenderer.material.SetColor("_Tint", tint);
    }

    /// <summary>
    /// Before culling, copies the main camera's position and orthographic size so both views frame
    /// the same area.
    /// </summary>
    private void OnPreCull()
    {
        // Update Camera transform
        GameCamera gameCamera = InSceneSingleton<GameManager>.Singleton.MainCamera;
        Camera cam = gameCamera.Camera;
        Vector3 camPosition = gameCamera.Position;
        
        m_cameraCachedTransform.position = camPosition;
        Camera.orthographicSize = cam.orthographicSize;
    }
}
}
