/*
 * Places a lens flare half a unit in front of the main camera, along the ray through screen pixel
 * (20, mid-height), keeps easing it back to that spot as the camera moves, and scales its
 * brightness by fadeCurve over fadeTime seconds before destroying the object.
 */
using UnityEngine;

[RequireComponent(typeof(LensFlare))]
public class LensFlareHelper : MonoBehaviour
{
    public float fadeTime = 3.0f;
    public AnimationCurve fadeCurve;           //閃光変化のカーブ

    protected LensFlare mFlare;                //フレアコンポーネント
    protected float mBrightness;               //flare素の明るさを保持
    protected float mTime;                     //本体の生存時間
    protected float mLastTime;                 //最後に位置調整した時間

    // Use this for initialization
    void Start() {
        mTime = TimerEventListener.GetElapsedSeconds();
        mLastTime = mTime;
        mFlare = GetComponent<LensFlare>();
        mBrightness = mFlare.brightness;
        Ray mRay = Camera.main.ScreenPointToRay(new Vector3(20f, Screen.height / 2f, 0f));
        this.transform.position = Camera.main.transform.position + 0.5f * mRay.direction;
    }

    // Update is called once per frame
    void Update() {
        float lifeTime = TimerEventListener.GetElapsedSeconds() - mTime;

        if (lifeTime > 0f)
        {
            Ray mRay = Camera.main.ScreenPointToRay(new Vector3(20f, Screen.height / 2f, 0f));
            // Lerp factor 0.2 closes a fifth of the remaining gap each frame.
            this.transform.position = Vector3.Lerp(this.transform.position, Camera.main.transform.position + 0.5f * mRay.direction, 0.2f);
            mLastTime = TimerEventListener.GetElapsedSeconds();
        }

        // With fadeTime 3 and 1.5 s elapsed, alpha is 0.5; brightness is then the curve value
        // times the original brightness.
        float alpha = lifeTime / fadeTime;
        var multiple = fadeCurve.Evaluate(alpha);
        mFlare.brightness = multiple * mBrightness;

        if(alpha >= 1f)
        {
            Destroy(gameObject);
        }
    }
}
