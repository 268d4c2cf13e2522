/*
 * Places a textured quad labelDistance in front of the main camera. It scales the quad so the
 * label covers the same fraction of the view as its pixel size covers the screen, with width
 * capped at maxWidthRatio. Start must run first, because setActiveTexture uses the cached renderer
 * and material.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class LabelRender : MonoBehaviour
{
    public float labelDistance = 0.075f;
    public float maxWidthRatio = 0.80f;

    protected Material mMat;
    protected MeshRenderer mRenderer; 

    public Texture2D[] labelTextures;
    protected Vector2 frustum;
    
    protected Texture2D mActiveTex;
    
    public void setActiveTexture(int index)
    {
        if(index < 0)
        {
            mRenderer.enabled = false;
            return;
        }

        mRenderer.enabled = true;
        mActiveTex = labelTextures[index % labelTextures.Length];
        mMat.mainTexture = mActiveTex;

        frustum = getFrustum();

        int width = mActiveTex.width;
        int height = mActiveTex.height;

        float wratio = width / (float)Screen.width;
        float hratio = height / (float)Screen.height;

        // Scaling height by the same factor keeps the aspect ratio. For example, a 1200-px texture
        // on a 1000-px screen has ratio 1.2, so both ratios are scaled by 0.8 / 1.2.
        if(wratio > maxWidthRatio)
        {
            hratio *= maxWidthRatio/wratio;
            wratio = maxWidthRatio;
        }

        transform.localScale = new Vector3(wratio * frustum.x, hratio * frustum.y, 1.0f);
    }

    private Vector2 getFrustum()
    {
        Camera cam = Camera.main;

        // Visible height at distance d is 2·d·tan(fov/2), and width follows from the camera
        // aspect.
        float height = 2.0f * labelDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
        float width = height * cam.aspect;

        return new Vector2(width, height);
    }

    // Use this for initialization
    void Start()
    {
        mRenderer = GetComponent<MeshRenderer>();
        mMat = mRenderer.sharedMaterial;
        transform.localPosition = labelDistance * Camera.main.transform.forward;
    }
}
