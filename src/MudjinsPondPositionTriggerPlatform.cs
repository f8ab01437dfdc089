/*
 * Animates a platform appearing and disappearing as its PositionTriggerPlatform is activated and
 * deactivated. The change handler sets the collider, picks the direction, and seeds the timer and
 * the white overlay's alpha. Run then advances the timer each frame, swapping between FX sprite
 * frames and the platform renderers while fading the white overlay over TintDuration. After
 * TintDuration + FXDuration the timer and both direction flags are cleared.
 */
using UnityEngine;

namespace Pankapu
{
public class MudjinsPondPositionTriggerPlatform : GameElement
{
    public PositionTriggerPlatform Platform;
    public SpriteRenderer Renderer;
    public SpriteRenderer WhiteRenderer;
    public Collider2D Collider;
    public SpriteRenderer FXRenderer;
    public Sprite[] SpritesFX;
    public FMODUnity.StudioEventEmitter PopEmitter;
    public float FXDuration = 0.12f;
    public float TintDuration = 0.20f;

    /// <summary>
    /// Timer state shared between the change handler and Run; while the timer runs, exactly one of
    /// the two fade flags is set.
    /// </summary>
    private bool m_timerEnabled;
    private float m_timerProgress;
    private float m_alphaStartValue;
    private float m_alphaModifier;
    private bool m_fadeInEnabled;
    private bool m_fadeOutEnabled;

    protected override void Awake()
    {
        base.Awake();

        // The platform starts hidden and not solid until an activation change arrives.
        Renderer.enabled = false;
        Collider.enabled = false;

        Platform.IsActivatedChanged += Platform_IsActivatedChanged;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        
        // Events
        if (Platform)
        {
            Platform.IsActivatedChanged -= Platform_IsActivatedChanged;
        }

        Platform = null;
        Renderer = null;
        WhiteRenderer = null;
        Collider = null;
        FXRenderer = null;
        SpritesFX = null;
        PopEmitter = null;
    }

    public override void Run()
    {
        base.Run();

        if (m_timerEnabled)
        {
            m_timerProgress += Time.deltaTime;
            float progressForFadeEffect = 0f;
            if (m_fadeInEnabled)
            {
                if (m_timerProgress < FXDuration)
                {
                    // Plays the frames forward over FXDuration: with 0.12 s and four sprites, 0.07
                    // s gives floor(2.33) = frame 2.
                    FXRenderer.sprite = SpritesFX[Mathf.FloorToInt(m_timerProgress / FXDuration * SpritesFX.Length)];
                    FXRenderer.gameObject.SetActive(true);

                    Renderer.enabled = false;
                    WhiteRenderer.enabled = false;
                }
                else
                {
                    FXRenderer.gameObject.SetActive(false);

                    Renderer.enabled = true;
                    WhiteRenderer.enabled = true;
                }

                // On the way in, the tint fade is timed from the end of the FX frames.
                progressForFadeEffect = m_timerProgress - FXDuration;
            }
            else if (m_fadeOutEnabled)
            {
                if (m_timerProgress < TintDuration)
                {
                    FXRenderer.gameObject.SetActive(false);

                    Renderer.enabled = true;
                    WhiteRenderer.enabled = true;
                }
                else if (m_timerProgress < TintDuration + FXDuration)
                {
                    // Plays the same frames in reverse after the tint phase: 0.07 s into it picks
                    // frame 4 - 1 - 2 = 1.
                    FXRenderer.sprite = SpritesFX[SpritesFX.Length - 1 - Mathf.FloorToInt((m_timerProgress - TintDuration) / FXDuration * SpritesFX.Length)];
                    FXRenderer.gameObject.SetActive(true);

                    Renderer.enabled = false;
                    WhiteRenderer.enabled = false;
                }

                progressForFadeEffect = m_timerProgress;
            }

            var targetAlpha = Pankapu.Helper.Math.Linear(progressForFadeEffect, m_alphaStartValue, m_alphaModifier, TintDuration, true);
            WhiteRenderer.color = new Color(1f, 1f, 1f, (float)targetAlpha);

            if (m_timerProgress > TintDuration + FXDuration)
            {
                // Clearing both flags makes the next change start a fresh sequence instead of
                // mirroring this one.
                m_timerEnabled = false;
                m_fadeInEnabled = false;
                m_fadeOutEnabled = false;

                WhiteRenderer.enabled = false;
                FXRenderer.gameObject.SetActive(false);
            }
        }
    }

    private void Platform_IsActivatedChanged(object sender, System.EventArgs e)
    {
        // The collider follows the new state at once, before any visual change.
        Collider.enabled = Platform.IsActivated;

        m_timerEnabled = true;
        if (Platform.IsActivated)
        {
            PopEmitter.Play();
        }

        // Need to compute timer progress ?
        if ((m_fadeInEnabled && Platform.IsActivated == false) || (m_fadeOutEnabled && Platform.IsActivated == true))
        {
            // We have already started another animation -> Compute progress
            m_timerProgress = TintDuration + FXDuration - m_timerProgress;
            // The timer was mirrored above: 0.10 s into a 0.32 s sequence becomes 0.22 s. The tint
            // restarts from the overlay's current alpha, heading to 0 when activating and to 1
            // when deactivating.
            m_alphaStartValue = WhiteRenderer.color.a;
            if (Platform.IsActivated)
            {
                m_alphaModifier = -m_alphaStartValue;
            }
            else
            {
                m_alphaModifier = 1f - m_alphaStartValue;
            }
        }
        else
        {
            // A fresh sequence: activating fades the overlay from 1 to 0, and deactivating fades
            // it from 0 to 1.
            m_timerProgress = 0f;
            if (Platform.IsActivated)
            {
                m_alphaStartValue = 1f;
                m_alphaModifier = -1f;
            }
            else
            {
                m_alphaStartValue = 0f;
                m_alphaModifier = 1f;
            }
        }

        m_fadeInEnabled = Platform.IsActivated;
        m_fadeOutEnabled = !Platform.IsActivated;
    }
}
}
