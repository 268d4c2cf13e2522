/*
 * Morphs a procedurally drawn shape from startMesh to endMesh on the GPU. Awake unrolls both
 * meshes into per-corner arrays ordered by startMesh's triangles, bakes positions and UVs into
 * render textures with a compute shader, and registers a procedural draw on the main camera before
 * forward opaque rendering. Update drives the material's _ratio and _decay from elapsed time and
 * destroys the object when the fade ends. OnDestroy removes the command buffer and releases the
 * textures and material.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class MorphHelper : MonoBehaviour
{
    public Mesh startMesh;						//変形最初の形
    public Mesh endMesh;						//変形最終の形
    public float delayTime = 0.5f;              //変形開始を遅らせる時間
    public float playTime = 6f;					//変形動作をさせる時間
    public float fadeTime = 1.5f;               //動作とともに減衰していく時間
    public AnimationCurve lifetimeCurve;        //ライフカーブ

    protected readonly float cloudSize = 0.01f;
    protected float mTime;		                //生存時間

    //バッファ
    public RenderTexture startBuffer;           //あるメッシュから抽出したテクスチャ
    public RenderTexture endBuffer;
    public RenderTexture uvBuffer;

    protected Material mMat;                    //素材
    protected CommandBuffer mCommand;           //コマンド

    //メッシュからバッファ作成
    void Awake() {
        //変形前後のメッシュから要素を取りだし
        Vector3[] vertA = startMesh.vertices;
        Vector3[] vertB = endMesh.vertices;
        Vector2[] UV = endMesh.uv;

        //渡すのは三角形(今回直して--->点)
        int[] triA = startMesh.triangles;
        int[] triB = endMesh.triangles;

        // startMesh's triangle indices are reused to read endMesh vertices and UVs, so endMesh
        // needs at least as many vertices as the highest index startMesh uses.
        int triLen = startMesh.triangles.Length / 3;
        Vector3[] outvertA = new Vector3[3 * triLen];               //掛け合わせた頂点Aのデータ
        Vector3[] outvertB = new Vector3[3 * triLen];               //掛け合わせた頂点Bのデータ
        Vector2[] outUV = new Vector2[3 * triLen];                       //掛け合わせたUVのデータ

        //頂点Aに対応して頂点B情報を配置
        for (int i = 0; i < triLen; i++)
        {
            // Triangle i fills slots 3i to 3i+2; for i = 2 that is slots 6, 7 and 8.
            int i0 = 3 * i, i1 = i0 + 1, i2 = i1 + 1;
            int p0 = triA[i0], p1 = triA[i1], p2 = triA[i2];

            outvertA[i0] = vertA[p0];
            outvertA[i1] = vertA[p1];
            outvertA[i2] = vertA[p2];
            outvertB[i0] = vertB[p0];
            outvertB[i1] = vertB[p1];
            outvertB[i2] = vertB[p2];
            outUV[i0] = UV[p0];
            outUV[i1] = UV[p1];
            outUV[i2] = UV[p2];
        }

        //テクスチャ作成
        int texSize = 72;
        startBuffer = ComputeRenderHelper.createRenderTexture(texSize, 1, true);
        endBuffer = ComputeRenderHelper.createRenderTexture(texSize, 1, true);
        uvBuffer = ComputeRenderHelper.createRenderTexture(texSize, 1, true);

        //情報を取得
        ComputeBuffer bufferA = new ComputeBuffer(3 * triLen, 4 * 3);
        ComputeBuffer bufferB = new ComputeBuffer(3 * triLen, 4 * 3);
        ComputeBuffer bufferUV = new ComputeBuffer(3 * triLen, 4 * 2);
        bufferA.SetData(outvertA);
        bufferB.SetData(outvertB);
        bufferUV.SetData(outUV);

        //テクスチャ計算を担うシェーダ
        ComputeShader morCom = Resources.Load<ComputeShader>("AndroidCompute/morphBaker");

        //値渡し
        morCom.SetInt("_Size", texSize);
        morCom.SetInt("_maxCnt", 3 * triLen);

        //変換前の情報からバッファ作成
        morCom.SetBuffer(0, "inputPosBuffer", bufferA);
        morCom.SetTexture(0, "outputPosBuffer", startBuffer);
        // Kernel 0 bakes positions and runs twice with different input and output; kernel 1 bakes
        // UVs. Each dispatch launches 8×8×1 thread groups.
        morCom.Dispatch(0, 8, 8, 1);

        //変換後情報からバッファ作成
        morCom.SetBuffer(0, "inputPosBuffer", bufferB);
        morCom.SetTexture(0, "outputPosBuffer", endBuffer);
        morCom.Dispatch(0, 8, 8, 1);

        //UVからバッファ作成
        morCom.SetBuffer(1, "inputUvBuffer", bufferUV);
        morCom.SetTexture(1, "outputUvBuffer", uvBuffer);
        morCom.Dispatch(1, 8, 8, 1);

        // Only the baked textures are kept past Awake.
        bufferA.Release();
        bufferB.Release();
        bufferUV.Release();

        //座標変化してくデータ
        mMat = new Material(Resources.Load<Material>("MaterialAndroid/SupernovaMorph"));
        mMat.SetTexture("_startBuffer", startBuffer);
        mMat.SetTexture("_endBuffer", endBuffer);
        mMat.SetTexture("_uvBuffer", uvBuffer);
        mMat.SetFloat("_scale", cloudSize);
        mMat.SetFloat("_ratio", 0f);
        mMat.SetFloat("_decay", 0f);

        // The center is taken once here, so later movement of this object does not update it.
        mMat.SetVector("_center", this.transform.position);
        mMat.SetInt("_count", 3 * triLen);

        mCommand = new CommandBuffer();
        mCommand.name = "SupernovaCommand";
        // Draws 6 × triLen vertices, twice the 3 × triLen entries passed as _count, with an
        // identity matrix.
        mCommand.DrawProcedural(Matrix4x4.identity, mMat, 0, MeshTopology.Triangles, 6 * triLen, 1);

        //カメライベントに登録
        Camera.main.AddCommandBuffer(CameraEvent.BeforeForwardOpaque, mCommand);
    }

    // Use this for initialization
    void Start() {
        mTime = TimerEventListener.GetElapsedSeconds();
        // Adding delayTime keeps lifeTime negative for that long, so ratio clamps to 0 and the
        // shape holds its start form.
        mTime += delayTime;
    }

    // Update is called once per frame
    void Update() {
        float lifeTime = TimerEventListener.GetElapsedSeconds() - mTime;

        //変化率計算
        float ratio = Mathf.Clamp01(lifeTime / playTime);
        float ratio2 = lifetimeCurve.Evaluate(ratio);
        mMat.SetFloat("_ratio", ratio2);                //変換割合

        // The branch opens 0.75 s before playTime, but the clamp keeps decay at 0 until playTime
        // passes. With playTime 6 and fadeTime 1.5, at 6.75 s the fraction is 0.5 and decay is 15
        // × 0.0625 = 0.9375; at 7.5 s it reaches 1, decay is 15 and the object is destroyed.
        if (lifeTime >= playTime - 0.75f)
        {
            lifeTime = Mathf.Clamp01((lifeTime - playTime) / fadeTime);
            float decay = 15f * Mathf.Pow(lifeTime, 4);
            mMat.SetFloat("_decay", decay);
            if (lifeTime >= 1f)
            {
                Destroy(this.gameObject);
            }
        }
        mMat.SetFloat("_time", TimerEventListener.GetElapsedSeconds());
    }

    //destroyされると
    private void OnDestroy()
    {
        // Camera.main may already be gone during scene teardown, so removal is skipped then.
        if (mCommand != null && Camera.main != null)
        {
            Camera.main.RemoveCommandBuffer(CameraEvent.BeforeForwardOpaque, mCommand);
            mCommand.Clear();
            mCommand = null;
        }
        if(startBuffer != null)
        {
            RenderTexture.ReleaseTemporary(startBuffer);
        }
        startBuffer = null;

        if (endBuffer != null)
        {
            RenderTexture.ReleaseTemporary(endBuffer);
        }
        endBuffer = null;

        if (uvBuffer != null)
        {
            RenderTexture.ReleaseTemporary(uvBuffer);
        }
        uvBuffer = null;
        // Destroys the material instance created in Awake.
        Destroy(mMat);
    }
}
