using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// This class manages all logis for the solar system
/// </summary>
public class SolarSystem : Actor
{
    #region Fields

    /// <summary>
    /// Contains pre-determined states for SolarSystem
    /// </summary>
    protected enum Status
    {
        /// <summary>
        /// Hidden is the start state; Update's last branch spins the system while in it.
        /// </summary>
        Hidden,
        FormPlanets,
        ZoomToEarth,
        FocusOnEarth,
        ZoomOutSystem
    }

    /// <summary>
    /// Prefab of the pin
    /// </summary>
    public GameObject pinPrefab;

    /// <summary>
    /// Transform of Earth
    /// </summary>
    protected Transform mEarth;

    /// <summary>
    /// Cached target position of SolarSystem
    /// </summary>
    protected Vector3 mTargetPosition;

    /// <summary>
    /// Initial local position of Earth
    /// </summary>
    protected Vector3 mEarthInitPos;

    /// <summary>
    /// Cached target scale of SolarSystem when finished zooming
    /// </summary>
    protected Vector3 mTargetScale;

    /// <summary>
    /// Cached centre position of SolarSystem
    /// </summary>
    protected Vector3 mInitPos;

    /// <summary>
    /// Cached zoom direction of SolarSystem
    /// </summary>
    protected Vector3 mZoomDirection;

    /// <summary>
    /// Cached scale of SolarSystem when SolarSystem released
    /// </summary>
    protected Vector3 mInitScale;

    /// <summary>
    /// Cached rotation of SolarSystem, which is used for lerping back to when no actions are to be taken.
    /// </summary>
    protected Quaternion mRotation;

    /// <summary>
    /// Rotation of the pin on Earth
    /// </summary>
    protected Quaternion mPinRotation;

    /// <summary>
    /// Longtitude of the pin on Earth
    /// </summary>
    protected float mLongtitude;

    /// <summary>
    /// Latitude of the pin on Earth
    /// </summary>
    protected float mLatitude;

    /// <summary>
    /// Storing elapsed scene preview time in seconds
    /// </summary>
    protected float mTime;

    /// <summary>
    /// Rotational speed of the system
    /// </summary>
    protected float mRotationSpeed = 64f;

    /// <summary>
    /// Dist of the group of spheres
    /// </summary>
    protected readonly float sphereDist = 0.7f;

    /// <summary>
    /// Radius of individual sphere
    /// </summary>
    protected readonly float sphereRadius = 1.2f;

    /// <summary>
    /// Wheater the jump scene is triggered whole generated position, which is used for testing
    /// </summary>
    protected bool mNeedJump = false;

    /// <summary>
    /// Tip for people to give feedback
    /// </summary>
    protected Transform mPin;

    /// <summary>
    /// Cached timeline event data, which is used for waitting for tap logic. 
    /// </summary>
    protected TimeLineEventData eventData;

    /// <summary>
    /// Time taken to run zoom out action
    /// </summary>
    protected float mZoomDuration;

    /// <summary>
    /// Cached FOV value
    /// </summary>
    protected float mFieldView;

    /// <summary>
    /// Incline angles of the entire system (to the degree)
    /// </summary>
    protected readonly float incliningAngle = 23.5f;

    /// <summary>
    /// Second generation star of the system
    /// </summary>
    protected SecondGenStar mSun;

    /// <summary>
    /// Current status of the SolarSystem
    /// </summary>
    protected Status mStatus = Status.Hidden;

    #endregion

    #region Monobehaviour Functions

    /// <summary>
    /// Executed when this gameobject is instantiated
    /// </summary>
    void Start()
    {
        mEarth = transform.Find("Earth");
        // Zoom target is ten times the starting scale; JumpToPin replaces it.
        mTargetScale = 10 * transform.localScale;
        mInitScale = transform.localScale;
        mSun = ActorPool.FindActor<SecondGenStar>() as SecondGenStar;
    }

    #endregion

    #region Private Functions

    private string GetIP()
    {
        string strHostName = System.Net.Dns.GetHostName();
        System.Net.IPHostEntry ipEntry = System.Net.Dns.GetHostEntry(strHostName);
        System.Net.IPAddress[] addr = ipEntry.AddressList;

        return addr[addr.Length - 1].ToString();
    }

