/*
 * Animates a heavier and a lighter atom forming from their particles, drawn procedurally into a
 * command buffer on the device camera. Awake lays out eight particle slots (0–5 for the atom at
 * index 0, 6–7 for the atom at index 1), packs them into Vector4 arrays and loads the materials.
 * OnInteract plays the AtomForming animation. Each LateUpdate has ProcessNuclie read the Range
 * fields under the Animation header, move the slots and repack the arrays, and then Render
 * re-records the draws. Once the animation has stopped after OnInteract, the component disables
 * itself and calls the stored callback once.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System;

public sealed class InteractionAtom : BaseInteraction
{
    #region Constants
    /// <summary>
    /// The atom at an even index gets 6 slots and the other gets 2, which makes eight in all.
    /// _centroids needs at least kAtomCount entries, because Awake indexes it once per atom.
    /// </summary>
    private const int kHeliumParticleCount = 6;
    private const int kHydrogenParticleCount = 2;
    private const int kAtomCount = 2;
    private const float kStarScale = 0f;
    private const float kStarSize = 3f;
    private const float kParticleScale = 1.5f;
    #endregion

    #region Structures
    /// <summary>
    /// Only used in Awake to build _particleBuffer, which holds two Vector4 per atom: the position
    /// with active in w, then the axis.
    /// </summary>
    private struct Particle {
        public float active;
        public Vector3 position;
        public Vector4 axis;
    }
    /// <summary>
    /// Each slot is packed into two Vector4 in _nucleiBindingBuffer: first (type, 0.1 × size,
    /// alpha, 1), then (position, 1).
    /// </summary>
    private struct Quark
    {
        public float type;
        public float size;
        public float alpha;
        public Vector3 position;
    }
    #endregion

    #region Config
    [Header("Config")]
    [SerializeField]
    private float _ringDistance = 0.41f;
    [SerializeField, Range(0, 1)]
    private float _particleFade = 1;
    #endregion

    #region Resources
    [Header("Resources")]
    [SerializeField]
    private Material _sphereMaterial;
    [SerializeField]
    private Material _atomMaterial;
    [SerializeField]
    private Material _photonMaterial;
    [SerializeField]
    private Transform[] _centroids;
    [SerializeField]
    private Transform[] _positions;
    #endregion

    #region Dynamic control
    [Header("Animation")]
    [SerializeField, Range(0, 1)]
    private float _ARFade;
    [SerializeField, Range(0, 1)]
    private float _nuclieFuse;
    [SerializeField, Range(0, 1)]
    private float _electronFuse;
    [SerializeField, Range(0, 1)]
    private float _electronFade;
    [SerializeField]
    private float _photonTime;
    #endregion

    #region States
    private Animation _animation;
    private Action _onComplete = null;
    private CommandBuffer _buffer;
    private Vector4[] _nucleiBindingBuffer;
    private Vector4[] _particleBuffer;
    private Vector4[] _atomPositions;
    private float[] _atomRotations;
    private Quark[] _quarkData;
    /// <summary>
    /// The start positions never change after Awake and are the origin of every Lerp. The rotation
    /// positions are the moving targets that InitNuclei and ProcessNuclie update.
    /// </summary>
    private Vector3[] _quarkStartPositions;
    private Vector3[] _quarkRotationPositions;
    private Vector3 _centroid;
    private int _sphereVertCount;
    private RippleOverlay _ripple;
    /// <summary>
    /// Latches: once set to true it is never cleared.
    /// </summary>
    private bool _hasAtomFormed;
    private LabelHelper _hydrogenLabel;
    private LabelHelper _heliumLabel;
    #endregion

    #region Native implementations

    protected override void Awake()
    {
        base.Awake();

        _animation = GetComponent<Animation>();
        _buffer = new CommandBuffer();
        _buffer.name = typeof(InteractionAtom).Name;
        // The buffer runs on the device camera before opaque image effects, and OnDestroy removes
        // it from that same event.
        _camera.AddCommandBuffer(CameraEvent.BeforeImageEffectsOpaque, _buffer);
        // These loads replace whatever materials were assigned in the inspector. Only the atom
        // material is a new instance, and it is the one OnDestroy destroys; properties set on the
        // other two change the loaded shared assets.
        _sphereMaterial = Resources.Load<Material>("Material/FoundationParticleAndroid");
        _atomMaterial = new Material(Resources.Load<Material>("MaterialAndroid/ElectronMeshAndroid"));
        _photonMaterial = Resources.Load<Material>("Material/ParticleAndroid");

        // A random point within 0.5 units of the main camera. It is passed as _center to all three
        // materials.
        _centroid =
            Camera.main.transform.position
            + 0.5f * UnityEngine.Random.insideUnitSphere;

        _hasAtomFormed = false;

        var up = Camera.main.transform.up;
        var right = Camera.main.transform.right;

        // Spreads the centroids symmetrically along a random direction in the camera's screen
        // plane. The factor 2(i − 0.5) is −1 for i = 0 and +1 for i = 1, and √1.5 ≈ 1.22, so a
        // centroid 0.1 from its parent ends up about 0.122 away on its own side. Only the old
        // distance is kept.
        var environmentAngle = 2 * Mathf.PI * UnityEngine.Random.value;
        var environmentDirection = Vector3.Normalize(Mathf.Cos(environmentAngle) * right + Mathf.Sin(environmentAngle) * up);
        for (var i = 0; i < _centroids.Length; ++i)
        {
            var distance = _centroids[i].localPosition.magnitude;
            _centroids[i].localPosition = Mathf.Sqrt(kParticleScale) * 2f * (i - .5f) * distance * environmentDirection;
        }
        
        var cameraTransform = Camera.main.transform;
        // Flattening the forward vector keeps the icon at _ringDistance straight ahead in the
        // horizontal plane, 0.04 below the camera, whatever the pitch.
        var direction = Vector3.Normalize(new Vector3(cameraTransform.forward.x, 0, cameraTransform.forward.z));
        _icon.transform.position = cameraTransform.position + direction * _ringDistance + new Vector3(0, -.04f, 0);

        var quarkCount = kHeliumParticleCount + kHydrogenParticleCount;
        _atomPositions = new Vector4[kAtomCount];
        _atomRotations = new float[kAtomCount];
        _quarkData = new Quark[quarkCount];
        _quarkStartPositions = new Vector3[quarkCount];
        _quarkRotationPositions = new Vector3[quarkCount];
        _nucleiBindingBuffer = new Vector4[kAtomCount * quarkCount];

        // The cursor carries across both atoms. For atom 0, endIndex is 6 and the threshold 5, so
        // slots 0 and 1 (6−0 and 6−1 are ≥ 5) are electrons and slots 2–5 are nucleus particles
        // whose type alternates 3, 4 by slot parity. For atom 1, endIndex is 8 and the threshold
        // 2, so slot 6 is an electron and slot 7 a nucleus particle of type 3.
        var cursor = 0; // used for storing atompositions in nucleibuffer
        for (var i = 0; i < kAtomCount; i++)
        {
            var heavierAtom = (i % 2 == 0);
            var particleCount = heavierAtom ? kHeliumParticleCount : kHydrogenParticleCount;
            var endIndex = cursor + particleCount;
            var quarkThreshold = heavierAtom ? particleCount - 1 : particleCount;

            for (; cursor < endIndex; ++cursor)
            {
                var electron = endIndex - cursor >= quarkThreshold;
                var quark = new Quark();
                // _positions is reused cyclically if it has fewer than eight entries, and it must
                // not be empty.
                quark.position = _positions[cursor % _positions.Length].position;
                quark.type = electron ? 0 : 3 + (heavierAtom ? cursor % 2 : 0);
                quark.size = electron ? 0.005f : 0.0145f;
                quark.alpha = 1;
                _quarkData[cursor] = quark;
                _quarkStartPositions[cursor] = quark.position;
                _quarkRotationPositions[cursor] = quark.position;
            }

            _atomPositions[i] = _centroids[i].position;
            _atomRotations[i] = UnityEngine.Random.value * Mathf.PI * 2;
        }

        for (var i = 0; i < _quarkData.Length; ++i)
        {
            var quark = _quarkData[i];
            // The first packing; InitNuclei and ProcessNuclie repeat this same layout after moving
            // the slots.
            _nucleiBindingBuffer[2 * i] = new Vector4(quark.type, 0.1f * quark.size, quark.alpha, 1f);
            _nucleiBindingBuffer[2 * i + 1] = new Vector4(quark.position.x, quark.position.y, quark.position.z, 1f);
        }

        var particles = new Particle[kAtomCount];
        cursor = 0;
        for (; cursor < kAtomCount; ++cursor)
        {
            var axis = UnityEngine.Random.onUnitSphere;
            var particle = new Particle
            {
                position = _atomPositions[cursor],
                active = 1,
                axis = new Vector4(axis.x, axis.y, axis.z, 1)
            };
            particles[cursor] = particle;
        }
        _particleBuffer = new Vector4[kAtomCount * 2];
        for (var i = 0; i < particles.Length; ++i)
        {
            var particle = particles[i];
            _particleBuffer[2 * i] = new Vector4(particle.position.x, particle.position.y, particle.position.z, particle.active);
            _particleBuffer[2 * i + 1] = particle.axis;
        }

        // Used in Render as the per-instance vertex count of the atom draw, which reads the baked
        // sphere texture set below.
        _sphereVertCount = 216;
        _atomMaterial.SetTexture("_sphereBuffer", ComputeRenderHelper.getBakedSphere());

        // dynamic parameters
        _photonMaterial.SetFloat("_scale", 22);
        _sphereMaterial.SetFloat("_overlay", 0);
        _atomMaterial.SetFloat("_scale", 22);
        _atomMaterial.SetVector("_center", _centroid);
        _atomMaterial.SetFloat("_starSize", 2.295f);

        // Relies on every array filled above and on the centroids already moved.
        InitNuclei();

        if(!_test) {
            Singleton<SoundController>.Instance.DimAllSoundEffectWithTime(10f);
            // Index 1 is the two-slot atom and index 0 the six-slot atom, matching the sound
            // names.
            Singleton<SoundController>.Instance.PlaySoundAtPosition("hydrogen_interaction_wait", getWorldPosition(_atomPositions[1]), 0f);
            Singleton<SoundController>.Instance.PlaySoundAtPosition("helium_interaction_wait", getWorldPosition(_atomPositions[0]), 0f);
        }
    }

    /// <summary>
    /// Does not call the base method; instead it sets _paused itself and holds the clip at its
    /// current time by setting its speed to 0. Render keeps running while paused.
    /// </summary>
    public override void Pause()
    {
        _paused = true;
        if (_ripple != null) _ripple.Pause();
        _animation["AtomForming"].speed = 0.0f;
    }

    public override void Resume()
    {
        _paused = false;
        if (_ripple != null) _ripple.Resume();
        _animation["AtomForming"].speed = 1.0f;
    }

    private void OnDestroy() {
        if(!_test) {
            SoundController sc = Singleton<SoundController>.Instance;
            sc.FadeoutSoundEffect("hydrogen_interaction_anim", 0.5f);
            sc.FadeoutSoundEffect("helium_interaction_anim", 0.5f);
        }

        // The null check covers a camera already destroyed; the buffer is released either way.
        if (_camera != null) _camera.RemoveCommandBuffer(CameraEvent.BeforeImageEffectsOpaque, _buffer);
        _buffer.Release();
        _buffer = null;
        Destroy(_atomMaterial);
    }

    /// <summary>
    /// In test mode _ripple stays null, and each later use of it is guarded either by the same
    /// _test check or by a null check.
    /// </summary>
    public override void OnInteract(Action onComplete)
    {
        var length = _animation.clip.length;

        if(!_test) _ripple = TriggerRippleOverlay(_atomPositions[0], _atomPositions[1], length);

        _hydrogenLabel = Singleton<LabelFactory>.Instance.CreateLabel("TapInteractionHydrogen", OffsetMode.TopRight);
        _heliumLabel = Singleton<LabelFactory>.Instance.CreateLabel("TapInteractionHeliumAtom", OffsetMode.TopRight);
   
        var energyColor = .4f * _atomMaterial.color;
        if(!_test) _ripple.SetShellColor(energyColor, energyColor);

        _onComplete = onComplete;
        _animation.Play();
        // Play starts at time zero, so the time is moved afterwards. The wait before the callback
        // therefore lasts about the clip length minus two seconds, while the ripple and the
        // dimming are given the full length.
        _animation["AtomForming"].time = 2;  // skip the first two seconds

        if(!_test) {
            SoundController sc = Singleton<SoundController>.Instance;
            sc.FadeoutSoundEffect("atom_music_prev", 3f);
            sc.playSound("atom_music_after");
            sc.FadeInSoundEffect("atom_music_after", 3f);
            sc.DimAllSoundEffectWithTime(length - 3f);
            sc.FadeoutSoundEffect("hydrogen_interaction_wait", 0.5f);
            sc.FadeoutSoundEffect("helium_interaction_wait", 0.5f);

            sc.PlaySoundAtPosition("hydrogen_interaction_anim", getWorldPosition(_atomPositions[1]), 0f);
            sc.PlaySoundAtPosition("helium_interaction_anim", getWorldPosition(_atomPositions[0]), 0f);
        }

        EventManager.TriggerEvent("HideInstructionsUI", string.Empty, null);
    }

    protected override void LateUpdate()
    {
        // Runs first, so the device camera matches the main camera before the draws are recorded.
        base.LateUpdate();

        if (!_paused)
        {
            ProcessNuclie();

            // Both conditions are needed, so nothing fires before OnInteract stores a callback.
            // Disabling the component stops further LateUpdate calls, so the callback runs once
            // and Render no longer re-records the buffer.
            if (!_animation.isPlaying && _onComplete != null)
            {
                enabled = false;
                _onComplete();
            }
        }

        Render();
    }
    #endregion

    #region Psuedo functions

    /// <summary>
    /// Used to initialize nuclie quark position
    /// </summary>
    private void InitNuclei() {
        // Builds the first-frame layout from the serialized fuse and fade values, walking the
        // slots the same way as Awake.
        var cursor = 0; // used for storing atompositions in quarkbuffer
        var formAmount = 1f;
        for (var n = 0; n < kAtomCount; n++)
        {
            var heavierAtom = (n % 2 == 0);
            var particleCount = heavierAtom ? kHeliumParticleCount : kHydrogenParticleCount;
            var endIndex = cursor + particleCount;
            var quarkThreshold = heavierAtom ? particleCount - 1 : particleCount;

            for (; cursor < endIndex; ++cursor) {
                var electron = endIndex - cursor >= quarkThreshold;
                if (electron)
                { // electron
                    _quarkData[cursor].alpha = _electronFade;
                    _quarkData[cursor].position = Vector3.Lerp(_quarkStartPositions[cursor], _atomPositions[n], _electronFuse);

                }
                else
                { // quarks
                    var quarkPosition = _quarkRotationPositions[cursor];
                    var quarkOffset = (quarkPosition - (Vector3)_atomPositions[n]);

                    var quarkDirection = Vector3.Normalize(quarkOffset);
                    var randomVariation = 0.5f;
                    var startRadius = 0.15f;
                    // Slot 2 gives 1 + 0.15 × (−7)/3 = 0.65, slot 5 gives 0.8 and slot 7 gives
                    // 0.9.
                    var randomPull = 1 + startRadius * (cursor - 9) / 3f;
                    
                    // A fixed nudge, not a random one: half the cross product with a fixed
                    // diagonal, minus the outward direction, so the particle moves slightly inward
                    // and sideways by 0.0003 × pull.
                    var additionalRandomness = randomVariation * Vector3.Cross(quarkDirection, new Vector3(.707f, 0, -.707f)) - quarkDirection;
                    quarkPosition = quarkPosition + 0.0003f * randomPull * additionalRandomness;
                    var currentDistance = Vector3.Distance(quarkPosition, _atomPositions[n]);
                    // The target sits 0.02–0.03 from the atom centre along the original outward
                    // direction, and the stored position moves 60% of the way to it. For example,
                    // a particle 0.1 out gets a pushBack of 0.03 and lands about 0.4 × 0.1 + 0.6 ×
                    // 0.03 = 0.058 out.
                    var pushBack = Mathf.Clamp(currentDistance, 0.02f, 0.03f) * quarkDirection;
                    _quarkRotationPositions[cursor] = Vector3.Lerp(quarkPosition, (Vector3)_atomPositions[n] + pushBack, 0.6f);
                    // With formAmount at 1 the Lerp returns the rotation position itself, so the
                    // start position has no effect here.
                    _quarkData[cursor].position = Vector3.Lerp(_quarkStartPositions[cursor], _quarkRotationPositions[cursor], formAmount);
                }
            }
        }

        for (var n = 0; n < _quarkData.Length; ++n)
        {
            var quark = _quarkData[n];
            _nucleiBindingBuffer[2 * n] = new Vector4(quark.type, 0.1f * quark.size, quark.alpha, 1f);
            _nucleiBindingBuffer[2 * n + 1] = new Vector4(quark.position.x, quark.position.y, quark.position.z, 1f);
        }
    }

    private void ProcessNuclie()
    {
        var cursor = 0; // used for storing atompositions in quarkbuffer
        var formAmount = 1f;
        // Becomes true when the fade field passes 0.99 and then stays true for the rest of the
        // animation.
        if (!_hasAtomFormed)
        {
            _hasAtomFormed = _ARFade > .99f;
        }
            
        var cameraTransform = _followCamera.transform;
        var up = cameraTransform.up;
        var right = cameraTransform.right;

        for (var n = 0; n < kAtomCount; n++)
        {
            var heavierAtom = (n % 2 == 0);
            var particleCount = heavierAtom ? kHeliumParticleCount : kHydrogenParticleCount;
            var endIndex = cursor + particleCount;
            var quarkThreshold = heavierAtom ? particleCount - 1 : particleCount;
            // Advances 0.13π ≈ 0.41 rad per second regardless of frame rate, which is one full
            // turn in about 15.4 s.
            var angle = _atomRotations[n] + Mathf.PI * Time.deltaTime * 0.13f;
            _atomRotations[n] = angle;

            for (; cursor < endIndex; ++cursor)
            {
                var electron = endIndex - cursor >= quarkThreshold;
                if (electron)
                { // electron
                    // Staggers the atoms. Atom 0 fuses while the field goes from 0 to 0.4 and atom
                    // 1 while it goes from 0.6 to 1.0. At _electronFuse = 0.2, atom 0 has raw
                    // progress 0.5, eased by EaseOutQuad, and atom 1 has 0. Alpha follows the same
                    // ramp from _electronFade.
                    var delay = n * 0.6f;
                    var duration = 0.4f;
                    var fuse = Easing.easeWithType(EasingType.EaseOutQuad, Mathf.Clamp01((_electronFuse - delay) / duration));
                    _quarkData[cursor].alpha = Easing.easeWithType(EasingType.EaseOutQuad, Mathf.Clamp01((_electronFade - delay) / duration));
                    _quarkData[cursor].position = Vector3.Lerp(_quarkStartPositions[cursor], _atomPositions[n], fuse);

                }
                else
                { // quarks
                    Vector3 center = _atomPositions[n];
                    // Slots 2–5 give cursor % 4 = 2, 3, 0, 1, so the four particles of atom 0 sit
                    // a quarter turn apart on a circle of radius 0.0195 in the camera's right/up
                    // plane. Slot 7 of atom 1 takes offset 3.
                    var theta = angle + Mathf.PI / 2f * (cursor % 4);
                    var direction = Vector3.Normalize(Mathf.Cos(theta) * right + Mathf.Sin(theta) * up);
                    var previousPosition = _quarkRotationPositions[cursor]; // here we just recycle this variable
                    // Closes 10% of the gap each frame, so the speed depends on frame rate: after
                    // 22 frames about 90% of a gap is gone (0.9^22 ≈ 0.098).
                    _quarkRotationPositions[cursor] = Vector3.Lerp(previousPosition, center + 0.0195f * direction, 0.1f);
                    _quarkData[cursor].position = Vector3.Lerp(_quarkStartPositions[cursor], _quarkRotationPositions[cursor], formAmount);
                }
            }
        }

        for (var n = 0; n < _quarkData.Length; ++n)
        {
            var quark = _quarkData[n];
            _nucleiBindingBuffer[2 * n] = new Vector4(quark.type, 0.1f * quark.size, quark.alpha, 1f);
            _nucleiBindingBuffer[2 * n + 1] = new Vector4(quark.position.x, quark.position.y, quark.position.z, 1f);
        }
    }

    private void Render()
    {
        // The buffer is cleared and fully re-recorded on every call, and the material values are
        // set before each draw that reads them.
        _buffer.Clear();
        var localToWorld = transform.localToWorldMatrix;
        _sphereMaterial.SetFloat("_starSize", 2.25f);
        _sphereMaterial.SetVector("_center", _centroid);
        _sphereMaterial.SetFloat("_scale", 0);
        _sphereMaterial.SetFloat("_alpha", _particleFade);
        _sphereMaterial.SetVectorArray("cpuBuffer", _nucleiBindingBuffer);

        // Six vertices, which is two triangles, per instance and one instance per slot: eight in
        // all, drawn with pass 2 from the packed nuclei array.
        _buffer.DrawProcedural(localToWorld, _sphereMaterial, 2, MeshTopology.Triangles, 6, kHeliumParticleCount + kHydrogenParticleCount); // render nuclie

        _atomMaterial.SetVectorArray("_position", _atomPositions);
        _atomMaterial.SetFloat("_atomFade", _ARFade);
        _atomMaterial.SetFloat("_atomFormed", _hasAtomFormed ? 1 : 0);

        if (_animation.isPlaying)
        {
            // start ramps over fade 0–0.4 and stop over 0.6–1.0. At a fade of 0.8, start is 1 and
            // stop is 0.5, giving ripple radii 0.225 and 0.1625.
            var start = Mathf.Clamp01(_ARFade / 0.4f);
            var stop = Mathf.Clamp01((_ARFade - 0.6f) / 0.4f);

            if(!_test) {
                _ripple.radius0 = 0.1f + 0.125f * start;
                _ripple.radius1 = 0.1f + 0.125f * stop;
                _ripple.SetIntensity(start, stop);
            }

            // The labels are created in OnInteract.
            _hydrogenLabel.UpdatePosition(_atomPositions[1], 1f);
            _heliumLabel.UpdatePosition(_atomPositions[0], 1f);

            // The factor of 2 makes each label fully opaque halfway through its ramp: at a fade of
            // 0.2 for atom 0's label and at 0.8 for atom 1's.
            _hydrogenLabel.SetTransparency(Mathf.Clamp01(2 * stop));
            _heliumLabel.SetTransparency(Mathf.Clamp01(2 * start));
         }

        // Pass 3, drawn with _sphereVertCount vertices per atom and kAtomCount instances.
        _buffer.DrawProcedural(localToWorld, _atomMaterial, 3, MeshTopology.Triangles, _sphereVertCount, kAtomCount);
  
        _photonMaterial.SetVector("_center", _centroid);
        _photonMaterial.SetInt("_count", kAtomCount);
        _photonMaterial.SetFloat("_gluonTime", _photonTime);
        _photonMaterial.SetFloat("_starSize", kStarSize);
        _photonMaterial.SetFloat("_alpha", _particleFade);
        _photonMaterial.SetFloat("_gluonHeight", 1.44f);
        _photonMaterial.SetFloat("_gluonAlpha", 1);
        _photonMaterial.SetVectorArray("nucleiBuffer", _particleBuffer);
        // Pass 5, with six vertices for each of the two atoms, reading _particleBuffer packed in
        // Awake.
        _buffer.DrawProcedural(localToWorld, _photonMaterial, 5, MeshTopology.Triangles, 6, kAtomCount);

    }
    #endregion
}
