/*
 * Plays named Animator clips on the base layer and returns their length, found by matching the
 * name against the controller's clips; an unknown name gives 0. SampleAndHold sets speed to zero
 * and forces an evaluation, so the pose at the given point is applied at once and held.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class ViewAnimationController : MonoBehaviour
{
    private Animator _animator;

    protected void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    public float GetDuration(string clipName)
    {
        var clips = _animator.runtimeAnimatorController.animationClips;

        int count = clips.Length;

        for(int i = 0; i < count; ++i)
        {
            var clip = clips[i];

            if(clip.name == clipName)
            {
                return clip.length;
            }
        }

        return 0f;
    }

    public void Stop()
    {
        _animator.StopPlayback();
    }

    public float Play(string clipName)
    {
        _animator.speed = 1f;
        _animator.Play(clipName, 0, 0f);

        return GetDuration(clipName);
    }

    public float PlayFrom(string clipName, float normalizedTime)
    {
        _animator.speed = 1f;
        _animator.Play(clipName, 0, normalizedTime);

        // Returns the time left, for example 1.5 s for a 2 s clip started at 0.25.
        return GetDuration(clipName) * (1f - normalizedTime);
    }

    public void SampleAndHold(string clipName, float normalizedTime = 1f)
    {
        _animator.speed = 0f;
        _animator.Play(clipName, 0, normalizedTime);
        _animator.Update(0f);
    }
}
