/*
 * Keeps a small ring of frame buffers and loads a motion compute shader from Resources when the
 * component starts.
 */
using UnityEngine;

public class HandMotionUtil : MonoBehaviour
{
    // library
    private RenderTexture[] _frameBuffer;
    private ComputeShader _motionCompute;
    private Vector2 _motionDirection;
    // public
    [Range(0f, 1f)]
    public float threshold = 0.2f;
    // private
    private readonly int _bufferCnt = 4;
    private int mFrameIdx;

    // Start is called before the first frame update
    void Start()
    {
        // Holds _bufferCnt plus one textures, five with the current count.
        _frameBuffer = new RenderTexture[_bufferCnt + 1]; 
        _motionCompute = Resources.Load<ComputeShader>("Compute/MotionCompute");
        _motionDirection = Vector2.zero;
    }

    public void ProcessFrame(Texture2D frame)
    {

    }
}
