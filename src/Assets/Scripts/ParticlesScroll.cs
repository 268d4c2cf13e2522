/*
 * Moves the object along Z from the start depth to the end depth over the duration, timed from
 * Start. Lerp clamps, so afterwards the object rests at the end depth.
 */
using UnityEngine;

public class ParticlesScroll : MonoBehaviour
{
    private float _startTime;

    [SerializeField]
    private float _startZ = -100f;

    [SerializeField]
    private float _endZ = -1000f;

    [SerializeField]
    private float _duration = 60f;

    protected void Start()
    {
        _startTime = Time.time;
    }

	protected void Update()
    {
        float time = (Time.time - _startTime) / _duration;
        var position = transform.position;
        position.z = Mathf.Lerp(_startZ, _endZ, time);
        transform.position = position;
	}
}