    /// <summary>
    /// Create a Gameobject to identify position on Earth by given latitude and longtitude
    /// </summary>
    /// <param name="latitude">Latitude of the position on Earth</param>
    /// <param name="longtitude">Longtitude of the position on Earth</param>
    private void generatePositionPin(float latitude, float longtitude)
    {
        // Unit-sphere point: latitude 0, longitude 0 gives (0, 0, -1); latitude 0, longitude 90
        // gives (-1, 0, 0); latitude 90 gives (0, 1, 0).
        float latitudeRadian = Mathf.Deg2Rad * latitude;
        float longtitudeRadian = Mathf.Deg2Rad * longtitude;

        float cosLatitude = Mathf.Cos(latitudeRadian);
        float localY = Mathf.Sin(latitudeRadian);

        float localX = -Mathf.Sin(longtitudeRadian) * cosLatitude;
        float localZ = -Mathf.Cos(longtitudeRadian) * cosLatitude;
        Vector3 localPosition = new Vector3(localX, localY, localZ);

        // localPosition is set after parenting, so the point is taken in Earth space.
        GameObject pin = Instantiate(pinPrefab, Vector3.zero, Quaternion.identity);

        // Check if Earth exists
        if (mEarth == null)
        {
            // This can run before Start has cached the Earth.
            mEarth = transform.Find("Earth");
        }

        mPin = pin.transform;
        mPin.parent = mEarth.transform;
        mPin.localPosition = localPosition;
        mPin.localScale = 0.6f * Vector3.one;

        // Global longtitude and latitude (there is no rotation yet)
        mLongtitude = longtitude;
        mLatitude = latitude;

        // sign is -1 for any longitude above -90 and +1 only at -90 or below. Above 45 degrees of
        // latitude the tilt is around x, otherwise around z. Default pin: sign -1, x = -46.2044, y
        // = 186.1432, z = 0.
        float sign = ((mLongtitude > 0) || Mathf.Abs(mLongtitude) < 90) ? -1 : 1;
        bool closer2Pole = Mathf.Abs(mLatitude) > 45;
        float xRot = closer2Pole ? sign * mLatitude : 0;
        float yRot = 180f - mLongtitude;
        float zRot = closer2Pole ? 0 : -sign * mLatitude;
        mPinRotation = Quaternion.Euler(xRot, yRot, zRot);

        // store pin rotation for animation
        PinHelper pinHelper = mEarth.GetComponent<PinHelper>();
        pinHelper.SetLatLong(latitudeRadian, longtitudeRadian, mPinRotation);

        // Start playing demonstration scene immediately if jump functionality enabled.
        if (mNeedJump)
        {
            // In the jump path the turn starts now; otherwise FocusOnPin enables the helper.
            pinHelper.enabled = true;
        }
    }

    private void spawnPinAtDefaultPosition()
    {
        // Default latitude and longtitude
        generatePositionPin(46.2044f, -6.1432f);

        if (mNeedJump)
        {
            mStatus = Status.FocusOnEarth;
        }
    }

    private void HandlePermissions(bool serviceAllowed)
    {
        // Unsubscribed first so an answer is handled only once.
        AllowLocationPlugin.OnLocationPermissionFinished -= HandlePermissions;
        if (!serviceAllowed)
        {
            Debug.Log("not allowed");
            spawnPinAtDefaultPosition();
        }
        else
        {
            StartCoroutine(GeneratePin());
        }
    }

    /// <summary>
    /// Generate a pin relevant to current geolocation
    /// </summary>
    /// <returns>Iteration control</returns>
    private IEnumerator GeneratePin()
    {
        // First, check if user has location service enabled
        Input.location.Start(500, 500);

        // Wait until service initializes
        int maxWait = 10;
        // Polls once a second, for at most 10 seconds.
        while (Input.location.status == LocationServiceStatus.Initializing && maxWait > 0)
        {
            yield return new WaitForSeconds(1);
            maxWait--;
        }

        // Service didn't initialize in 10 seconds
        if (maxWait < 1)
        {
            // Reached only after ten full waits, whatever the status is by then.
            Input.location.Stop();
            spawnPinAtDefaultPosition();
            yield break;
        }

        // Connection has failed
        if (Input.location.status != LocationServiceStatus.Running)
        {
            spawnPinAtDefaultPosition();
            yield break;
        }
        else
        {
            // Longitude is negated to match the pin's convention.
            generatePositionPin(Input.location.lastData.latitude, -Input.location.lastData.longitude);

            if (mNeedJump)
            {
                mStatus = Status.FocusOnEarth;
            }

            Input.location.Stop();
        }
    }

