/*
 * Shows the front-facing webcam feed through the StarChild material as the camera's background,
 * using a CommandBuffer attached before forward-opaque rendering. EnableEffect creates the webcam
 * texture, render texture and command buffer. FadeIn (via AutoStart) starts the webcam and
 * re-records the buffer. Once real frame sizes arrive, ParseTexcoords crops the image to the
 * screen aspect and adds a compute pass whose results are read back each frame. Update drives the
 * material's _Blend fade in or out. A finished fade-out stops the webcam and leaves a gradient
 * background. The rendered texture can also be saved to the gallery.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class StarChild : Actor {
    protected Material  mMat;
    protected WebCamTexture mCam;
    protected CommandBuffer mCommand;
    protected bool      mEnabled = false;
    protected bool      mResolutionParsed = false;
    protected bool      mUseNativeResolution = false;
    protected bool      mFadeout = false;
    protected bool      mPreProcessEnabled;
    protected bool      mDead = false;
    protected Vector4   mTexcoords;
    protected RenderTexture mTex;
    protected RenderTexture mTempTex;
    protected float     mTime;
    protected float     mDuration;
    //preprocess parameters

    protected ComputeShader     mProcessShader;
    protected ComputeBuffer     mProcessBuffer;
    protected Vector3[]         mProcessData;
    /// <summary>
    /// Number of compute thread groups dispatched, which is also the result buffer's length in
    /// float3 elements.
    /// </summary>
    protected int               mProcessCnt;
    protected Vector3           mProcessResult;

    [Range(0, 3)] public float contrast = 2f;
    [Range(0, 2f)] public float selfieBrightness = 1f;
    [Range(0, 2f)] public float selfieSaturation = 1f;

    protected void Awake() {
        mProcessShader = Resources.Load<ComputeShader>("Compute/textureProcess");
        mMat = Resources.Load<Material>("Material/StarChild");
        mMat.SetFloat("_Blend", 0f);

        //decide whether to apply native resolution or not
        if (SystemInfo.deviceModel.Contains("iPadPro")) {
            mUseNativeResolution = true;
        } else {
            mUseNativeResolution = false;
        }
    }

    protected void initComputeProcss(int width, int height) {
        // Dispatches one group per two 64-row blocks, rounded up; a 720-row feed gives 783/64 =
        // 12.23, then 6.12, then 7 groups.
        mProcessCnt = Mathf.CeilToInt(((height + 63f) / 64f) / 2f);
        mProcessBuffer = new ComputeBuffer(mProcessCnt, sizeof(float) * 3);
        mProcessData = new Vector3[mProcessCnt];


        //setup compute shader
        mProcessShader.SetTexture(0, "_Texture", mCam);
        mProcessShader.SetInt("_TextureWidth", width);
        mProcessShader.SetInt("_xPitch", 2);
        mProcessShader.SetInt("_yPitch", 2);

        mProcessShader.SetBuffer(0, "_result", mProcessBuffer);
        mPreProcessEnabled = true;

        // Re-records the command buffer so the compute dispatch now runs after each webcam blit.
        bindCameraProcess();
    }

    protected void bindCameraProcess() {
        // Clears and rebuilds the buffer: webcam through the material into mTex, the optional
        // compute pass, then mTex to the camera target.
        mCommand.Clear();
        mCommand.Blit(mCam, mTex, mMat);
        if (mPreProcessEnabled) {
            mCommand.DispatchCompute(
                mProcessShader, 0, mProcessCnt, 1, 1);
        }
        mCommand.Blit(mTex, BuiltinRenderTextureType.CameraTarget);
    }

    protected void Update() {
        if (!mDead && mCam != null) {
            // Progress runs from the mTime/mDuration pair set by EnableEffect (3 s fade-in),
            // FadeOut (2 s) or Fadeout (caller's value); EaseInQuint keeps it low until near the
            // end.
            float p = (Time.time - mTime) / mDuration;
            float blend = Easing.easeWithType(EasingType.EaseInQuint, Mathf.Clamp01(p));
            mMat.SetFloat("_Blend", mFadeout ? 1f - blend : blend);
            mMat.SetFloat("_time", Time.time / 30f);
            mMat.SetFloat("_contrast", contrast);
            mMat.SetFloat("_selfieBrightness", selfieBrightness);
            mMat.SetFloat("_selfieSaturation", selfieSaturation);
            // When fade-out finishes, the component goes dead for good. It stops the webcam, draws
            // the gradient material once into mTex and leaves only the mTex-to-screen blit in the
            // buffer.
            if (mFadeout && blend >= 1f) {
                mDead = true;
                mCam.Stop();
                mCommand.Clear();
                Material mat = Resources.Load<Material>("Material/GradientBackground");
                Graphics.Blit(null, mTex, mat);
                mCommand.Blit(mTex, BuiltinRenderTextureType.CameraTarget);
            }
        }

        // The fade block above runs whenever a webcam exists, but resolution parsing and readback
        // need AutoStart to have run.
        if (!mEnabled || mDead) return;

        // A WebCamTexture reports a small placeholder size until frames arrive, so the crop waits
        // for dimensions above 16.
        if (!mResolutionParsed && mCam && mCam.width > 16 && mCam.height > 16) {
            mResolutionParsed = true;
            ParseTexcoords();
        }

        if (mPreProcessEnabled) {
            // Copies the compute results back to the CPU every frame once preprocessing is set up.
            mProcessBuffer.GetData(mProcessData);
        }
    }
    private void OnEnable() {
        bindDefaultEvents();
        EventManager.StartListening("EnableChildrenOfStar", EnableEffect);
        EventManager.StartListening("EnableFrontCamera", FadeIn);
        EventManager.StartListening("DisableChildrenOfStar", FadeOut);
    }
    private void OnDisable() {
        unbindDefaultEvents();
        EventManager.StopListening("EnableChildrenOfStar", EnableEffect);
        EventManager.StopListening("EnableFrontCamera", FadeIn);
        EventManager.StopListening("DisableChildrenOfStar", FadeOut);
    }
    public void Fadeout(float duration) {
        mFadeout = true;
        mTime = Time.time;
        mDuration = duration;
    }
    /// <summary>
    /// Timeline version of Fadeout with a fixed 2-second duration; unlike EnableEffect, it expects
    /// non-null event data.
    /// </summary>
    private void FadeOut(string parameters, TimeLineEventData e) {
        mFadeout = true;
        mTime = Time.time;
        mDuration = 2f;
        e.parentEpisode.OnEventComplete(e.uid);
    }

    private void ParseTexcoords() {
        // The image width that spans the screen height, from scaling camera height by screen
        // height over camera width. A 1280x720 feed on a 1125x2436 screen gives 1370.25, start =
        // 0.0895, and uv bounds (0.0895, 0, 0.9105, 1).
        float extends = mCam.height * (Screen.height / (float)mCam.width);
        float start = (extends - Screen.width) / 2f / extends;
        mTexcoords = new Vector4(start, 0f, 1f - start, 1f);
        mMat.SetVector("_uvBounds", mTexcoords);
        initComputeProcss(mCam.width, mCam.height);
    }

    public void AutoStart() {
        // Guard keeps a second FadeIn from restarting the webcam.
        if (mEnabled) return;

        mEnabled = true;
        mCam.filterMode = FilterMode.Trilinear;
        mCam.Play();
        bindCameraProcess();
    }

    public void EnableEffect(string parameters, TimeLineEventData e) {
        WebCamDevice[] devices = WebCamTexture.devices;
        // Uses the first front-facing device at 1280x720, 30 fps; with none found, mCam stays null
        // and the fade and start code has nothing to use.
        foreach (var device in devices) {
            if (device.isFrontFacing) {
                mCam = new WebCamTexture(device.name, 1280, 720, 30);
                break;
            }
        }

        // Half resolution by default, e.g. 562x1218 on a 1125x2436 screen.
        int divider = mUseNativeResolution ? 1 : 2;
        mTex = new RenderTexture(Screen.width / divider, Screen.height / divider, 0);
        mCommand = new CommandBuffer();
        mCommand.name = "StarFaceEffect";
        // Until AutoStart rebinds, the buffer draws the material with no source texture.
        mCommand.Blit(null, mTex, mMat);
        mCommand.Blit(mTex, BuiltinRenderTextureType.CameraTarget);
        GetComponent<Camera>().AddCommandBuffer(CameraEvent.BeforeForwardOpaque, mCommand);

        // Starts the 3-second fade-in clock here, so the fade begins when the effect is enabled,
        // before the webcam plays.
        mTime = Time.time;
        mDuration = 3f;

        if (e != null)
            e.parentEpisode.OnEventComplete(e.uid);
    }
    private void FadeIn(string parameters, TimeLineEventData e) {
        AutoStart();
        e.parentEpisode.OnEventComplete(e.uid);
    }
    public void RenderFrameInFullResolution() {
        // Native-resolution devices already render at screen size, so nothing changes. Otherwise
        // the buffer renders straight into a full-size temporary texture, which stays until
        // ResetFrameResolution releases it and restores the normal buffer.
        if (mUseNativeResolution) return;

        mTempTex = RenderTexture.GetTemporary(Screen.width, Screen.height, 0);

        mCommand.Clear();
        mCommand.Blit(mCam, mTempTex, mMat);
        mCommand.Blit(mTempTex, BuiltinRenderTextureType.CameraTarget);
    }

    public void ResetFrameResolution() {
        RenderTexture.ReleaseTemporary(mTempTex);
        bindCameraProcess();
    }

    public void SaveToCameraRoll() {
        //need to save without the background layer
        RenderTexture rt = RenderTexture.active;
        RenderTexture.active = mTex;
        Texture2D tex = new Texture2D(mTex.width, mTex.height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, mTex.width, mTex.height), 0, 0);
        tex.Apply();
        RenderTexture.active = rt;

        // The timestamp keeps successive saves from reusing a file name.
        string tstamp = System.DateTime.Now.ToString("MM_dd_HH_mm_ss");
        NativeGallery.SaveImageToGallery(tex, "BigBangAR", "starselfie_" + tstamp + ".png", photoSaveCallback);
        Destroy(tex);
    }

    protected void photoSaveCallback(string error) {
        if (error != null)
            Debug.LogWarning("screenshot save failed with error: " + error);
        else
            Debug.Log("screenshot saved");
    }

    public override bool CanBeDestroyed() {
        return true;
    }

    public override string GetActorName() {
        return "StarChild";
    }
    public override void DestroyActor() {
        // mCommand is non-null only after EnableEffect, which also created mTex and looked for a
        // webcam; before that there is nothing to release.
        if (mCommand != null) {
            mTex.Release();
            mCam.Stop();
            GetComponent<Camera>().RemoveCommandBuffer(CameraEvent.BeforeForwardOpaque, mCommand);
            mCommand.Clear();
            if (mProcessBuffer != null) mProcessBuffer.Release();
        }
        // Removes only this component, not its GameObject.
        Destroy(this);
    }
}
