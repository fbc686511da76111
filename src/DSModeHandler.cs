/*
 * Switches the screen between a normal landscape layout and a half-width portrait DS layout that
 * stacks the camera view above the main layout. Awake loads settings, stores the instance and
 * applies the mode. UpdateDSMode is static and reads that instance, so it works only after Awake
 * has run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DSModeHandler : MonoBehaviour
{
    public static DSModeHandler instance;
    /// <summary>
    /// Reads GameSettings.instance, which Awake loads before the first use.
    /// </summary>
    internal static bool ds
    {
        get
        {
            return GameSettings.instance.dsMode;
        }
    }

    public CanvasScaler canvasScaler;
    public DorriraCameraShake dorriraCameraShake;
    public RectTransform cameraView;
    public RectTransform layoutMain;
    public RectTransform fadeOverlay;
    public Camera camera;
    public CoinCountUp coinCountUp;
    public List<Animator> animators = new List<Animator>();
    public List<Animation> animations = new List<Animation>();

    private void Awake()
    {
        GameSettings.Load();
        instance = this;
        UpdateDSMode();
    }
    public static void UpdateDSMode()
    {
        instance.canvasScaler.referenceResolution = new Vector2(ds ? 384 : 768, 576);

        instance.animators.ForEach(x => x.enabled = !ds);
        instance.animations.ForEach(x => x.enabled = !ds);

        instance.dorriraCameraShake.enabled = !ds;
        // In DS mode both halves shrink to 0.5 and move 144 units up or down, so they stack on the
        // 384 by 576 canvas.
        instance.cameraView.localScale = ds ? new Vector3(0.5f, 0.5f) : new Vector3(1, 1);
        instance.cameraView.localPosition = ds ? new Vector3(0, 144) : new Vector3(0, 0);
        instance.layoutMain.localScale = ds ? new Vector3(0.5f, 0.5f) : new Vector3(1, 1);
        instance.layoutMain.localPosition = ds ? new Vector3(0, -144) : new Vector3(0, 0);
        instance.fadeOverlay.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ds ? 384 : 768);
        instance.camera.fieldOfView = ds ? 25 : 30;

        instance.coinCountUp.Start();

        Screen.orientation = ds ? ScreenOrientation.Portrait : ScreenOrientation.LandscapeLeft;
    }
}
