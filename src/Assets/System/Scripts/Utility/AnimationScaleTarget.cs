using UnityEngine;

// Set the scale on the transform.

[ExecuteInEditMode]
public class AnimationScaleTarget : MonoBehaviour {
    
    [SerializeField] private float _scale = 1.0f;
 
    /// <summary>
    /// Also runs in edit mode, so _scale overrides any other localScale every frame.
    /// </summary>
    protected void Update() {
        transform.localScale = new Vector3(_scale, _scale, _scale);
    }
}
