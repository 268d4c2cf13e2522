/*
 * Draws a curved cord from a point just in front of the camera to a chosen target whenever the
 * target's collider is outside the camera frustum, and hides it while the target is in view.
 * Timeline events pick the target ("EnableCord"), turn the object off ("DisableCord") and switch
 * its layer during interactions. Each frame Update checks visibility, rebuilds the three Bézier
 * control points, eases the LineRenderer toward the new curve and places an arrow where the curve
 * leaves the screen's inner area. Show and Hide start a DOTween tween on speed, which sets the
 * arrow's scale.
 */
using UnityEngine;
using DG.Tweening;



[RequireComponent(typeof(LineRenderer))]
public class ArtefactCord : MonoBehaviour {
    
    /// <summary>
    /// When true, UpdateVisibility always shows the cord, whether or not the target is in view.
    /// </summary>
    public bool isDebug = false;
    /// <summary>
    /// Gates the debug control-point markers and guide lines; HideGuides still runs when this is
    /// false.
    /// </summary>
    public bool showGuides;

    public Transform cp1;
    public Transform cp2;
    public Transform cp3;

    public LineRenderer guideLines;

    public Transform target;
    public Camera targetCamera;
    public Collider targetCollider;

    /// <summary>
    /// Bézier control points: [0] the offset camera position, [1] the bend point from MidPosition,
    /// [2] the target position.
    /// </summary>
    private Vector3[] controlPoints;
    private LineRenderer lineRenderer;

    /// <summary>
    /// Number of LineRenderer vertices; vertex i samples t = i/70, so the last vertex sits at t =
    /// 69/70, just short of the target.
    /// </summary>
    private int segmentCount = 70;
    private Color color = Color.white;
    private Vector3 camPosition;
    private Vector3 dif;
    private Vector3 forward;
    private Vector3 pixel, pixelPrev, pixelNext;
    private Vector3 edgePoint;
    private Vector3 edgeDirection;
    /// <summary>
    /// Left at its default of 0, so the cord starts at the camera's depth and only cameraOffsetDown
    /// moves it, by 0.05 units below.
    /// </summary>
    private float cameraOffsetBack;
    private float cameraOffsetDown = -0.05f;

    public Transform arrowIndicator;
    private Material arrowMaterial;
    /// <summary>
    /// Set in Start to 0.75 times the arrow's scene scale; the arrow is drawn at this value times
    /// speed.
    /// </summary>
    private float defaultArrowSize;
    /// <summary>
    /// Tweened toward 1 by Show and Hide, with the current value as the tween time; arrow scale is
    /// defaultArrowSize * speed, so at 0.75 the arrow is 0.5625 of its scene scale.
    /// </summary>
    private float speed = 0.75f;

    private Plane[] planes;

    private Ease ease = DG.Tweening.Ease.InOutSine;
    private int animationOrder = 0;

    private bool isShowing = false;
    private bool isInView = false;
    /// <summary>
    /// True between Show and the end of the Hide tween; only then does Update rebuild the curve and
    /// arrow.
    /// </summary>
    private bool shouldCalculate = false;
    private bool arrowPrevVisible = false;
        
    /// <summary>
    /// Per-frame Lerp factor is smoothDeltaTime * 15, so at 60 fps each vertex moves about a
    /// quarter of the way to its new spot.
    /// </summary>
    private float pixelTransitionSpeed = 15f;

    void Start() {
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.enabled = false;

        controlPoints = new Vector3[3];

        edgePoint = Vector3.zero;
        edgeDirection = Vector3.zero;

        defaultArrowSize = 0.75f * arrowIndicator.localScale.x;
        arrowPrevVisible = false;
        arrowMaterial = arrowIndicator.GetComponent<MeshRenderer>().material;
        
        // Listeners are added in Start and removed only in OnDestroy, so they stay registered
        // while DisableCord has the object inactive, which lets EnableCord reactivate it.
        EventManager.StartListening("EnableCord", EnableCord);
        EventManager.StartListening("DisableCord", DisableCord);
        EventManager.StartListening("InteractionStart", InteractionStart);
        EventManager.StartListening("InteractionStop", InteractionStop);

        // Starts hidden: no curve updates, guides and arrow off, until UpdateVisibility calls
        // Show.
        Reset();
    }

    void OnDestroy() {
        EventManager.StopListening("EnableCord", EnableCord);
        EventManager.StopListening("DisableCord", DisableCord);
        EventManager.StopListening("InteractionStart", InteractionStart);
        EventManager.StopListening("InteractionStop", InteractionStop);
    }

    void InteractionStart(string param, TimeLineEventData eventData) {
        this.gameObject.layer = LayerMask.NameToLayer("Interaction"); ;
    }

    void InteractionStop(string param, TimeLineEventData eventData) {
        // Layer 0 is Unity's Default layer.
        this.gameObject.layer = 0;
    }

