using System;
using DG.Tweening;
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button that fades in when it can be used and out when it can't; a tap while it is on runs
/// what the scene wired to OnTap.
/// </summary>
public class FadeButton : MonoBehaviour
{
    public Image Graphic;
    public Action OnTap;
    public bool QActive;

    private static float FADE_TIME = 0.5f;
    private static float FADED_ALPHA = 0.2f;

    void Awake()
    {
        GetComponent<TapGesture>().Tapped += (object sender, EventArgs e) =>
        {
            if (QActive && OnTap != null) OnTap();
        };
    }

    public void setActive(bool qActive)
    {
        QActive = qActive;
        DOTween.To((a) =>
        {
            Color c = Graphic.color;
            c.a = a;
            Graphic.color = c;
        }, Graphic.color.a, qActive ? 1f : FADED_ALPHA, FADE_TIME);
    }
}
