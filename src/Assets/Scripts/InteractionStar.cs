/*
 * Awake moves the scene's FirstGenStar onto the Interaction layer, turns off bloom on the follow
 * camera, and scales the icon and ring to the star's size. OnInteract undoes the layer and bloom
 * changes, runs the callback and swaps the star music.
 */
using UnityEngine;

public sealed class InteractionStar : BaseInteraction
{
    [SerializeField] InteractionIcon _interactionIcon;
    [SerializeField] InteractionRing _interactionRing;

    [SerializeField] float _targetStarScale = 0.76f;

    FirstGenStar _star;
    int _lastLayer;

    protected override void Awake()
    {
        base.Awake();
        _star = FindObjectOfType<FirstGenStar>();
        _lastLayer = _star.gameObject.layer;
        _star.SetLayerAllComponents(LayerMask.NameToLayer("Interaction"));

        _followCamera.GetComponent<Kino.Bloom>().enabled = false;

        // A star scaled 1.52 against the 0.76 target doubles the icon and ring radii.
        var scale = _star.transform.localScale.x / _targetStarScale;

        _interactionIcon.radius *= scale;
        _interactionRing.radius *= scale;

        _interactionRing.transform.position = _star.transform.position + new Vector3(0f, -0.04f, 0f);
    }

    public override void OnInteract(System.Action onComplete)
    {
        _followCamera.GetComponent<Kino.Bloom>().enabled = true;
        onComplete();
        _star.SetLayerAllComponents(_lastLayer);

        SoundController controller = Singleton<SoundController>.Instance;
        controller.FadeoutSoundEffect("music_star_prev", 1.0f);
        controller.PlaySoundAndLoopFadeIn("music_star_after", 1.0f);
    }
}
