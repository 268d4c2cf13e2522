/*
 * Creates point-filtered, randomly writable render textures for compute shaders to write into, and
 * maps an element index to the texture coordinate of its cell. getBakedSphere loads a sphere mesh,
 * expands its indexed triangles into a flat vertex list, and has a compute shader write that list
 * into a two-row strip texture. The result is cached in static fields and returned by later calls.
 */
using UnityEngine;
using System.Collections.Generic;

public class ComputeRenderHelper {

    /// <summary>
    /// The cache is static, so every caller shares one baked texture. It is built on the first call
    /// only.
    /// </summary>
    protected static bool mSphereBaked = false;
    protected static RenderTexture mSphereBuffer = null;

    public static RenderTexture getBakedSphere() {
        if (!mSphereBaked) {
            GameObject sphere = Resources.Load<GameObject>("Mesh/SphereMesh");
            Mesh  mesh = sphere.GetComponent<MeshFilter>().sharedMesh;
            Vector3[] verts = mesh.vertices;
            int[] tris = mesh.triangles;

            // Each triangle uses three indices, so the loop copies three corner positions per face
            // in order. maxTris ends equal to face_cnt.
            int face_cnt = mesh.triangles.Length / 3;
            int maxTris = 0;
            List<Vector3> barycentricVertices = new List<Vector3>();
            for (int i = 0; i < face_cnt; ++i) {
                int a = tris[i * 3];
                int b = tris[i * 3 + 1];
                int c = tris[i * 3 + 2];
                Vector3 A = verts[a];
                Vector3 B = verts[b];
                Vector3 C = verts[c];
                barycentricVertices.Add(new Vector3(A.x, A.y, A.z));
                barycentricVertices.Add(new Vector3(B.x, B.y, B.z));
                barycentricVertices.Add(new Vector3(C.x, C.y, C.z));
                ++maxTris;
            }
            int len = 3 * maxTris;
            // A stride of 12 bytes fits one Vector3 of three 4-byte floats. Worked example: a mesh
            // with 80 triangles gives len 240.
            ComputeBuffer verticesBuffer = new ComputeBuffer(len, 12);
            verticesBuffer.SetData(barycentricVertices.ToArray());

            // The strip is one texel wide per flattened vertex, so the shader can write vertex i
            // to column i.
            mSphereBuffer = createStripRenderTexture(len, true);
            ComputeShader csSphereBake = Resources.Load<ComputeShader>("AndroidCompute/sphereBaker");
            csSphereBake.SetInt("_Size", 9);
            csSphereBake.SetInt("_maxCnt", maxTris);
            csSphereBake.SetBuffer(0, "inputBuffer", verticesBuffer);
            csSphereBake.SetTexture(0, "outputBuffer", mSphereBuffer);
            // A single thread group is dispatched. The shader receives the triangle count through
            // _maxCnt.
            csSphereBake.Dispatch(0, 1, 1, 1);

            mSphereBaked = true;

            // The input buffer is released as soon as the dispatch is queued. The baked texture is
            // kept in mSphereBuffer.
            verticesBuffer.Release();
        }
        return mSphereBuffer;
    }

    public static RenderTexture createRenderTexture(int size, int sizeOfStruct, bool fullResolution) {
        // The width is sizeOfStruct texels per element across size elements, and the height is
        // size rows. fullResolution picks 16 bits per channel (ARGB64) instead of half floats.
        RenderTexture outputBuffer = RenderTexture.GetTemporary(sizeOfStruct * size, size, 0, fullResolution ? RenderTextureFormat.ARGB64 : RenderTextureFormat.ARGBHalf);
        outputBuffer.enableRandomWrite = true;
        outputBuffer.useMipMap = false;
        outputBuffer.filterMode = FilterMode.Point;

        // The new texture is made active only long enough to clear it to black, and the previous
        // active target is restored afterwards.
        RenderTexture rt = RenderTexture.active;
        RenderTexture.active = outputBuffer;
        GL.Clear(true, true, Color.black);
        RenderTexture.active = rt;
        return outputBuffer;
    }

    public static RenderTexture createStripRenderTexture(int width, bool fullResolution) {
        // Same setup as createRenderTexture, but with a fixed height of 2 and a caller-given
        // width.
        RenderTexture outputBuffer = RenderTexture.GetTemporary(width, 2, 0, fullResolution ? RenderTextureFormat.ARGB64 : RenderTextureFormat.ARGBHalf);
        outputBuffer.enableRandomWrite = true;
        outputBuffer.useMipMap = false;
        outputBuffer.filterMode = FilterMode.Point;

        RenderTexture rt = RenderTexture.active;
        RenderTexture.active = outputBuffer;
        GL.Clear(true, true, Color.black);
        RenderTexture.active = rt;
        return outputBuffer;
    }

    public static Vector2 calculateUV(int idx, int size, int sizeOfStruct) {
        // Returns the normalized texel position of element idx's first texel. x is its column
        // scaled to the last texel, and y is its row over size - 1, so size must be above 1.
        // Worked example: size 4, sizeOfStruct 2, idx 5 gives x = 2/7 ≈ 0.286 and y = 1/3.
        return new Vector2((float)sizeOfStruct * (idx % size) / ((sizeOfStruct * size) - 1), Mathf.Floor((float)idx / size) / (size - 1));
    }

}
