/*
 * Shows a webcam feed on screen through mMat, using the shader pass chosen by mEffect. Start opens
 * the camera and sets the starting fade-zone and tint values. After space is pressed, each Update
 * eases those values toward their targets and sends them to the material. OnRenderImage then draws
 * the camera texture with them.
 */
using UnityEngine;

public class WebcamTest : MonoBehaviour
{
    /// <summary>
    /// Each value is cast to int and used as the shader pass index in Blit, so the order here must
    /// match the pass order in mMat's shader.
    /// </summary>
    public enum Effect
    {
        Background,
        Fadeout,
        HeatShimmer,
        Fog,
        Blob,
        Speck,
        Ripple,
        BlackWhite,
        RippleBlackWhite,
        Star,
        CMB,
        StarFade,
        CMBMix,
        BackgroundMix

    }
    [Range(0, 1)]
    public float effectScalar;
    public Effect mEffect;

    protected WebCamTexture mTex;
    public Material mMat;

    private Vector4 _zoneTarget;
    private Vector4 _zoneCurrent;
    private Vector4 _darkShade;
    private Vector4 _darkTarget;
    private bool testing = false;

// Use this for initialization
void Start()
    {
        mTex = new WebCamTexture("FaceTime HD Camera");
        mTex.Play();

    
        _zoneTarget = new Vector4(Screen.width / 2, Screen.height / 2, 65535, 0);
        // Screen.width / 2 is integer division. The third component starts at one eighth of the
        // screen diagonal; for example, 1920x1080 gives about 275.
        _zoneCurrent = new Vector4(Screen.width / 2, Screen.height / 2, Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / 8, 0);
        _darkShade = new Vector4(0.10f, 0.10f, 0.10f, 0.0f);
        _darkTarget = new Vector4(0.10f, 0.10f, 0.10f, 0.8f);
    }

    // Update is called once per frame
    void Update()
    {
        mMat.SetVector("_CamForward", transform.forward);
        mMat.SetVector("_CamRight", transform.right);
        mMat.SetVector("_CamTop", transform.up);
        
        if (Input.GetKeyDown("space"))
        {
            testing = true;
        }

        if (!testing) return;

        // A factor of 0.5 halves the remaining gap each frame. The tint closes 10% per frame, so
        // its alpha goes from 0 to about 0.72 after 22 frames. Both rates depend on frame rate.
        _zoneCurrent = Vector4.Lerp(_zoneCurrent, _zoneTarget, 0.5f);
        _darkShade = Vector4.Lerp(_darkShade, _darkTarget, 0.1f);

        mMat.SetVector("_darkCol", _darkShade);
        mMat.SetVector("_fadeZone", _zoneCurrent);

        mMat.SetVector("_CamForward", transform.forward);
        mMat.SetVector("_CamRight", transform.right);
        mMat.SetVector("_CamTop", transform.up);
        
    }

    private void OnRenderImage(RenderTexture src, RenderTexture dst)
    {
        mMat.SetFloat("_effectScalar", effectScalar);
        mMat.SetFloat("_time", 0.2f * Time.time);
        // The webcam texture is blitted instead of src, so the camera's rendered image is replaced
        // entirely.
        Graphics.Blit(mTex, dst, mMat, (int)mEffect);
    }

    private void OnDestroy()
    {
        if (mTex != null) mTex.Stop();
    }
}
