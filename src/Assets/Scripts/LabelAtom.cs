/*
 * Shows a hydrogen atom and a helium nucleus beside the viewer for a few seconds. Awake places
 * five points in front of the follow camera, creates two labels, and records a command buffer that
 * draws them on the label camera after everything else. Each LateUpdate moves the points and fades
 * them and the labels in and out over three seconds. It also uploads the positions and the two
 * atom centres to the material, while the recorded buffer stays unchanged.
 */
using UnityEngine;
using UnityEngine.Rendering;

public sealed class LabelAtom : BaseLabel
{
    LabelHelper _hydrogenLabel;
    LabelHelper _heliumLabel;

    float _time;
    float _angle;

    Vector4[] _position;
    Vector3 _centroid;
    float[] _radius;

    int _sphereVertCount;

    /// <summary>
    /// 216 becomes the vertex count per instance in the pass 5 draw. The material is copied from
    /// the resource before the baked sphere texture is set on it.
    /// </summary>
    void BakeMeshToComputeBuffer()
    {
        _sphereVertCount = 216;
        _material = new Material(Resources.Load<Material>("Material/LabelParticleAndroid"));
        _material.SetTexture("_sphereBuffer", ComputeRenderHelper.getBakedSphere());
    }

    protected override void Awake()
    {
        base.Awake();

        _hydrogenLabel = Singleton<LabelFactory>.Instance.CreateIndependentLabel(_singleLabel, "TapInteractionHydrogen", OffsetMode.TopRight);
        _heliumLabel = Singleton<LabelFactory>.Instance.CreateIndependentLabel(_singleLabel, "TapInteractionHeliumAtom", OffsetMode.TopRight);

        _time = TimerEventListener.GetElapsedSeconds();
        var trans = _followCamera.transform;
        _centroid = trans.position + 0.3f * trans.forward;

        var up = trans.up;
        var right = trans.right;
        _angle = Mathf.PI * 2 * UnityEngine.Random.value;

        var angle = _angle;

        const int kAtomSize = 5;
        _position = new Vector4[kAtomSize];
        _radius = new float[kAtomSize] { 0.02f, 0.02f, 0.02f, 0.02f, 0.15f };

        /// proton and electron
        for(int i=0;i<kAtomSize;++i)
        {
            // The initial layout fans the five points 45 degrees apart at their radii, with w=0.
            // Process overwrites all of them on the first frame.
            var forward = Vector3.Normalize(Mathf.Cos(angle) * right + Mathf.Sin(angle) * up);
            var centroid = _centroid + _radius[i] * forward;
            _position[i] = new Vector4(centroid.x, centroid.y, centroid.z, 0.0f);
            angle += Mathf.PI / 4.0f;
        }

        BakeMeshToComputeBuffer();

        _material.SetFloat("_starSize", 2.0f);
        _material.SetFloat("_atomSize", 1.275f);

        _buffer = new CommandBuffer();
        _buffer.name = "LabelAtom";
        // Pass 4 draws a 6-vertex quad for each of the five points, and pass 5 a 216-vertex sphere
        // for each of the two atoms. The buffer is recorded once; Process changes only the
        // material's arrays.
        _buffer.DrawProcedural(Matrix4x4.identity, _material, 4, MeshTopology.Triangles, 6, 5);
        _buffer.DrawProcedural(Matrix4x4.identity, _material, 5, MeshTopology.Triangles, _sphereVertCount, 2);
        _camera.AddCommandBuffer(CameraEvent.AfterEverything, _buffer);
    }

    private void OnDestroy ()
    {
        Singleton<LabelFactory>.Instance.DestroyLabel(_hydrogenLabel);
        Singleton<LabelFactory>.Instance.DestroyLabel(_heliumLabel);
        Destroy(_hydrogenLabel.gameObject);
        Destroy(_heliumLabel.gameObject);

        _buffer.Release();
        _buffer = null;
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();

        Process();
    }

    void Process()
    {
        // opacity
        var r = Mathf.Clamp01((TimerEventListener.GetElapsedSeconds() - _time) / 3.0f);
        // Opacity rises and falls over three seconds: sqrt(sin(pi*r)) is 0 at the start, about
        // 0.84 at 0.75 s, 1 at 1.5 s and back near 0 at 3 s, where r clamps and stays. Max keeps a
        // slightly negative sine from reaching Sqrt.
        var opacity = Mathf.Sqrt(Mathf.Max(0.0f, Mathf.Sin(Mathf.PI * r)));

        _hydrogenLabel.SetTransparency(opacity);
        _heliumLabel.SetTransparency(opacity);

        var trans = _followCamera.transform;
        var up = trans.up;
        var right = trans.right;
        // The angle advances 13.5 degrees per second.
        _angle += 13.5f * Mathf.PI / 180.0f * Time.deltaTime;
        var angle = _angle;

        var forward = Vector3.Normalize(Mathf.Cos(angle) * right + Mathf.Sin(angle) * up);
        // Hydrogen sits roughly 0.005 to 0.145 from the centroid along forward, varied by Perlin
        // noise; the spread is 0.15 - 0.010 = 0.14.
        var centroid = _centroid + (0.005f + (_radius[4] - 0.010f) * Mathf.PerlinNoise(angle, 0.1f * Time.time + 25.0f)) * forward;
        _position[4] = new Vector4(centroid.x, centroid.y, centroid.z, opacity);

        // The nuclei cluster sits a third of a turn ahead of the hydrogen and uses its own noise
        // sample.
        angle += 2 * Mathf.PI / 3;
        var backward = Vector3.Normalize(Mathf.Cos(angle) * right + Mathf.Sin(angle) * up);
        var backwardCentroid = _centroid + (0.005f + (_radius[4] - 0.010f) * Mathf.PerlinNoise(angle, 0.1f * Time.time)) * backward;

        // From here on _radius[1] serves as the cluster's spin angle, growing 0.13*pi rad (about
        // 23 degrees) per second.
        _radius[1] += Mathf.PI * Time.deltaTime * 0.13f;

        const int kDaughterNuclei = 4;

        for (int i = 0; i < kDaughterNuclei; ++i)
        {
            angle = _radius[1] + i * Mathf.PI / 2;
            // Four points 90 degrees apart, 0.65 * 0.02 = 0.013 from the cluster centre at full
            // opacity. They gather at the centre as the fade ends, and w carries opacity to the
            // shader.
            var offset = 0.65f * _radius[0] * opacity * Vector3.Normalize(Mathf.Cos(angle) * right + Mathf.Sin(angle) * up);
            centroid = backwardCentroid + offset;
            _position[i] = new Vector4(centroid.x, centroid.y, centroid.z, opacity);
        }

        // The four offsets are 90 degrees apart and cancel, so this average is the cluster centre,
        // with w equal to opacity.
        var proton = (_position[0] + _position[1] + _position[2] + _position[3]) / 4.0f;

        _hydrogenLabel.UpdatePosition(_position[4], 0.5f);
        _heliumLabel.UpdatePosition(proton, 0.5f);

        _material.SetVectorArray("_nuclei", _position);
        // Two entries, matching the two instances of the pass 5 draw.
        _material.SetVectorArray("_atoms", new Vector4[] { proton, _position[4] });
    }
}
