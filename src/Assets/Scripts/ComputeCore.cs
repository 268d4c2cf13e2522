/*
 * Simulates a star particle cloud on the GPU and draws it procedurally. Start checks for compute
 * support and then seeds both halves of the double-buffered particle and trail buffers with the
 * init kernel. While draw is true, LateUpdate runs the react kernel from the READ buffers into the
 * WRITE buffers and swaps them, so READ always holds the newest step. OnPostRender then draws from
 * READ. OnDestroy frees the four buffers.
 */
using UnityEngine;

public class ComputeCore : MonoBehaviour
{
    [Range(0, 10)] public float StarSize;
    public bool draw = false;
    public Texture2D starTex, coronaTex;
    public ComputeShader mInitShader, mReactShader;
    protected ComputeBuffer[] mParticleBuffer, mTrailBuffer;
    
    protected int mInitKernel, mReactKernel, mSqrtCnt;
    public Material mRenderMat;
    
    /// <summary>
    /// Every dispatch divides its counts by this value, so it has to agree with the kernels' thread
    /// group size.
    /// </summary>
    const int NUM_THREADS = 8;
    /// <summary>
    /// Index 0 is always read and index 1 written. The swap after each step keeps index 0 the
    /// newest.
    /// </summary>
    const int READ = 0;
    const int WRITE = 1;

    [Range(1, 20)]
    public int TrailLength = 10;

    [Range(256, 16384)]
    public int ParticleCount = 1024;

    [Range(16, 128)]
    public int ClusterSize = 64;

    [Range(0, 1)]
    public float NebulaRadius = 0.05f;

    public Vector3 centerPosition = new Vector3(0, 0, 0);

    private void initComputeShader()
    {
        mInitKernel = mInitShader.FindKernel("CSMain");
        mInitShader.SetInt("_Size", ClusterSize);
        mInitShader.SetInt("_TrailLength", TrailLength);
        mInitShader.SetFloat("_radius", NebulaRadius);
        mInitShader.SetFloat("_starSize", 0.008f);

        mReactKernel = mReactShader.FindKernel("CSMain");
        mReactShader.SetInt("_Size", ClusterSize);
        mReactShader.SetInt("_TrailLength", TrailLength);
        mReactShader.SetFloat("_radius", NebulaRadius);

        // x and z lie on a ring of radius 0.6 to 1.4 with y = 1. After normalizing, the axis tilts
        // about 31 to 54 degrees from vertical.
        float theta = 2 * Mathf.PI * Random.value;
        float r = 0.6f + 0.8f*Random.value;
        float x = r*Mathf.Cos(theta);
        float z = r*Mathf.Sin(theta);
         Vector3 axis = new Vector3(x, 1, z);

        mReactShader.SetVector("_axis", axis.normalized);
    }

    private void initShader()
    {
        if (mRenderMat == null)
        {
            Shader sh = Shader.Find("SpaceRender/star");
            mRenderMat = new Material(sh);
        }

        mRenderMat.mainTexture = starTex;
        mRenderMat.SetTexture("_Corona", coronaTex);

    }

    private void initBuffer()
    {
        //trail buffer
        mTrailBuffer = new ComputeBuffer[2];
        // Each particle owns TrailLength float3 trail points and a 10-float record. These strides
        // must match the shader's struct layout.
        mTrailBuffer[0] = new ComputeBuffer(TrailLength * ParticleCount, sizeof(float)*3);
        mTrailBuffer[1] = new ComputeBuffer(TrailLength * ParticleCount, sizeof(float)*3);

        //particle buffer
        mParticleBuffer = new ComputeBuffer[2];
        mParticleBuffer[0] = new ComputeBuffer(ParticleCount, sizeof(float) * 10);
        mParticleBuffer[1] = new ComputeBuffer(ParticleCount, sizeof(float) * 10);
        
        mInitShader.SetBuffer(mInitKernel, "particleBuffer", mParticleBuffer[0]);
        mInitShader.SetBuffer(mInitKernel, "trailBuffer", mTrailBuffer[0]);
        mInitShader.Dispatch(mInitKernel, ParticleCount / ClusterSize / NUM_THREADS, ClusterSize / NUM_THREADS, 1);

        // Both halves are seeded so the first read after a swap already sees valid data.
        mInitShader.SetBuffer(mInitKernel, "particleBuffer", mParticleBuffer[1]);
        mInitShader.SetBuffer(mInitKernel, "trailBuffer", mTrailBuffer[1]);
        mInitShader.Dispatch(mInitKernel, ParticleCount / ClusterSize / NUM_THREADS, ClusterSize / NUM_THREADS, 1);
    }

    private void OnDestroy()
    {
        // The buffers stay null when Start returned early for lack of compute support.
        if (mParticleBuffer == null) return;
        mParticleBuffer[0].Release(); mParticleBuffer[1].Release();
        mTrailBuffer[0].Release(); mTrailBuffer[1].Release();
    }

    private void swapBuffers(ComputeBuffer[] buffer)
    {
        ComputeBuffer temp = buffer[0];
        buffer[0] = buffer[1];
        buffer[1] = temp;   
    }

    private void Start()
    {
        if (!SystemInfo.supportsComputeShaders)
        {
            Debug.Log("Compute Shader not supported");
            return;
        }
        mSqrtCnt = (int)Mathf.Sqrt(ParticleCount);

        initComputeShader();
        initBuffer();
        initShader();
    }

    private void LateUpdate()
    {
        if (!draw || mParticleBuffer == null) return;

        mReactShader.SetBuffer(mReactKernel, "particleBufferIn", mParticleBuffer[READ]);
        mReactShader.SetBuffer(mReactKernel, "trailBufferIn", mTrailBuffer[READ]);
        mReactShader.SetBuffer(mReactKernel, "particleBufferOut", mParticleBuffer[WRITE]);
        mReactShader.SetBuffer(mReactKernel, "trailBufferOut", mTrailBuffer[WRITE]);

        mReactShader.SetFloat("_starSize", StarSize);
        // The step is fixed at 1/60 regardless of the real frame time.
        mReactShader.SetFloat("_dt",  (1.0f/60.0f));
        mReactShader.SetFloat("_time",Time.time);
        mReactShader.Dispatch(mReactKernel, ParticleCount / ClusterSize / NUM_THREADS, ClusterSize / NUM_THREADS, 1);

        swapBuffers(mParticleBuffer);
        swapBuffers(mTrailBuffer);
    }

    private void OnPostRender()
    {
        // Unity calls OnPostRender only for scripts on a camera.
        if (!draw || mParticleBuffer == null) return;

        mRenderMat.SetBuffer("particleBuffer", mParticleBuffer[READ]);
        mRenderMat.SetFloat("_starSize", StarSize);
        mRenderMat.SetVector("_center", centerPosition);
        mRenderMat.SetPass(0);
        // Six vertices per instance form two triangles, one quad per particle, drawn ParticleCount
        // times.
        Graphics.DrawProcedural(MeshTopology.Triangles, 6, ParticleCount);
    }
}