    /// <summary>
    /// Acquire iOS lat and long
    /// </summary>
    /// <returns>Iterator control</returns>
    private IEnumerator GetGeo()
    {
        var plugin = AllowLocationPlugin.Instance;
        // Permission already held: go straight to location. Otherwise subscribe before asking so
        // an answer given during the ask is not missed.
        if (plugin.HasLocationPermissions())
        {
            StartCoroutine(GeneratePin());
        }
        else
        {
            AllowLocationPlugin.OnLocationPermissionFinished += HandlePermissions;
            plugin.AskLocationPermissions();
        }

        yield break;
    }

    /// <summary>
    /// Bind Events for Timeline
    /// </summary>
    private void OnEnable()
    {
        bindDefaultEvents();

        // Each handler here must also be removed in OnDisable, or a disabled system keeps
        // receiving timeline events.
        EventManager.StartListening("DestroySolarSystem", DestroySolarSystem);
        EventManager.StartListening("ZoomToEarth", ZoomToEarth);
        EventManager.StartListening("DisableOtherPlanets", DisableOtherPlanets);
        EventManager.StartListening("CrossFadePlanets", CrossFadePlanets);
        EventManager.StartListening("FocusOnPin", FocusOnPin);
        EventManager.StartListening("JumpToPin", JumpToPin);
        EventManager.StartListening("JumpAfterProto", JumpAfterProto);
        EventManager.StartListening("WaitForTap", WaitForTap);
        EventManager.StartListening("RequestLocation", RequestLocation);
        EventManager.StartListening("ZoomSolarSystem", ZoomSolarSystem);
        EventManager.StartListening("FadeOutOtherPlanets", FadeOutOtherPlanets);
        EventManager.StartListening("HideEarthSpinUI", HideEarthSpinUI);
        EventManager.StartListening("SwitchToModernSound", SwitchToModernSound);
        EventManager.StartListening("DisablePinSwipe", DisablePinSwipe);
    }

    /// <summary>
    /// Unbind Events for Timeline
    /// </summary>
    private void OnDisable()
    {
        unbindDefaultEvents();

        EventManager.StopListening("DestroySolarSystem", DestroySolarSystem);
        EventManager.StopListening("ZoomToEarth", ZoomToEarth);
        EventManager.StopListening("DisableOtherPlanets", DisableOtherPlanets);
        EventManager.StopListening("CrossFadePlanets", CrossFadePlanets);
        EventManager.StopListening("FocusOnPin", FocusOnPin);
        EventManager.StopListening("JumpToPin", JumpToPin);
        EventManager.StopListening("JumpAfterProto", JumpAfterProto);
        EventManager.StopListening("WaitForTap", WaitForTap);
        EventManager.StopListening("RequestLocation", RequestLocation);
        EventManager.StopListening("ZoomSolarSystem", ZoomSolarSystem);
        EventManager.StopListening("FadeOutOtherPlanets", FadeOutOtherPlanets);
        EventManager.StopListening("HideEarthSpinUI", HideEarthSpinUI);
        EventManager.StopListening("SwitchToModernSound", SwitchToModernSound);
        EventManager.StopListening("DisablePinSwipe", DisablePinSwipe);
    }

    /// <summary>
    /// Stop waiting for a pending location permission answer
    /// </summary>
    private void OnDestroy()
    {
        // A pending permission answer would otherwise call into a destroyed object.
        AllowLocationPlugin.OnLocationPermissionFinished -= HandlePermissions;
    }

    /// <summary>
    /// Peform spherical lerping between two vectors
    /// </summary>
    /// <param name="a">Start vector</param>
    /// <param name="b">End vector</param>
    /// <param name="fact">Actual lerping factor</param>
    /// <returns>Interpolated vector</returns>
    private Vector3 slerp(Vector3 a, Vector3 b, float fact)
    {
        // a and b must be unit vectors; a dot product rounded above 1 makes Acos return NaN.
        // Parallel inputs fall back to a straight lerp.
        float dotProd = Vector3.Dot(a, b);
        float theta = Mathf.Acos(dotProd);
        float div = Mathf.Sin(theta);
        if (div == 0)
        {
            return a + (b - a) * fact;
        }

        float p1 = Mathf.Sin((1.0f - fact) * theta) / div;
        float p2 = Mathf.Sin(fact * theta) / div;

        return a * p1 + b * p2;
    }

