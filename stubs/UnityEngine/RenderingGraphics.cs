// Stand-in for UnityEngine's Graphics, GL, QualitySettings and Rendering.CommandBuffer: no GPU, a draw or blit records nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
        public static void DrawProcedural(MeshTopology topology, int vertexCount, int instanceCount = 1) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
    }

    public static class QualitySettings
    {
        /// <summary>
        /// vSyncCount is only kept and nothing waits for a vertical blank, while in Unity it paces
        /// the frames.
        /// </summary>
        public static int vSyncCount { get; set; } = 1;
    }
}

namespace UnityEngine.Rendering
{
    public enum CameraEvent
    {
        BeforeForwardOpaque, AfterForwardOpaque, BeforeImageEffectsOpaque, AfterForwardAlpha, AfterImageEffects, AfterEverything
    }

    public enum BuiltinRenderTextureType { CurrentActive = 1, CameraTarget = 2 }

    public struct RenderTargetIdentifier
    {
        public BuiltinRenderTextureType type;
        public Texture texture;
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType t) => new RenderTargetIdentifier { type = t };
        public static implicit operator RenderTargetIdentifier(Texture t) => new RenderTargetIdentifier { texture = t };
    }

    public class CommandBuffer
    {
        public string name { get; set; } = "";
        public void Clear() { }
        public void Release() { }
        public void Blit(Texture source, RenderTargetIdentifier dest) { }
        public void Blit(Texture source, RenderTargetIdentifier dest, Material mat, int pass = -1) { }
        public void DrawProcedural(Matrix4x4 matrix, Material material, int shaderPass, MeshTopology topology, int vertexCount, int instanceCount = 1) { }
        public void DispatchCompute(ComputeShader shader, int kernel, int x, int y, int z) { }
    }
}