    void EnableCord(string param, TimeLineEventData eventData) {

        this.gameObject.SetActive(true);

        Debug.Log("COOOORD " + param);
        // Only these three parameters change the target; any other value keeps the previous target
        // and collider.
        if (param == "firstGenStar") {
            target = FindObjectOfType<FirstGenStar>().transform;
            targetCollider = target.GetComponent<Collider>();
        } else if (param == "secondGenStar") {
            target = FindObjectOfType<SecondGenStar>().transform;
            targetCollider = target.GetComponent<Collider>();
        } else if (param == "earth") {
            target = GameObject.Find("Earth").transform;
            targetCollider = target.GetComponent<Collider>();
        }

        // Reports completion to the owning episode; calls without event data skip this.
        if (eventData != null)
            eventData.parentEpisode.OnEventComplete(eventData.uid);
    }

    void DisableCord(string param, TimeLineEventData eventData) {

        this.gameObject.SetActive(false);

        if (eventData != null)
            eventData.parentEpisode.OnEventComplete(eventData.uid);
    }

    void Update() {
        // No target yet (before any EnableCord), so nothing is computed or shown.
        if (target == null) {
            return;
        }

        isInView = IsArtefactInView();
                
        if (shouldCalculate) {
                        
            camPosition = CameraOffsetPosition();
            controlPoints[0] = camPosition;
            controlPoints[1] = MidPosition();
            controlPoints[2] = target.transform.position;
            // The curve is recomputed from the current camera pose each frame, so it follows
            // camera motion.
            DrawQuadraticCurve();
            SetGuideLines();
        }

        UpdateVisibility();
                
    }

    void UpdateVisibility() {
        if (isDebug) {
            Show();
            return;
        }


        // The cord is shown only when the target is out of view; IsArtefactInView also returns
        // false when the camera or collider is missing, which shows it.
        if (isInView) {
            Hide();
        }
        else {
            Show();
        }
    }

    void SetGuideLines() {
        if (!showGuides) {
            return;
        }


        cp1.position = controlPoints[0];
        cp2.position = controlPoints[1];
        cp3.position = controlPoints[2];

        guideLines.SetPosition(0, cp1.position);
        guideLines.SetPosition(1, cp2.position);
        guideLines.SetPosition(2, cp3.position);
    }

    Vector3 CameraOffsetPosition() {
        // With cameraOffsetBack at 0, this is the camera position moved 0.05 units along the
        // camera's down direction.
        return targetCamera.transform.position + (targetCamera.transform.forward * cameraOffsetBack) + (targetCamera.transform.up * cameraOffsetDown);
    }

    /// <summary>
    /// Places the bend point one unit along the camera's forward from the start; if the target is
    /// closer than one unit, that distance shrinks to the target distance, e.g. 0.4 units away
    /// gives a point 0.4 units ahead.
    /// </summary>
    Vector3 MidPosition() {
        dif = target.position - camPosition;

        forward = camPosition + targetCamera.transform.forward;

        if (dif.magnitude < 1f) {
            forward = camPosition + targetCamera.transform.forward * dif.magnitude;
            return forward;
        }


        return forward;
    }

    bool checkPointVisibility(Vector3 pos) {
        Vector3 screenPoint = targetCamera.WorldToViewportPoint(pos);
        // Uses an inset viewport box rather than the full screen: x must lie in [0.065, 0.935], y
        // in [0.1, 0.9], and z >= 0 keeps points behind the camera out.
        return screenPoint.x <= 0.935f && screenPoint.x >= 0.065f && screenPoint.y <= 0.9f && screenPoint.y >= 0.1f && screenPoint.z >= 0;
    }

    /// <summary>
    /// Projects the direction onto the camera's right and up axes and returns its screen-space
    /// angle plus 90 degrees; a direction along camera right (x = 1, y = 0) gives 90.
    /// </summary>
    float CalculateArrowRotation(Vector3 direction) {
        Vector3 cameraRight = targetCamera.transform.right;
        Vector3 cameraUp = targetCamera.transform.up;

        float x = Vector3.Dot(cameraRight, direction);
        float y = Vector3.Dot(cameraUp, direction);
                
        return Mathf.Rad2Deg * Mathf.Atan2(y, x) + 90;
    }