    /// <summary>
    /// Compute curved lerping target
    /// </summary>
    /// <param name="dt">Current lerping parameter</param>
    /// <returns>Z direction of the camera</returns>
    private Vector3 getLerpTarget(float dt)
    {
        var camTransform = Camera.main.transform;
        // The target is 0.6 units ahead of the camera on the horizontal plane; the system is moved
        // so the Earth reaches it.
        Vector3 newCamForward = Vector3.Normalize(new Vector3(camTransform.forward.x, 0, camTransform.forward.z));
        Vector3 newCamPos = camTransform.position + 0.6f * newCamForward;

        // Calculate new end position of ProtoEarth centre
        mTargetPosition = transform.position + (newCamPos - mEarth.transform.position);

        // Calculate new mid position of ProtoEarth centre
        Vector3 midPos = 0.5f * (mInitPos + mTargetPosition);
        // Pushes the middle sideways by 0.6 times the half path, so the move follows an arc
        // instead of a straight line.
        Vector3 deltaMidPos = 0.6f * Vector3.Cross(Vector3.up, mTargetPosition - midPos);
        midPos += deltaMidPos;

        Vector3 lcsInitPos = mInitPos - midPos;
        Vector3 lcsTargetPos = mTargetPosition - midPos;

        float length = lcsInitPos.magnitude;
        return midPos + length * slerp(lcsInitPos.normalized, lcsTargetPos.normalized, dt);
    }

    /// <summary>
    /// Calculate new position under imaginerary push force caused by second generation star
    /// 
    /// This will be triggerred in case current camera position is inside a second generation star
    /// </summary>
    /// <param name="dt">Actual lerping factor</param>
    /// <returns>Pushed position of ProtoEarth centre</returns>
    private Vector3 getPushForce(float dt)
    {
        if (mSun.IsCameraInsideStar())
        {
            // Scaled by the frame time the caller passes, so the star's push is a rate per second.
            return dt * mSun.getPushForce();
        }
        else
        {
            return Vector3.zero;
        }
    }

