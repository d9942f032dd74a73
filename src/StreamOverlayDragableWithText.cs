/*
 * Adds a name label to a draggable object that appears and then fades out. A drag, or Init when
 * showTextOnInit is set, starts a single fade coroutine. It shows the label's canvas, keeps the
 * text opaque while alphaCounter is above 1, lets alpha follow the counter through the last
 * second, then hides the canvas.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StreamOverlayDragableWithText : StreamOverlayDragable
{
    [SerializeField]
    protected Text uiText = null;
    Transform canvas = null;

    protected string viewerName = null;
    protected string displayName = null;

    float alphaCounter = 0.0f;
    float alphaCounterMax = 3.0f;
    Coroutine fadeOutCoroutine = null;

    protected bool showTextOnInit = false;

    /// <summary>
    /// Subclasses must set showTextOnInit before calling this; uiText's parent is cached as the
    /// canvas the fade switches on and off.
    /// </summary>
    public virtual void Init( string viewerName, string displayName )
    {
        this.viewerName = viewerName;
        this.displayName = displayName;
        canvas = uiText.transform.parent;
        GenerateText();
        if( showTextOnInit && fadeOutCoroutine == null )
        {
            // A counter of 3 keeps the label opaque for 2 seconds, then fades it over 1.
            alphaCounter = alphaCounterMax;
            fadeOutCoroutine = StartCoroutine(FadeOutCoroutine());
        }
    }

    protected virtual void GenerateText()
    {
        uiText.text = displayName;
    }

    public override void OnDrag()
    {
        // Restarts at 1 so the label fades over one second; a fade already running picks up the
        // new value instead of a second coroutine starting.
        alphaCounter = 1.0f;
        if (fadeOutCoroutine == null)
        {
            fadeOutCoroutine = StartCoroutine(FadeOutCoroutine());
        }
    }

    IEnumerator FadeOutCoroutine()
    {
        canvas.gameObject.SetActive(true);
        SetTextAlpha(1.0f);
        while (alphaCounter > 0.0f)
        {
            yield return null;
            alphaCounter -= Time.deltaTime;
            if (alphaCounter < 1.0f)
            {
                SetTextAlpha(alphaCounter);
            }
        }
        fadeOutCoroutine = null;
        canvas.gameObject.SetActive(false);
    }

    void SetTextAlpha( float alpha )
    {
        Color color = uiText.color;
        color.a = alpha;
        uiText.color = color;
    }

    public string GetDisplayName()
    {
        if (displayName == null)
        {
            return "";
        }
        return displayName;
    }

    public void SetDisplayName(string displayName)
    {
        this.displayName = displayName;
    }
}
