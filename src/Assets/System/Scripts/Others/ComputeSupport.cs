/*
 * Runs a small test compute shader on a buffer of zeros and a 2×2 texture. It reports the first
 * four outputs as text and passes only if every output is at least 0.5.
 */
using UnityEngine;

public class ComputeSupport {

    public static bool runCheckPass(out string result) {
        int testSize = 9;

        ComputeShader computeShader = Resources.Load<ComputeShader>("Compute/testCompute");
        // Two elements with a stride of 4 × testSize bytes hold exactly the 2 × testSize floats in
        // value.
        ComputeBuffer output = new ComputeBuffer(2, 4 * testSize);

        RenderTexture tex = new RenderTexture(2, 2, 0, RenderTextureFormat.ARGB64);
        tex.enableRandomWrite = true;

        tex.Create();

        float[] value = new float[2 * testSize];

        for (int i = 0; i < 2 * testSize; ++i) {
            value[i] = 0;
        }

        output.SetData(value);
        computeShader.SetBuffer(0, "_output", output);
        computeShader.SetTexture(0, "_texture", tex);
        computeShader.Dispatch(0, 2, 1, 1);

        output.GetData(value);

        result = value[0] + " : " + value[1] + " : " + value[2] + " : " + value[3];

        // If a Quad object exists, its material keeps the buffer and texture for display, so they
        // are not released. Otherwise both are freed here.
        if (GameObject.Find("Quad")) {
            Material quadMat = GameObject.Find("Quad").GetComponent<MeshRenderer>().material;
            quadMat.SetBuffer("_input", output);
            quadMat.SetTexture("_MainTex", tex);
        } else {
            output.Release();
            tex.Release();
        }

        // Checking every value, not just the four shown, means one unwritten zero fails the test.
        for (int i = 0; i < 2 * testSize; ++i) {
            if (value[i] < 0.5f)
                return false;
        }

        return true;
    }
	
}