    /// <summary>
    /// Performing planet dimming and cross-fade
    /// </summary>
    void Update()
    {
        // check if should perform action:
        if (mPaused)
        {
            return;
        }

        if (mStatus == Status.FormPlanets)
        {
            // Determine lerping parameter
            float dt = TimerEventListener.GetElapsedSeconds() - mTime;
            // FormPlanets lasts 5 s: param goes 0 to 1 and then holds.
            float param = Mathf.Min(1f, dt / 5.0f);
            float scaleRatio = transform.localScale.x;

            // Update local scale of the system
            transform.localScale = Vector3.Lerp(mInitScale, mTargetScale, Easing.easeWithType(EasingType.EaseInOutQuad, param));

            // Compensate for position due to scale change
            var camTransform = Camera.main.transform;
            Vector3 newCamForward = Vector3.Normalize(new Vector3(camTransform.forward.x, 0, camTransform.forward.z));
            // Scale gained this frame; times 16 it pushes the system back along the flat camera
            // forward, so a gain of 0.01 moves it 0.16 units.
            scaleRatio = transform.localScale.x - scaleRatio;
            transform.position = transform.position + 16 * scaleRatio * newCamForward;

            // Speed falls from 16 to 0 degrees per second over the 5 s and stays 0 afterwards, so
            // the Hidden spin at 64 does not resume.
            mRotationSpeed = 16 * (1 - Easing.easeWithType(EasingType.EaseOutQuad, param));
            transform.Rotate(-Vector3.up * Time.deltaTime * mRotationSpeed);
        }
        else if (mStatus == Status.ZoomToEarth)
        {
            // Determine lerping parameter
            float dt = TimerEventListener.GetElapsedSeconds() - mTime;
            float param = Mathf.Min(1f, dt / 5.0f);

            // Update local scale of the system
            transform.localScale = Vector3.Lerp(transform.localScale, mTargetScale, param * 9.0e-2f);

            // Calculate position to centre on earth
            transform.position = Vector3.Lerp(transform.position, getLerpTarget(param * param), 2.5e-2f) + getPushForce(Time.deltaTime);

            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.identity, 3.5e-2f * param);
        }
        else if (mStatus == Status.FocusOnEarth)
        {
            // Determine lerping factor
            float dt = TimerEventListener.GetElapsedSeconds() - mTime;
            // param reaches 1 at 1.5 s. For the first 6 s the system also grows toward 1.6 times
            // mTargetScale and is shifted each frame to keep the Earth 0.6 units ahead of the
            // camera; after that only the Earth's scale keeps easing toward 0.5.
            float param = Mathf.Min(1f, dt / 1.5f);

            // Update local scale of the system
            mEarth.localScale = Vector3.Lerp(mEarth.localScale, 0.5f * Vector3.one, param * 2e-2f);

            // position shift for zoom in animation
            if (dt <= 6)
            {
                // Update local scale of the system
                transform.localScale = Vector3.Lerp(transform.localScale, 1.6f * mTargetScale, param * 3e-2f);

                // Target camera position is subject to change due to scale change
                var camTransform = Camera.main.transform;
                Vector3 newCamForward = Vector3.Normalize(new Vector3(camTransform.forward.x, 0, camTransform.forward.z));
                Vector3 newCamPos = camTransform.position + 0.6f * newCamForward;

                // Shift position, solarsystem not touching camera clipping plane
                transform.position = transform.position + newCamPos - mEarth.position;
            }
        }
        else if (mStatus == Status.ZoomOutSystem)
        {
            // Determine lerping parameter
            float dt = TimerEventListener.GetElapsedSeconds() - mTime;
            // Both FOV and Earth move are clamped, so after mZoomDuration the FOV holds at 180 and
            // the Earth stays 40 units along the captured forward.
            float param = dt / mZoomDuration;
            Camera.main.fieldOfView = Mathf.Lerp(mFieldView, 180f, Easing.easeWithType(EasingType.EaseInExpo, Mathf.Clamp01(param)));
            mEarth.position = mInitPos + mZoomDirection * 40 * Easing.easeWithType(EasingType.EaseInExpo, Mathf.Clamp01(param));
        }
        else
        {
            // Hidden: spin at mRotationSpeed degrees per second around -up.
            transform.Rotate(-Vector3.up * Time.deltaTime * mRotationSpeed);
        }
    }

    #endregion

    #region Public Functions

    /// <summary>
    /// Timeline event function
    /// </summary>
    /// <param name="e">Timeline Event data</param>
    public void CrossFadePlanets(string parameters, TimeLineEventData e)
    {
        // Every timeline handler completes its event before returning except WaitForTap, which
        // completes it on the tap.
        mStatus = Status.FormPlanets;
        mTime = TimerEventListener.GetElapsedSeconds();

        var planets = GetComponentsInChildren<PlanetUtil>();
        foreach (PlanetUtil p in planets)
        {
            p.CrossFadePlanet();

            // Switch sound effect for planets
            if (p.transform != mEarth)
            {
                Singleton<SoundController>.Instance.PlaySoundWithTransform("sfx_" + p.name.ToLower(), p.transform);
            }
        }

        e.parentEpisode.OnEventComplete(e.uid);
    }

    /// <summary>
    /// Timeline event function
    /// 
    /// This function will disable every planets other than earth
    /// </summary>
    /// <param name="e">Timeline Event data</param>
    public void DisableOtherPlanets(string parameters, TimeLineEventData e)
    {
        var planets = GetComponentsInChildren<PlanetUtil>();
        foreach (PlanetUtil p in planets)
        {
            if (!p.IsEarth())
            {
                p.Fade2Dark();
            }
        }

        e.parentEpisode.OnEventComplete(e.uid);
    }

    /// <summary>
    /// Timeline event function
    /// 
    /// This function fade out every planets other than earth
    /// </summary>
    /// <param name="e">Timeline Event data</param>
    public void FadeOutOtherPlanets(string parameters, TimeLineEventData e)
    {
        var planets = GetComponentsInChildren<PlanetUtil>();
        foreach (PlanetUtil p in planets)
        {
            if (!p.IsEarth())
            {
                p.Disappear();
            }
        }

        e.parentEpisode.OnEventComplete(e.uid);
    }

    /// <summary>
    /// Timeline event function
    /// 
    /// Request for io lat and long
    /// </summary>
    /// <param name="e">Timeline event data</param>
    public void RequestLocation(string parameters, TimeLineEventData e)
    {
        StartCoroutine(GetGeo());

        e.parentEpisode.OnEventComplete(e.uid);
    }

    /// <summary>
    /// Timeline event function
    /// 
    /// This function enrich sounds of preceding scene
    /// </summary>
    /// <param name="e">Timeline Event data</param>
    public void SwitchToModernSound(string parameters, TimeLineEventData e)
    {
        // The older Earth sound fades out over 3 s while the modern one starts at level 0.6 and
        // fades in over the same 3 s.
        SoundController sc = Singleton<SoundController>.Instance;
        // Start and dim prototype sound first
        sc.FadeoutSoundEffect("sfx_water_earth", 3f);

        // Modern earth sound
        sc.PlaySoundWithTransform("sfx_earth", mEarth);
        sc.SetSoundEffectLevel("sfx_earth", 0.6f);
        sc.FadeInSoundEffect("sfx_earth", 3f);
        sc.DimSoundEffectWithTime("sfx_earth", 30f, 0.6f);

        var planets = GetComponentsInChildren<PlanetUtil>();
        foreach (PlanetUtil p in planets)
        {
            if (p.IsEarth())
            {
                continue;
            }

            Singleton<SoundController>.Instance.FadeoutSoundEffect("sfx_" + p.name.ToLower());
        }

        e.parentEpisode.OnEventComplete(e.uid);
    }

    /// <summary>
    /// Timeline event function
    /// </summary>
    /// <param name="e">Timeline Event data</param>
    public void DisablePinSwipe(string parameters, TimeLineEventData e)
    {
        mEarth.GetComponent<PinHelper>().disablePinSwipe();

        e.parentEpisode.OnEventComplete(e.uid);
    }

    /// <summary>
    /// Timeline event function
    /// 
    /// This function prepare pinning earth scene in advance
    /// </summary>
    /// <param name="e">Timeline event data</param>
    public void ZoomToEarth(string parameters, TimeLineEventData e)
    {
        Singleton<SoundController>.Instance.PlaySoundWithTransform("sfx_early_earth", mEarth, true, 3f);
        mStatus = Status.ZoomToEarth;
        mTime = TimerEventListener.GetElapsedSeconds();

        // Cache current position for lerping purposes
        mInitPos = transform.position;

        var planets = GetComponentsInChildren<PlanetUtil>();
        foreach (PlanetUtil p in planets)
        {
            p.FormPlanet();
        }

        e.parentEpisode.OnEventComplete(e.uid);
    }

    /// <summary>
    /// Timeline event function
    /// 
    /// This is for debug use
    /// Make prototype form from the beginning
    /// </summary>
    /// <param name="e">Timeline event data</param>
    private void JumpAfterProto(string parameters, TimeLineEventData e)
    {
        var planets = GetComponentsInChildren<PlanetUtil>();
        foreach (var p in planets)
        {
            p.StartWithProtoFormed();
        }

        e.parentEpisode.OnEventComplete(e.uid);
    }

    /// <summary>
    /// Timeline event function
    /// 
    /// This function is for jump wwhole testing
    /// </summary>
    /// <param name="e">Timeline event data</param>
    private void JumpToPin(string parameters, TimeLineEventData e)
    {
        // Request that application enable geolocation functionality
        StartCoroutine(GetGeo());

        // Other planets
        var planets = GetComponentsInChildren<PlanetUtil>();
        foreach (var p in planets)
        {
            p.JumpToPlanet();

            Singleton<SoundController>.Instance.PlaySoundWithTransform("sfx_" + p.name.ToLower(), p.transform);
        }

        mSun.BindWithSolarSystem(transform);

        // Restore its original status
        if (mEarth == null)
        {
            mEarth = transform.Find("Earth");
        }

        // Jump state: five times the current scale at once, with mTime backdated 5 s so
        // FocusOnEarth's param is already 1 and one second of its 6 s zoom window remains.
        mTargetScale = 5 * transform.localScale;
        transform.localScale = mTargetScale;
        mEarth.localScale = 0.5f * Vector3.one;
        mStatus = Status.FocusOnEarth;
        mTime = TimerEventListener.GetElapsedSeconds() - 5;

        // Start pin rotation animation
        mEarth.GetComponent<PinHelper>().enabled = true;

        // Update location so that label can appear at correct transform
        var camTransform = Camera.main.transform;
        Vector3 newCamForward = Vector3.Normalize(new Vector3(camTransform.forward.x, 0, camTransform.forward.z));
        Vector3 newCamPos = camTransform.position + 1f * newCamForward;
        // Places the Earth 1 unit ahead of the camera on the horizontal plane.
        transform.position = transform.position + newCamPos - mEarth.position;

        // Makes the pin spawn paths enable PinHelper and switch to FocusOnEarth as soon as the pin
        // exists.
        mNeedJump = true;

        e.parentEpisode.OnEventComplete(e.uid);
    }

    /// <summary>
    /// Zoom to pinned earth 
    /// 
    /// Timeline event function
    /// </summary>
    /// <param name="e">Timeline event data</param>
    private void FocusOnPin(string parameters, TimeLineEventData e)
    {
        mTime = TimerEventListener.GetElapsedSeconds();
        mStatus = Status.FocusOnEarth;
        
        PinHelper pin = mEarth.GetComponent<PinHelper>();
        pin.enabled = true;
        // The parameter is the turn delay in seconds, parsed with the current culture; a
        // non-number throws.
        pin.setDelayTime(float.Parse(parameters));

        e.parentEpisode.OnEventComplete(e.uid);
    }

    /// <summary>
    /// Timeline event function
    /// </summary>
    /// <param name="e">Timeline event data</param>
    private void HideEarthSpinUI(string parameters, TimeLineEventData e)
    {
        PinHelper pin = mEarth.GetComponent<PinHelper>();
        pin.DisableCircle();

        e.parentEpisode.OnEventComplete(e.uid);
    }

    /// <summary>
    /// Zoom Out Solar System 
    /// 
    /// Timeline event function
    /// </summary>
    /// <param name="e">Timeline event data</param>
    private void ZoomSolarSystem(string parameters, TimeLineEventData e)
    {
        mFieldView = Camera.main.fieldOfView;
        mTime = TimerEventListener.GetElapsedSeconds();
        // Duration in seconds, parsed like FocusOnPin's. mInitPos now holds the Earth position,
        // not the system's.
        mZoomDuration = float.Parse(parameters);

        mInitPos = mEarth.position;
        // Captured once, so the Earth keeps this direction even if the camera turns.
        mZoomDirection = Camera.main.transform.forward;

        mStatus = Status.ZoomOutSystem;
        e.parentEpisode.OnEventComplete(e.uid);
    }

    /// <summary>
    /// Callback function for WaitForTap
    /// </summary>
    private void tapTriggered()
    {
        // Dismiss all labels
        Singleton<LabelFactory>.Instance.Cleanup();

        // Complete timeline event
        if (eventData != null)
        {
            eventData.parentEpisode.OnEventComplete(eventData.uid);
            eventData = null;
        }

        // Fadeout all other planets
        var planets = GetComponentsInChildren<PlanetUtil>();
        foreach (PlanetUtil p in planets)
        {
            Singleton<SoundController>.Instance.FadeoutSoundEffect("sfx_" + p.name.ToLower());
        }
    }

    /// <summary>
    /// Wait until user taps on the pin
    /// </summary>
    /// <param name="e">Timeline event data</param>
    private void WaitForTap(string parameters, TimeLineEventData e)
    {
        PinHelper pin = mEarth.GetComponent<PinHelper>();
        // mPin may still be null here; PinHelper then finds the pin by name.
        pin.BindEvent(tapTriggered, mPin);
        eventData = e;
    }

    private void DestroySolarSystem(string parameters, TimeLineEventData e)
    {
        ActorPool.DestroyActor(this);
        e.parentEpisode.OnEventComplete(e.uid);
    }

    /// <summary>
    /// Simply destroy this gameobject
    /// </summary>
    public override void DestroyActor()
    {
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Check wheater all prerequisites for deleting the solar system are met
    /// </summary>
    /// <returns>Check result</returns>
    public override bool CanBeDestroyed()
    {
        // Nothing blocks removal.
        return true;
    }

    public override string GetActorName()
    {
        return "SolarSystem";
    }
    #endregion
}
