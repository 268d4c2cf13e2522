/*
 * Runs a GPU particle blob and the particle effect drawn from it. BlobCore turns its mesh vertices
 * into a square grid of Star records stored in two compute buffers. Each Update it runs the react
 * kernel from buffer 0 into buffer 1 and swaps them. As Radius grows it fills one more slice of a
 * larger particle buffer and hands that buffer to FoundamentalParticle. FoundamentalParticle sits
 * on a camera and stays idle until startReacting sets mPhase. After that, each LateUpdate runs the
 * kernel for the stage chosen by setReactionStage, and OnPostRender draws the particles with
 * DrawProcedural.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class BlobCore : MonoBehaviour
{
    protected const float initSize = 0.001f;
    protected const float middleSize = 0.003f;
    protected const float initNoisePower = 0.4f;
    protected const float midNoisePower = 1.4f;
    protected const float finNoisePower = 1.1f;
    protected const float initNoiseScale = 0.4f;
    protected const float midNoiseScale = 0.8f;
    protected const float finNoiseScale = 0.6f;
    protected const float blobViewportScale = 2.5f;
    protected const float finParticleScale = 12.0f;
    protected const float quarkScale = 25.0f;

    public enum BlobState
    {
        Spawn,
        Speck,
        Inflation,
        Dissolve,
        ReleaseBuffer,
    };

    /// <summary>
    /// Two floats, a Vector3 and a Vector4 make 36 bytes, the stride used for mParticleBuffer.
    /// </summary>
    private struct Particle
    {
        public float type;
        public float active;
        public Vector3 velocity;
        public Vector4 position;
    };

    /// <summary>
    /// Two Vector3 fields make 24 bytes, the stride used for each mBlobBuffer entry.
    /// </summary>
    private struct Star
    {
        public Vector3 position;
        public Vector3 velocity;
    };

    private BlobState mState;

    [Range(0.1f,5.0f)]
    public float blobExpandPeriod = 4.0f;

    [Range(0.1f,2.0f)]
    public float blobFadePeriod = 1.2f;

    [Range(1.0f,3.0f)]
    public float timelineAnimPeriod = 1.0f;

    [Range(1.0f,5.0f)]
    public float particleFadeInPeriod = 2.0f;

    [Range(0, 10)]
    public float Size = 1.0f;

    [Range(0, 9)]
    public float Radius = 0.06f;

    [Range(0, 2)]
    public float NoisePower = 0.3f;

    [Range(0, 2)]
    public float NoiseScale = 0.3f;

    [Range(0, 1)]
    public float Visibility = 1.0f;

    /// <summary>
    /// Its square gives both the number of spawn steps and the number of grid-sized slices in
    /// mParticleBuffer. For example, 3 gives 9.
    /// </summary>
    [Range(1,5)]
    public int ParticleMultiply = 3;

    /// <summary>
    /// Radius at which the last spawn step fires; the step thresholds are spread evenly from 0.01
    /// up to this value.
    /// </summary>
    [Range(0.0f,0.1f)]
    public float MaxRadius = 0.09f;

    public Color[] glowColor;

    public Color[] blobColor;

    public Color[] specColor;

    /// <summary>
    /// When false, Update hides the renderer and skips all simulation; the fade-out sets it false
    /// when it ends.
    /// </summary>
    public bool update;
    /// <summary>
    /// Hides the MeshRenderer and instead draws the mesh at the main camera's position each frame.
    /// </summary>
    public bool coverViewport;
  
    public ComputeShader mReactShader;
    public ComputeShader mSpawnShader;

    private GameObject mShadowPanel;
    private GameObject mShadowLight;
    private GameObject mLightningParticle;
    /// <summary>
    /// Index 0 holds the current state and index 1 receives the next one; the two are swapped after
    /// every react dispatch.
    /// </summary>
    protected ComputeBuffer[] mBlobBuffer;
    protected ComputeBuffer mParticleBuffer;
    protected int mReactKernel;
    /// <summary>
    /// Side of the smallest square grid Start finds that holds every mesh vertex; buffers hold
    /// mSqrtCnt² entries.
    /// </summary>
    protected int mSqrtCnt;
    protected int mSpawnKernel;

    protected int threadX;
    protected int threadY;

    /// <summary>
    /// Number of particle slices spawned so far, from 0 up to ParticleMultiply².
    /// </summary>
    protected int spawnStep;
    /// <summary>
    /// Stays negative until startFadeout records the start time.
    /// </summary>
    protected float fadeoutTime;

    protected Mesh mSphereMesh;
    protected MeshRenderer mRenderer;
    protected Material mRenderMat;
    [SerializeField]
    protected FoundamentalParticle mParticleRender;

    private const int NUM_THREADS = 13;
    private const int READ = 0;
    private const int WRITE = 1;

    public void setScreenTexture(Texture tex)
    {
        mRenderMat.SetTexture ("_CameraTex", tex);
    }

    /// <summary>
    /// ratio picks a point between entries 0 and 1 of each color array, so each array needs at
    /// least two entries. Color.Lerp clamps ratio to 0..1, but _reflIntensity gets the raw value.
    /// </summary>
    public void setInflationRatio(float ratio)
    {
        Color glow = Color.Lerp(glowColor[0], glowColor[1], ratio);
        Color blob = Color.Lerp(blobColor[0], blobColor[1], ratio);
        Color spec = Color.Lerp(specColor[0], specColor[1], ratio);
        mRenderMat.SetColor("_glowColor", glow);
        mRenderMat.SetColor("_color", blob);
        mRenderMat.SetColor("_specColor", spec);
        mRenderMat.SetFloat("_reflIntensity", ratio);
    }

    public void disableLightningParticle()
    {
        // Re-parenting under this object and deactivating reverses enableLightningParticle.
        mLightningParticle.transform.parent = transform;
        mLightningParticle.SetActive (false);
    }

    public void enableLightningParticle()
    {
        // Moving it to this object's parent makes it a sibling, so later changes to this transform
        // no longer move or scale it.
        mLightningParticle.transform.parent = transform.parent;
        mLightningParticle.SetActive(true);
    }
    
    private void initComputeShader()
    {
        // Both shaders use a kernel named CSMain. Update sends _starSize and the spawn _radius
        // again each frame, so only _Size stays as set here.
        mReactKernel = mReactShader.FindKernel("CSMain");
        mReactShader.SetFloat("_radius", Radius);
        mReactShader.SetFloat("_starSize", Size);
        mReactShader.SetInt("_Size", mSqrtCnt);

        mSpawnKernel = mSpawnShader.FindKernel("CSMain");
        mSpawnShader.SetFloat("_radius", Radius);
        mSpawnShader.SetFloat("_starSize", Size);
        mSpawnShader.SetInt("_Size",mSqrtCnt);

    }

    private void initBuffer(Star[] data)
    {
        mBlobBuffer = new ComputeBuffer[2];
        // Both buffers get the same starting data, so the first read sees a valid state whichever
        // buffer ends up as input.
        mBlobBuffer[0] = new ComputeBuffer(mSqrtCnt * mSqrtCnt, 24);
        mBlobBuffer[1] = new ComputeBuffer(mSqrtCnt * mSqrtCnt, 24);

        // Sized for ParticleMultiply² slices of mSqrtCnt² particles each. For example, 3 and 23
        // give 9 × 529 = 4761 entries.
        mParticleBuffer = new ComputeBuffer(ParticleMultiply * ParticleMultiply * mSqrtCnt * mSqrtCnt, 36);

        mBlobBuffer[0].SetData(data);
        mBlobBuffer[1].SetData(data);
    }

    public void OnDestroy()
    {
        ReleaseBlobBuffer();
        // After a spawn step, setBuffer has given this buffer to FoundamentalParticle, whose
        // OnDestroy releases its quark buffers; here it is released only if no step ran.
        if (spawnStep == 0 && mParticleBuffer != null)
            mParticleBuffer.Release();
    }

    private void swapBuffers(ComputeBuffer[] buffer)
    {
        // After the swap, index 0 holds the newest output.
        var tmp = buffer[0];
        buffer[0] = buffer[1];
        buffer[1] = tmp;
    }

    public void startFadeout()
    {
        // Update then fades _alpha to zero over 10 seconds from this moment.
        fadeoutTime = Time.time;
    }

    public void disableShadow()
    {
        mShadowPanel.SetActive(false);
        mShadowLight.SetActive(false);
    }

    public void TriggerParticleReaction()
    {
        // Passes the grid side ParticleMultiply × mSqrtCnt. Its square equals the particle
        // buffer's size: for example, 69² = 4761 = 9 × 529.
        mParticleRender.startReacting(0, ParticleMultiply * mSqrtCnt);
    }

    public void ReleaseBlobBuffer()
    {
        // Nulling each entry after release makes repeated calls do nothing.
        if (mBlobBuffer == null)
            return;

        if (mBlobBuffer[0] != null)
        {
            mBlobBuffer[0].Release();
            mBlobBuffer[0] = null;
        }

        if (mBlobBuffer[1] != null)
        {
            mBlobBuffer[1].Release();
            mBlobBuffer[1] = null;
        }
    }

    void Start()
    {
        // Children named ShadowPlane and ShadowCaster must exist; otherwise Find returns null and
        // reading .gameObject throws.
        mShadowPanel = transform.Find("ShadowPlane").gameObject;
        mShadowLight = transform.Find("ShadowCaster").gameObject;
        mLightningParticle = GetComponentInChildren<ParticleSystem>(true).gameObject;
        MeshFilter filter = GetComponent<MeshFilter>();
        mSphereMesh = filter.mesh;
        mRenderer = GetComponent<MeshRenderer>();
        // Uses sharedMaterial, so every property set below changes the material for every renderer
        // that shares it.
        mRenderMat = mRenderer.sharedMaterial;
        if (mParticleRender == null)
        {
            mParticleRender = Camera.main.GetComponent<FoundamentalParticle>();
        }

        spawnStep = 0;
        fadeoutTime = -1.0f;
        mRenderMat.SetFloat("_alpha", 1f);
        
        mParticleRender.starSize = Size;

        // Without compute shader support, no buffers are made; mBlobBuffer stays null and Update
        // returns early every frame.
        if (!SystemInfo.supportsComputeShaders)
        {
            Debug.Log("Compute Shader not supported");
            return;
        }

        int vertCnt = mSphereMesh.vertexCount;

        // A power-of-two count takes the rounded-up square root: 4096 gives 64. Other counts start
        // from the root of the nearest power of two and grow until the square fits: 515 gives 512,
        // then 22, then 23, since 23² = 529 ≥ 515.
        if (Mathf.IsPowerOfTwo(vertCnt))
            mSqrtCnt = Mathf.CeilToInt(Mathf.Sqrt(vertCnt));
        else
        {
            mSqrtCnt = (int)Mathf.Sqrt(Mathf.ClosestPowerOfTwo(vertCnt));
            while (mSqrtCnt * mSqrtCnt < vertCnt)
            {
                mSqrtCnt++;
            }
        }

        // Thread groups per axis, rounded up: a side of 23 gives ceil(23/13) = 2.
        threadX = Mathf.CeilToInt(mSqrtCnt / (float)NUM_THREADS);
        threadY = Mathf.CeilToInt(mSqrtCnt / (float)NUM_THREADS);

        // The vertices are copied before UploadMeshData(true) below, because that call makes the
        // mesh data unreadable from script.
        Vector3[] spherePos = mSphereMesh.vertices;
        Vector4[] tangents = new Vector4[vertCnt];
        // Every tangent component holds the vertex's own index, which gives the material's shader
        // a per-vertex index.
        for (int i = 0; i < vertCnt; i++)
            tangents[i] = new Vector4(i, i, i, i);
        mSphereMesh.tangents = tangents;
        mSphereMesh.UploadMeshData(true);

        Star[] data = new Star[mSqrtCnt * mSqrtCnt];

        for (int i = 0; i < vertCnt; i++)
        {
            Star p = new Star();
            p.position = spherePos[i];
            // The tiny y offset keeps the normalized direction non-zero for a vertex at the
            // origin.
            p.velocity = (spherePos[i] + new Vector3(0, 0.000001f, 0)).normalized;
            data[i] = p;
        }

        // Grid cells past the last vertex are filled with Vector3.up for position and velocity, so
        // every buffer entry is initialized.
        for ( int i = vertCnt; i < mSqrtCnt * mSqrtCnt; i++)
        {
            Star p = new Star();
            p.position = Vector3.up;
            p.velocity = Vector3.up;
            data[i] = p;
        }

        initComputeShader();
        initBuffer(data);
        
        // Starting colors match setInflationRatio(0).
        mRenderMat.SetColor("_glowColor", glowColor[0]);
        mRenderMat.SetColor("_color", blobColor[0]);
        mRenderMat.SetColor("_specColor", specColor[0]);

        mRenderMat.SetFloat("_reflIntensity", 0f);

    }

    void Update()
    {
        // The mesh renderer shows only while simulating and not in coverViewport mode, where
        // DrawMesh draws it instead.
        mRenderer.enabled = update && !coverViewport;
        if (!update || mBlobBuffer == null) return;

        mParticleRender.centroid = transform.position;

        if (fadeoutTime > 0f)
        {
            // Time since startFadeout over 10 seconds: after 5 s, _alpha is 0.5; at 10 s, updating
            // stops.
            var fadeRatio = (Time.time - fadeoutTime) / 10f;
            if (fadeRatio < 1f)
                mRenderMat.SetFloat("_alpha", 1f - fadeRatio);
            else
            {
                update = false;
                return ;
            }
        }

        if (Visibility > 0.99f)
        {
            // Each frame the shadow panel moves halfway toward 3 × Radius below the blob.
            mShadowPanel.transform.localPosition = Vector3.Lerp(mShadowPanel.transform.localPosition, 
                                                                new Vector3(0, -3f * Radius, 0), 0.5f);
        }

        mReactShader.SetBuffer(mReactKernel, "particleBufferIn", mBlobBuffer[0]);
        mReactShader.SetBuffer(mReactKernel, "particleBufferOut", mBlobBuffer[1]);
        mReactShader.SetFloat("_starSize",Size);
        
        // A fixed 1/60 s step is used whatever the real frame time.
        mReactShader.SetFloat("_dt", 0.016666668f);
        mReactShader.SetFloat ("_time", Time.time);

        mReactShader.SetFloat("_Frequency", 10);
        mReactShader.SetFloat("_Lacunarity", 2);
        mReactShader.SetFloat("_Gain", 0.5f);
        mReactShader.SetFloat("_Jitter", 1);
        mReactShader.SetFloat("_power", NoisePower);
        mReactShader.SetFloat("_scale", NoiseScale);

        mReactShader.Dispatch(mReactKernel, threadX, threadY,1);

        swapBuffers(mBlobBuffer);

        bool triggered = false;
        // Thresholds are 0.01 + k × stepSize. With MaxRadius 0.09 and ParticleMultiply 3, stepSize
        // is 0.08/9 ≈ 0.0089, so step 1 fires above Radius ≈ 0.0189 and step 9 above 0.09. At most
        // one step fires per frame.
        int maxSpawnStep = ParticleMultiply * ParticleMultiply;
        float stepSize = (MaxRadius - 0.01f) / maxSpawnStep;  
        if (spawnStep < maxSpawnStep && Radius > 0.01f + (spawnStep+1) * stepSize)
        {
            spawnStep++;
            triggered = true;
        }


        if (triggered)
        {
			// Spawns from the freshly swapped current state in buffer 0.
			mSpawnShader.SetBuffer (mSpawnKernel, "blobBuffer", mBlobBuffer [0]);
			mSpawnShader.SetBuffer (mSpawnKernel, "particleBuffer", mParticleBuffer);
			mSpawnShader.SetFloat ("_radius", Radius);
			mSpawnShader.SetFloat ("_time", Time.time);
			// Offset of the slice being filled. For example, a 23-wide grid at step 3 starts at
			// 529 × 2 = 1058.
			mSpawnShader.SetInt ("_index", mSqrtCnt * mSqrtCnt * (spawnStep-1));
			mSpawnShader.Dispatch (mSpawnKernel, threadX, threadY,1);

            mParticleRender.setBuffer(mParticleBuffer);
            // The drawn particle count grows by one grid slice per step.
            mParticleRender.setParticleCnt(mSqrtCnt * mSqrtCnt * spawnStep);
		}

        // The material reads the current state from buffer 0 after the swap.
        mRenderMat.SetBuffer("particleBuffer", mBlobBuffer[0]);
        mRenderMat.SetFloat("_starSize", Size);
        mRenderMat.SetFloat("_radius", Radius);
        mRenderMat.SetFloat("_ratio", Visibility);

        if (coverViewport)
            Graphics.DrawMesh(mSphereMesh, Camera.main.transform.position, Quaternion.identity, mRenderMat, 0);
    }
}

[RequireComponent(typeof(Camera))]
public class FoundamentalParticle : MonoBehaviour
{
    /// <summary>
    /// setReactionStage maps values 0 to 4 to these members in order, and LateUpdate picks a stage
    /// kernel from the current value.
    /// </summary>
    public enum Status
    {
        No,
        Quark,
        Nuclei,
        Atom,
        Fuse,
    }

    private const int NUM_THREADS = 13;
    private const int READ = 0;
    private const int WRITE = 1;

    public ComputeShader mLoopShader;
    public ComputeShader mQuarkShader;
    public ComputeShader mNucleiShader;
    public ComputeShader mAtomShader;
    public ComputeShader mFuseShader;
    public ComputeShader mNucleiSpawnShader;

    public Material mParticleMat;
    public Material mSphereMat;
    public Material mAtomMat;
    public Mesh mSphereMesh;
    public Vector3 centroid;

    public float starScale = 1;
    public float starSize;
    [Range(0, 10)]
    public float quarkPeriod = 1;
    [Range(0, 10)]
    public float nucleiPeriod = 2;
    [Range(0, 10)]
    public float atomPeriod = 4;
    [Range(0, 1)]
    public float reactionSpeed = 0.2f;
    [Range(0, 1)]
    public float alpha;

    /// <summary>
    /// One float, a Vector3 and a Vector4 make 32 bytes, the stride of the nuclei buffers.
    /// </summary>
    private struct Nuclei
    {
        public float active;
        public Vector3 position;
        public Vector4 axis;
    };

    protected Status mStatus;
    protected int mCount;

    protected int threadX;
    protected int threadY;

    protected int Size;

    protected bool mFadeout;

    /// <summary>
    /// Index 0 is set by setBuffer and index 1 is made in startReacting. They ping-pong like
    /// BlobCore's buffers, so OnDestroy may release the buffer received from BlobCore.
    /// </summary>
    protected ComputeBuffer[] mQuarkBuffers;
    protected ComputeBuffer[] mNucleiBuffers;

    /// <summary>
    /// While negative, LateUpdate does nothing; startReacting sets it, and each process method
    /// overwrites it with its stage number.
    /// </summary>
    protected int mPhase = -1;

    protected int mLoopKernel;
    protected int mQuarkKernel;
    protected int mNucleiKernel;
    protected int mSpawnKernel;
    protected int mAtomKernel;
    protected int mFuseKernel;

    protected float mQuarkTime;
    protected float mSwitchTime;
    protected float mFadeoutTime;

    protected bool mFirstReact = true;

    /// <summary>
    /// Start time for the 0.5 s fade-in of the outer particles in OnPostRender.
    /// </summary>
    protected float mAncientTime;
    protected bool mDrawAncientParticle = true;

    protected int mVertCnt;
    protected ComputeBuffer mSphereBuffer;

    /// <summary>
    /// sqrtCnt is the grid side, so mCount is its square and the nuclei count is one twelfth of
    /// that. For example, 69 gives 4761 particles and 396 nuclei. Start must already have created
    /// the buffer arrays.
    /// </summary>
    public void startReacting(int phase, int sqrtCnt)
    {
        mAncientTime = Time.time;
        mCount = sqrtCnt * sqrtCnt;
        Size = sqrtCnt;
        threadX = Mathf.CeilToInt(sqrtCnt / (float)NUM_THREADS);
        threadY = Mathf.CeilToInt(sqrtCnt / (float)NUM_THREADS);
        mPhase = phase;

        mQuarkBuffers[1] = new ComputeBuffer(mCount, 36);

        int pNucleiCnt = mCount / 12;
        mNucleiBuffers[0] = new ComputeBuffer(pNucleiCnt, 32);
        mNucleiBuffers[1] = new ComputeBuffer(pNucleiCnt, 32);

        mNucleiSpawnShader.SetInt("_Size", Size);
        // Both nuclei buffers get the same spawn pass, so either can act as input after a swap.
        mNucleiSpawnShader.SetBuffer(mSpawnKernel, "nucleiBuffer", mNucleiBuffers[0]);
        mNucleiSpawnShader.Dispatch(mSpawnKernel, threadX / 12, threadY, 1);
        mNucleiSpawnShader.SetBuffer(mSpawnKernel, "nucleiBuffer", mNucleiBuffers[1]);
        mNucleiSpawnShader.Dispatch(mSpawnKernel, threadX / 12, threadY, 1);

        mParticleMat.SetFloat("_gluonAlpha", 1.0f);
    }

    private void swapBuffers(ComputeBuffer[] buffer)
    {
        var tmp = buffer[0];
        buffer[0] = buffer[1];
        buffer[1] = tmp;
    }

    public void disableOutsideParticle()
    {
        mDrawAncientParticle = false;
    }

    public void setParticleColorShift(float val)
    {
    }

    public void setBuffer(ComputeBuffer buffer)
    {
        // Becomes the input of the next stage dispatch; both materials read it until LateUpdate
        // rebinds them.
        mQuarkBuffers[0] = buffer;
        mParticleMat.SetBuffer("particleBuffer", buffer);
        mSphereMat.SetBuffer("particleBuffer", buffer);
    }

    public void setReactionStage(int val)
    {
        // Values outside 0 to 4 leave the state unchanged.
        if (val == 0)
        {
            mStatus = Status.No;
            mQuarkTime = Time.time;
        }
        else if (val == 1)
        {
            mStatus = Status.Quark;
            mQuarkTime = Time.time;
        }
        else if (val == 2)
        {
            mStatus = Status.Nuclei;
            // mQuarkTime is kept, and the switch point is at least 3 × quarkPeriod after it. For
            // example, with quarkPeriod 1, Quark set at 10 s and this call at 11 s gives max(13,
            // 11) − 10 = 3, so LateUpdate keeps running processProton until delta reaches 3.
            mSwitchTime = Mathf.Max(mQuarkTime + 3*quarkPeriod, Time.time) - mQuarkTime;
        }
        else if (val == 3)
        {
            mStatus = Status.Atom;
            mQuarkTime = Time.time;
        }
        else if (val == 4)
        {
            mStatus = Status.Fuse;
            mQuarkTime = Time.time;
        }
    }

    public void startFadeout()
    {
        mFadeout = true;
        mFadeoutTime = Time.time;
    }

    public void setParticleCnt(int count)
    {
        // Overwrites the count startReacting set; BlobCore calls this on each spawn step.
        mCount = count;
    }

    private void OnDestroy()
    {
        if (mQuarkBuffers[0] != null)
            mQuarkBuffers[0].Release();

        if (mQuarkBuffers[1] != null)
            mQuarkBuffers[1].Release();

        if (mNucleiBuffers[0] != null)
            mNucleiBuffers[0].Release();

        if (mNucleiBuffers[1] != null)
            mNucleiBuffers[1].Release();

        if (mSphereBuffer != null)
            mSphereBuffer.Release();
        mSphereBuffer = null;
    }

    // Use this for initialization
    void Start()
    {
        // Triangles with any vertex at negative z are dropped, and the rest are stored with z
        // negated as a flat list of three positions each. DrawProcedural can then fetch each
        // vertex by its index. mVertCnt is three times the kept triangles.
        mQuarkBuffers = new ComputeBuffer[2];
        mNucleiBuffers = new ComputeBuffer[2];

        mLoopKernel = mLoopShader.FindKernel("CSMain");
        mQuarkKernel = mQuarkShader.FindKernel("CSMain");
        mNucleiKernel = mNucleiShader.FindKernel("CSMain");
        mAtomKernel = mAtomShader.FindKernel("CSMain");
        mSpawnKernel = mNucleiSpawnShader.FindKernel("CSMain");
        mFuseKernel = mFuseShader.FindKernel("CSMain");

        mAtomMat.SetFloat("_fusion", 0);

        Vector3[] spherePos = mSphereMesh.vertices;
        int[] triangles = mSphereMesh.triangles;
        int numTriangles = mSphereMesh.triangles.Length / 3;

        int culledCnt = 0;
        List<Vector3> sphereBufferData = new List<Vector3>();

        for (int i = 0; i < numTriangles; i++)
        {
            int index0 = triangles[3 * i];
            int index1 = triangles[3 * i + 1];
            int index2 = triangles[3 * i + 2];

            Vector3 pos0 = spherePos[index0];
            Vector3 pos1 = spherePos[index1];
            Vector3 pos2 = spherePos[index2];

            if (pos0.z < 0 || pos1.z < 0 || pos2.z < 0)
                continue;

            sphereBufferData.Add(new Vector3(pos0.x, pos0.y, -pos0.z));
            sphereBufferData.Add(new Vector3(pos1.x, pos1.y, -pos1.z));
            sphereBufferData.Add(new Vector3(pos2.x, pos2.y, -pos2.z));
            culledCnt++;
        }

        mVertCnt = 3 * culledCnt;
        mSphereBuffer = new ComputeBuffer(mVertCnt, sizeof(float) * 3);
        mSphereBuffer.SetData(sphereBufferData.ToArray());
    }

    private void processQuark(float deltaTime)
    {
        mPhase = 0;

        var shader = mLoopShader;
        var kernel = mLoopKernel;

        shader.SetFloat("_radius", starScale);
        // Receives four times the time since mQuarkTime.
        shader.SetFloat("_time", 4.0f * deltaTime);
        shader.SetInt("_Size", Size);
        shader.SetFloat("_dt", reactionSpeed * 0.016666668f);
        shader.SetInt("_maxCnt", mCount);
        
        shader.SetBuffer(kernel, "particleBufferIn", mQuarkBuffers[0]);
        shader.SetBuffer(kernel, "particleBufferOut", mQuarkBuffers[1]);

        shader.Dispatch(kernel, threadX, threadY, 1);

        swapBuffers(mQuarkBuffers);
    }

    private void processProton(float deltaTime)
    {
        mPhase = 1;

        var shader = mQuarkShader;
        var kernel = mQuarkKernel;
        // Goes from 0 to 1 over quarkPeriod, so _ratio falls from 1 to 0.
        var rat = Mathf.Clamp01(deltaTime / quarkPeriod);

        shader.SetFloat("_ratio", 1f - rat);
        shader.SetFloat("_radius", starScale);
        shader.SetFloat("_dt", reactionSpeed * 0.016666668f);
        shader.SetFloat("_time", deltaTime);
        shader.SetInt("_Size", Size);
        shader.SetInt("_maxCnt", mCount);
        
        shader.SetBuffer(kernel, "particleBufferIn", mQuarkBuffers[0]);
        shader.SetBuffer(kernel, "particleBufferOut", mQuarkBuffers[1]);

        shader.Dispatch(kernel, threadX, threadY, 1);

        swapBuffers(mQuarkBuffers);

    }

    private void processNuclei(float deltaTime)
    {
        mPhase = 2;

        var shader = mNucleiShader;
        var kernel = mNucleiKernel;
        // Time is counted from the switch point. The gluon alpha and _ratio reach 0 after
        // nucleiPeriod, while _time continues on from 3 × quarkPeriod.
        var dtime = (deltaTime - mSwitchTime);
        var scale = dtime / nucleiPeriod;
        var rat = Mathf.Clamp01(scale);

        mParticleMat.SetFloat("_gluonAlpha", 1f - rat);

        shader.SetFloat("_ratio", 1f - rat);
        shader.SetFloat("_scale", scale);
        shader.SetFloat("_radius", starScale);
        shader.SetFloat("_dt", reactionSpeed * 0.016666668f);
        shader.SetFloat("_time", dtime + 3*quarkPeriod);
        shader.SetInt("_Size", Size);
        shader.SetInt("_maxCnt", mCount);

        shader.SetBuffer(kernel, "particleBufferIn", mQuarkBuffers[0]);
        shader.SetBuffer(kernel, "particleBufferOut", mQuarkBuffers[1]);

        shader.SetBuffer(kernel, "nucleiBufferIn", mNucleiBuffers[0]);
        shader.SetBuffer(kernel, "nucleiBufferOut", mNucleiBuffers[1]);

        shader.Dispatch(kernel, 1, threadY, 1);

        swapBuffers(mQuarkBuffers);
        swapBuffers(mNucleiBuffers);
    }

    private void processAtom(float deltaTime)
    {
        mPhase = 3;

        var shader = mAtomShader;
        var kernel = mAtomKernel;
        var scale = deltaTime / atomPeriod;
        var rat = Mathf.Clamp01(scale);

        shader.SetFloat("_ratio", 1f - rat);
        shader.SetFloat("_scale", scale);
        shader.SetFloat("_radius", starScale);
        // Uses a step slightly longer than the 1/60 s of the other stages.
        shader.SetFloat("_dt", reactionSpeed * 0.018333334f);
        shader.SetFloat("_time", deltaTime);
        shader.SetInt("_Size", Size);
        shader.SetInt("_maxCnt", mCount);

        shader.SetBuffer(kernel, "particleBufferIn", mQuarkBuffers[0]);
        shader.SetBuffer(kernel, "particleBufferOut", mQuarkBuffers[1]);

        shader.SetBuffer(kernel, "nucleiBufferIn", mNucleiBuffers[0]);
        shader.SetBuffer(kernel, "nucleiBufferOut", mNucleiBuffers[1]);

        shader.Dispatch(kernel, 1, threadY, 1);

        swapBuffers(mQuarkBuffers);
        swapBuffers(mNucleiBuffers);
    }

    private void processFuse(float deltaTime)
    {
        mPhase = 4;

        var shader = mFuseShader;
        var kernel = mFuseKernel;
        // Uses a fixed 5 s period. _fusion is rat⁴: at 2.5 s, 0.5⁴ = 0.0625. Only the nuclei
        // buffers are simulated, pulled toward a point 0.2 units ahead of the main camera.
        var scale = deltaTime / (5f);
        var rat = Mathf.Clamp01(scale);

        shader.SetFloat("_ratio", 1 - rat);
        shader.SetFloat("_radius", starScale);
        shader.SetFloat("_dt", reactionSpeed * 0.1f);
        shader.SetInt("_Size", Size);
        shader.SetVector("_target",
                         Camera.main.transform.position + 0.2f * Camera.main.transform.forward);

        shader.SetBuffer(kernel, "nucleiBufferIn", mNucleiBuffers[0]);
        shader.SetBuffer(kernel, "nucleiBufferOut", mNucleiBuffers[1]);

        shader.Dispatch(kernel, 1, threadY, 1);

        swapBuffers(mNucleiBuffers);

        mAtomMat.SetFloat("_fusion", Mathf.Pow(rat, 4));
    }


    private void LateUpdate()
    {
        if (mPhase < 0) return;

        // Every stage measures time from mQuarkTime; setReactionStage resets it for every stage
        // except Nuclei.
        var delta = Time.time - mQuarkTime;
        if (mStatus == Status.No)
        {
            processQuark(delta);
        }
        else if (mStatus == Status.Quark)
        {
            processProton(delta);
        }
        else if (mStatus == Status.Nuclei)
        {
            if (delta < mSwitchTime)
                processProton(delta);
            else
                processNuclei(delta);
        }
        else if (mStatus == Status.Atom)
        {
            processAtom(delta);
        }
        else if (mStatus == Status.Fuse)
        {
            processFuse(delta);
        }

        // Swaps change which buffer is current, so the materials are rebound to index 0 every
        // frame.
        mParticleMat.SetBuffer("particleBuffer", mQuarkBuffers[0]);
        mSphereMat.SetBuffer("particleBuffer", mQuarkBuffers[0]);
        mAtomMat.SetBuffer("particleBuffer", mNucleiBuffers[0]);
    }

    private void OnPostRender()
    {
        // Sphere instances, one per particle using the culled sphere buffer, are drawn in every
        // stage except Fuse.
        if (mCount > 0 && alpha > 0 && mStatus != Status.Fuse)
        {
            mSphereMat.SetFloat("_starSize", 0.67f * alpha * starSize);
            mSphereMat.SetVector("_center", centroid);
            mSphereMat.SetFloat("_scale", starScale);
            mSphereMat.SetBuffer("_sphereBuffer", mSphereBuffer);
            mSphereMat.SetPass(0);
            Graphics.DrawProcedural(MeshTopology.Triangles, mVertCnt, mCount);
        }

        // Atom-material spheres are drawn only in the Atom and Fuse stages.
        if (mCount > 0 && alpha > 0 && (mStatus == Status.Atom || mStatus == Status.Fuse))
        {
            mAtomMat.SetFloat("_starSize", 0.67f * alpha * starSize);
            mAtomMat.SetVector("_center", centroid);
            mAtomMat.SetFloat("_scale", starScale);
            mAtomMat.SetBuffer("_sphereBuffer", mSphereBuffer);
            mAtomMat.SetPass(0);
            Graphics.DrawProcedural(MeshTopology.Triangles, mVertCnt, mCount);

        }

        if (mCount > 0 && mDrawAncientParticle)
        {
            // Fades in over 0.5 s after startReacting and weakens as alpha rises. It draws a
            // two-triangle quad for each of mCount/9 particles, starting at two-thirds of the
            // buffer: 4761 gives index 3174 and 529 quads.
            var ancientAlpha = Mathf.Min(1f, 2f * (Time.time - mAncientTime));
            mParticleMat.SetVector("_center", centroid);
            mParticleMat.SetFloat("_starSize", 0.1f * starSize);
            mParticleMat.SetFloat("_scale", 0.9f * starScale);
            mParticleMat.SetFloat("_alpha", ancientAlpha * (1f - alpha));
            mParticleMat.SetInt("_beginIdx", 2 * mCount / 3);
            mParticleMat.SetPass(0);
            Graphics.DrawProcedural(MeshTopology.Triangles, 6, mCount / 9);
        }

        // At alpha ≥ 0.5, pass 1 draws a quad for each of the first two-thirds of the particles.
        if (mCount > 0 && alpha >= 0.5f)
        {
            mParticleMat.SetFloat("_starSize", starSize);
            mParticleMat.SetVector("_center", centroid);
            mParticleMat.SetFloat("_scale", starScale);
            mParticleMat.SetFloat("_alpha", alpha);
            mParticleMat.SetInt("_count", mCount);
            mParticleMat.SetFloat("_gluonHeight", 0.036f * starSize);
            mParticleMat.SetPass(1);
            Graphics.DrawProcedural(MeshTopology.Triangles, 6, 2 * mCount / 3);
        }
    }

}