    void DrawQuadraticCurve() {
        for (int i = 0; i < segmentCount; i++) {
            float t = ((float)i) / segmentCount;
            pixel = CalculateQuadraticBezierPoint(t, controlPoints[0], controlPoints[1], controlPoints[2]);
            // LineRenderer vertices are read back below, so each one eases from last frame's
            // position instead of jumping to the new curve.
            lineRenderer.positionCount = segmentCount;

            pixelPrev = lineRenderer.GetPosition(i);
            pixelNext = Vector3.Lerp(pixelPrev, pixel, Time.smoothDeltaTime * pixelTransitionSpeed);

            lineRenderer.SetPosition(i, pixelNext);
        }

        bool endIsVisible = false;
        bool endIsOut = true;
        float edgePointT = 0.0f;
                
        // Samples the curve from t = 0.2 to just below 1 in 128 steps. It first waits for a sample
        // inside the inset viewport box, then takes the first later sample outside it as the exit
        // point, and stops checking once that is found.
        for (float i = 0.2f; i < 1f; i += 0.00625f) {
            Vector3 edge = CalculateQuadraticBezierPoint(i, controlPoints[0], controlPoints[1], controlPoints[2]);
            
            if (!endIsVisible) {
                endIsVisible = checkPointVisibility(edge);
            }
            else if (endIsOut) {
                endIsOut = checkPointVisibility(edge);

                if (!endIsOut) {
                    edgePointT = i;
                    edgePoint = edge;
                    edgeDirection = CalculateQuadraticBezierTangent(i, controlPoints[0], controlPoints[1], controlPoints[2]);
                }
            }
        }

        // Arrow scale follows the tweened speed every frame.
        arrowIndicator.localScale = defaultArrowSize * speed * Vector3.one;
        // Shader alpha is the exit point's t, so an exit farther along the curve gives a higher
        // value; with no exit it is 0.
        arrowMaterial.SetFloat("_alpha", edgePointT);

        // endIsOut is false only when the curve went onscreen and then left it, so the arrow is
        // placed at that exit.
        if (!endIsOut) {
            arrowIndicator.position = edgePoint;
            // Starts from the camera's orientation, then spins the arrow about the camera-to-arrow
            // axis so it points along the curve's on-screen direction.
            arrowIndicator.rotation = targetCamera.transform.rotation;
            arrowIndicator.rotation = Quaternion.AngleAxis(CalculateArrowRotation(edgeDirection), (arrowIndicator.position - targetCamera.transform.position).normalized) * arrowIndicator.rotation;
        }
        else { //target is not visible. camera is close to the planet, outffoccus the arrow
            // With no exit found, the arrow is parked one unit behind the camera, outside its
            // view.
            arrowIndicator.position = targetCamera.transform.position - targetCamera.transform.forward;
        }
                
        arrowPrevVisible = !endIsOut;
    }

    Vector3 CalculateQuadraticBezierTangent(float t, Vector3 p0, Vector3 p1, Vector3 p2) {
        // Normalized derivative of the quadratic Bézier, 2(1-t)(p1-p0) + 2t(p2-p1), written in
        // expanded form.
        return (-2f * (1f - t) * p0 + 2f * (1f - 2f * t) * p1 + 2f * t * p2).normalized;
    }

    /// <summary>
    /// Standard quadratic Bézier: (1-t)^2 p0 + 2(1-t)t p1 + t^2 p2; t = 0 gives p0 and t = 1 gives
    /// p2.
    /// </summary>
    Vector3 CalculateQuadraticBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2) {
        float u = 1 - t;
        float tt = t * t;
        float uu = u * u;
        Vector3 p = uu * p0; //first term
        p += 2 * u * t * p1; //second term
        p += tt * p2; //third term
        return p;
    }

    bool IsArtefactInView() {
        if (targetCamera != null && targetCollider != null) {
            this.planes = GeometryUtility.CalculateFrustumPlanes(this.targetCamera);
            // Tests the collider's world-space bounding box against the frustum, so any overlap of
            // the box counts as in view.
            if (GeometryUtility.TestPlanesAABB(planes, this.targetCollider.bounds)) {
                return true;
            }
        }

        return false;
    }

    void Reset() {
        shouldCalculate = false;
        isShowing = false;

        HideGuides();
        HideArrow();
    }

    void Show() {
        // UpdateVisibility calls Show or Hide every frame; the isShowing guard makes repeated
        // calls no-ops.
        if (isShowing) {
            return;
        }

        shouldCalculate = true;
        lineRenderer.enabled = true;
        isShowing = true;

        DOTween.Kill(this, false);

        DOTween.To(() => speed, x => speed = x, 1f, speed)
            .SetEase(ease)
            .OnComplete(OnShow);

        ShowGuides();
        ShowArrow();
    }

    void OnShow() {
    }

    void Hide() {
        if (!isShowing) {
            return;
        }

        isShowing = false;
        // The line disappears at once, but shouldCalculate stays true until the tween calls
        // OnHide.
        lineRenderer.enabled = false;

        DOTween.Kill(this, false);

        DOTween.To(() => speed, x => speed = x, 1f, speed)
            .SetEase(ease)
            .OnComplete(OnHide)
            .SetTarget(this);

        HideGuides();
        HideArrow();
    }

    void OnHide() {
        shouldCalculate = false;
    }

    void ShowArrow() {
        arrowIndicator.gameObject.SetActive(true);
    }

    void HideArrow() {
        arrowPrevVisible = false;
        arrowIndicator.gameObject.SetActive(false);
    }

    void ShowGuides() {
        if (!showGuides) {
            return;
        }

        cp1.gameObject.SetActive(true);
        cp2.gameObject.SetActive(true);
        cp3.gameObject.SetActive(true);

        guideLines.gameObject.SetActive(true);
    }

    void HideGuides() {
        cp1.gameObject.SetActive(false);
        cp2.gameObject.SetActive(false);
        cp3.gameObject.SetActive(false);

        guideLines.gameObject.SetActive(false);
    }
}
