/*
 * Builds and animates a particle cluster in front of the main camera. Awake lays out several
 * groups, each holding a few quark particles plus atom particles at a group centroid, and packs
 * them into a Vector4 array. OnInteract starts the Animation clip, ripple, labels and sounds. Each
 * LateUpdate then pulls the quarks toward their atom by the animated amounts, repacks the array,
 * and Render re-records the command buffer that draws it. The completion callback fires once the
 * clip stops, and Pause/Resume freeze both the clip and the ripple.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System;

public class InteractionQuark : BaseInteraction
{
    [SerializeField] Material _sphereMaterial;
    [SerializeField] Material _crossFadeMaterial;

    [SerializeField] Transform[] _centroids;
    [SerializeField] Transform[] _positions;

    [SerializeField] int _particleGroupCount = 5;
    [SerializeField] int _heliumCount = 3;
    [SerializeField] int _quarkCount = 3;
    [SerializeField] int _atomCount = 1;
    
    [SerializeField] float _ringDistance = 0.41f;

    /// <summary>
    /// Particle size factor: its square root spreads the centroids in Awake, and it scales the
    /// cross-fade star size in Render.
    /// </summary>
    const float kParticleSize = 1.75f;

    [Header("Animation")]
    [SerializeField, Range(0.0f, 1.0f)] float _quarkFormAmountNeutron;
    [SerializeField, Range(0.0f, 1.0f)] float _quarkFormAmountProton;
    [SerializeField, Range(0.0f, 1.0f)] float _starScale;
    [SerializeField, Range(0.0f, 1.0f)] float _shellBlendNeutron;
    [SerializeField, Range(0.0f, 1.0f)] float _shellBlendProton;
    [SerializeField, Range(0.0f, 1.0f)] float _protonAlpha;
    [SerializeField, Range(0.0f, 1.0f)] float _quarkAlpha = 1.0f;

    /// <summary>
    /// Holds two entries per particle, in _quarkData order: [2i] = (type, size/4, alpha, 1) and
    /// [2i+1] = (position, 1). Both materials receive it as cpuBuffer.
    /// </summary>
    public Vector4[] _nucleiBindingBuffer;

    Vector4[] _atomPositions;

    /// <summary>
    /// Per-particle CPU state. Type 0 to 2 marks a quark by its index in the group; type 3 or 4
    /// marks an atom in an even or odd group.
    /// </summary>
    struct Quark
    {
        public float type;
        public float size;
        public float alpha;
        public Vector3 position;
    }

    Quark[] _quarkData;
    /// <summary>
    /// Positions the quarks had in Awake. ProcessProton interpolates from these rather than from
    /// current positions, so each form amount maps straight to one place and no drift builds up.
    /// </summary>
    Vector3[] _quarkStartPositions;

    Animation _animation;
    Vector3 _centroid;

    float _starSize;
    Action _onComplete;
    CommandBuffer _buffer;

    RippleOverlay _ripple;
    LabelHelper _protonLabel;
    LabelHelper _neutronLabel;

    protected override void Awake()
    {
        base.Awake();
        _buffer = new CommandBuffer
        {
            name = "InteractionQuark"
        };

        // Drawn before opaque image effects on the interaction camera; OnDestroy removes it from
        // the same event.
        _camera.AddCommandBuffer(CameraEvent.BeforeImageEffectsOpaque, _buffer);
        _animation = GetComponent<Animation>();

        // With the defaults, 3 quarks + 1 atom = 4 particles per group, 20 in all. Index 3 is then
        // group 0's atom and index 7 is group 1's atom, the two points that sounds, ripple and
        // labels follow.
        int singleGroupParticleCount = (_quarkCount + _atomCount);

        _centroid = Camera.main.transform.position + 0.5f * UnityEngine.Random.insideUnitSphere;
        _starSize = 3.0f;

        _sphereMaterial = Resources.Load<Material>("Material/FoundationParticleAndroid");
        _crossFadeMaterial = Resources.Load<Material>("Material/CrossFadeParticleAndroid");
        // Instantiate copies the loaded materials, so the per-frame SetFloat/SetVector calls
        // change only these copies.
        _sphereMaterial = Instantiate(_sphereMaterial);
        _crossFadeMaterial = Instantiate(_crossFadeMaterial);
        _nucleiBindingBuffer = new Vector4[2 * singleGroupParticleCount * _particleGroupCount];

        var up = Camera.main.transform.up;
        var right = Camera.main.transform.right;
        float angle = Mathf.PI * 2 * UnityEngine.Random.value;

        // A random unit direction in the camera's view plane, used to line up the centroids.
        var forward = Vector3.Normalize(Mathf.Cos(angle) * right + Mathf.Sin(angle) * up);

        for (int i = 0; i < _centroids.Length; i++)
        {
            float r = _centroids[i].localPosition.magnitude;
            // Moves each centroid along forward, scaled by its former distance r. The factor
            // sqrt(1.75)*3*(i-0.5) is about -1.98 for i=0 and +1.98 for i=1, so with r=0.1 the two
            // land about 0.2 on either side. _centroids must hold at least _particleGroupCount
            // entries for the group loop below.
            _centroids[i].localPosition = Mathf.Sqrt(kParticleSize) * 3.0f * (i - 0.5f) * r * forward;
        }

        _atomPositions = new Vector4[_particleGroupCount];
        _quarkData = new Quark[singleGroupParticleCount * _particleGroupCount];
        _quarkStartPositions = new Vector3[singleGroupParticleCount * _particleGroupCount];

        Transform cam = Camera.main.transform;
        // Camera forward flattened to the horizontal plane, so the icon sits level in front of the
        // viewer, _ringDistance ahead and 0.04 below eye height.
        Vector3 towards = new Vector3(cam.forward.x, 0.0f, cam.forward.z).normalized;
        _icon.transform.position = cam.position + towards * _ringDistance + new Vector3(0f, -0.04f, 0f);

        // binding quark data to _nucleiBindingBuffer
        for (int i = 0; i < _particleGroupCount; i++)
        {
            // start index
            int startIndex = i * singleGroupParticleCount;

            var direction = Quaternion.Euler(0f, i * 360f / _particleGroupCount, 0f) * towards;

            _atomPositions[i] = Vector4.zero;

            for (int j = 0; j < _quarkCount; j++)
            {
                // Quarks in groups below _heliumCount get full size. In later groups size follows
                // floor(j/4) % 2, so with 3 quarks (j from 0 to 2, floor 0) they get size 0.
                int angularIndex = (int)Mathf.Floor((float)j / 4);
                float sizeCompensation = (i < _heliumCount) ? 1.0f : angularIndex % 2;
                // Quark positions are read from _positions with wrap-around: group 1, quark 0 with
                // 3 quarks per group reads _positions[3 % length].
                Quark data = new Quark
                {
                    type = j % 3,
                    size = sizeCompensation * 0.01f,
                    alpha = 1.0f,
                    position = _positions[(j + i * _quarkCount) % _positions.Length].position
                };
                _quarkData[startIndex + j] = data;
                _quarkStartPositions[startIndex + j] = data.position;
            }

            // Atom slots sit at the group's centroid and start invisible (alpha 0). ProcessProton
            // later changes their alpha but never their position.
            for (int j = _quarkCount; j < singleGroupParticleCount; j++)
            {
                var position = _centroids[i].position;
                Quark data = new Quark
                {
                    type = 3 + (i % 2),
                    size = 0.0145f,
                    alpha = 0.0f,
                    position = position
                };
                _quarkData[startIndex + j] = data;
                _atomPositions[i] += new Vector4(position.x, position.y, position.z, 0.0f);
            }

            _atomPositions[i] /= 4;
        }

        // binding particle buffer to _nucleiBindingBuffer
        for (int i = 0; i < _quarkData.Length; i++)
        {
            // Initial packing, so the buffer is filled before the first ProcessProton; the same
            // 0.25 size factor is used there.
            var data = _quarkData[i];
            _nucleiBindingBuffer[2 * i] = new Vector4(data.type, 0.25f * data.size, data.alpha, 1f);
            _nucleiBindingBuffer[2 * i + 1] = new Vector4(data.position.x, data.position.y, data.position.z, 1.0f);
        }

        _sphereMaterial.SetFloat("_overlay", 1.0f);

        // _test skips all sound work here; the same flag guards sound and ripple use throughout
        // the class.
        if(!_test)
        {
            Singleton<SoundController>.Instance.DimAllSoundEffectWithTime(10.0f);

            // Particles 3 and 7 (the atoms of groups 0 and 1 with default counts) serve as
            // emitters for the waiting loops that OnInteract later fades out.
            Singleton<SoundController>.Instance.PlaySoundAtPosition("proton_interaction_wait", getWorldPosition(_quarkData[3].position), 0.0f);
            Singleton<SoundController>.Instance.PlaySoundAtPosition("neutron_interaction_wait", getWorldPosition(_quarkData[7].position), 0.0f);
        }
    }

    public override void Pause()
    {
        _paused = true;

        if (_ripple != null)
        {
            _ripple.Pause();
        }

        // Speed 0 holds the clip in place, so the animated blend fields stop changing while Render
        // keeps drawing.
        _animation["ProtonNeutronForming"].speed = 0.0f;
    }

    public override void Resume()
    {
        _paused = false;

        if (_ripple != null)
        {
            _ripple.Resume();
        }

        _animation["ProtonNeutronForming"].speed = 1.0f;
    }

    private void OnDestroy()
    {
        if(!_test)
        {
            SoundController controller = Singleton<SoundController>.Instance;
            controller.FadeoutSoundEffect("proton_interaction_anim", 0.5f);
            controller.FadeoutSoundEffect("neutron_interaction_anim", 0.5f);
        }

        // The camera may already be gone during teardown, hence the check; the buffer is released
        // either way.
        if (_camera != null) _camera.RemoveCommandBuffer(CameraEvent.BeforeImageEffectsOpaque, _buffer);
        _buffer.Release();
        _buffer = null;
    }

    public override void OnInteract(Action onComplete)
    {
        // play
        float duration = _animation.clip.length;

        // The ripple lasts the full clip length. Outside test mode, Render uses _ripple while the
        // clip plays, so it must be created here.
        if (!_test)
        {
            _ripple = TriggerRippleOverlay(_quarkData[3].position, _quarkData[7].position, duration);
        }            

        // Labels are created here rather than in Awake; Render moves and fades them only while the
        // clip plays.
        _protonLabel = Singleton<LabelFactory>.Instance.CreateLabel("TapInteractionProton", OffsetMode.TopRight);
        _neutronLabel = Singleton<LabelFactory>.Instance.CreateLabel("TapInteractionNeutron", OffsetMode.TopRight);

        // Stored for LateUpdate, which calls it once the clip has finished.
        _onComplete = onComplete;
        _animation.Play();

        if(!_test)
        {
            SoundController sound = Singleton<SoundController>.Instance;

            sound.FadeoutSoundEffect("music_particles_prev", 1.0f);
            sound.playSound("music_particles_after");

            // Other effects stay dimmed for as long as the clip runs.
            sound.DimAllSoundEffectWithTime(duration);

            sound.FadeoutSoundEffect("proton_interaction_wait", 0.5f);
            sound.FadeoutSoundEffect("neutron_interaction_wait", 0.5f);

            sound.PlaySoundAtPosition("proton_interaction_anim", getWorldPosition(_quarkData[3].position), 0.0f);
            sound.PlaySoundAtPosition("neutron_interaction_anim", getWorldPosition(_quarkData[7].position), 0.0f);
        }

        EventManager.TriggerEvent("HideInstructionsUI", string.Empty, null);
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();

        if (!_paused)
        {
            // Skipped while paused, so particle positions hold during a pause.
            ProcessProton();

            if (!_animation.isPlaying && _onComplete != null)
            {
                // Disabling first stops later LateUpdate calls, so the callback runs only once;
                // Render still runs for this frame.
                enabled = false;
                _onComplete();
            }
        }

        // Called every frame, paused or not, because Render clears and re-records the command
        // buffer each time.
        Render();
    }

    void ProcessProton()
    {
        // process animation
        for (int i = 0; i < _particleGroupCount; i++)
        {
            int singleGroupParticleCount = (_quarkCount + _atomCount);
            var startIndex = singleGroupParticleCount * i;

            // Group 0 uses the proton form amount and every other group uses the neutron one.
            // EaseInSine makes the pull start slowly.
            var r = Easing.easeWithType(EasingType.EaseInSine, i == 0 ? _quarkFormAmountProton : _quarkFormAmountNeutron);

            for (int j = 0; j < _atomCount; j++)
            {
                int index = startIndex + _quarkCount + j;
                var position = _quarkData[index].position;

                // Moves the three quarks in slots 4j to 4j+2 from their start toward the atom. At
                // r=0 they stay at the start and at r=1 they sit on the atom; LerpUnclamped lets
                // values outside 0 to 1 overshoot.
                for (int k = 4 * j; k < 4 * j + 3; k++)
                {
                    var quarkPosition = _quarkData[startIndex + k].position;
                    quarkPosition = Vector3.LerpUnclamped(_quarkStartPositions[startIndex + k], position, r);
                    _quarkData[startIndex + k].position = quarkPosition;
                }
            }

            for (int j = 0; j < _atomCount; j++)
            {
                // The atom alpha and the alphas of quark slots 3j to 3j+2 come straight from the
                // animated fields.
                int index = startIndex + j * 3;
                int atomIndex = startIndex + _quarkCount + j;
                _quarkData[atomIndex].alpha = _protonAlpha;
                _quarkData[index].alpha = _quarkAlpha;
                _quarkData[index + 1].alpha = _quarkAlpha;
                _quarkData[index + 2].alpha = _quarkAlpha;
            }

            // Repacks every particle in the same layout as Awake, so the shader sees this frame's
            // positions and alphas.
            for (int j = 0; j < _quarkData.Length; j++)
            {
                var data = _quarkData[j];
                _nucleiBindingBuffer[2 * j] = new Vector4(data.type, 0.25f * data.size, data.alpha, 1);
                _nucleiBindingBuffer[2 * j + 1] = new Vector4(data.position.x, data.position.y, data.position.z, 1.0f);
            }
        }
    }

    void Render()
    {
        // Cleared each frame so only this frame's two draws are recorded.
        _buffer.Clear();

        Matrix4x4 localToWorld = transform.localToWorldMatrix;

        // The eased star scale drives both materials' _scale and the ripple radius.
        var e = Easing.easeWithType(EasingType.EaseOutSine, _starScale);
        _sphereMaterial.SetFloat("_starSize", 0.875f * _starSize);
        _sphereMaterial.SetVector("_center", _centroid);
        _sphereMaterial.SetFloat("_scale", e);
        _sphereMaterial.SetFloat("_alpha", 1.0f);

        _sphereMaterial.SetVectorArray("cpuBuffer", _nucleiBindingBuffer);

        int singleGroupParticleCount = (_quarkCount + _atomCount);
        var totalParticleCount = singleGroupParticleCount * _particleGroupCount;

        // Pass 2 of the sphere material draws 6 vertices (two triangles) per instance, with one
        // instance per particle.
        _buffer.DrawProcedural(localToWorld, _sphereMaterial, 2, MeshTopology.Triangles, 6, totalParticleCount);

        var neutronShellBlend = Easing.easeWithType(EasingType.EaseInSine, _shellBlendNeutron);
        var protonShellBlend = Easing.easeWithType(EasingType.EaseInSine, _shellBlendProton);

        if (_animation.isPlaying)
        {
            if (!_test)
            {
                // The radius grows from 0.15 at e=0 to 0.325 at e=1.
                _ripple.radius0 = 0.15f + 0.175f * e;
                _ripple.radius1 = 0.15f + 0.175f * e;

                _ripple.SetIntensity(protonShellBlend, neutronShellBlend);
            }

            _protonLabel.UpdatePosition(_quarkData[3].position, 1.0f);
            _neutronLabel.UpdatePosition(_quarkData[7].position, 1.0f);

            // Labels reach full opacity when the eased blend hits one third; a blend of 0.1 gives
            // 0.3.
            _protonLabel.SetTransparency(Mathf.Clamp01(3.0f * protonShellBlend));
            _neutronLabel.SetTransparency(Mathf.Clamp01(3.0f * neutronShellBlend));
        }

        _crossFadeMaterial.SetFloat("_starSize", kParticleSize * _starSize);
        _crossFadeMaterial.SetVector("_center", _centroid);
        _crossFadeMaterial.SetFloat("_scale", e);

        _crossFadeMaterial.SetFloatArray("_shellBlend",new float[] { protonShellBlend, neutronShellBlend});
        _crossFadeMaterial.SetVectorArray("cpuBuffer", _nucleiBindingBuffer);

        // Pass 1 draws one instance per three particles using integer division, so 20 particles
        // give 6 instances.
        _buffer.DrawProcedural(localToWorld, _crossFadeMaterial, 1, MeshTopology.Triangles, 6, totalParticleCount / 3);
    }
}
