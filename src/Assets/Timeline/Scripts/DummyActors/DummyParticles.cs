/*
 * Creates 100 tiny spheres around the world origin and, on timeline events, makes them jitter in
 * size or removes the actor. It follows DummyAtoms with smaller sizes and no material assignment,
 * so the spheres keep the primitive's default material. Handlers live from Awake to OnDestroy.
 */
using UnityEngine;

public class DummyParticles : Actor {
	GameObject[] particles;
	bool mParticlesZapping;

	private void Awake()
	{
		EventManager.StartListening("MakeParticlesZap", MakeParticlesZap);
		EventManager.StartListening("DestroyParticles", DestroyParticles);
		CreateParticles();
	}

	private void OnDestroy()
	{
		EventManager.StopListening("MakeParticlesZap", MakeParticlesZap);
		EventManager.StopListening("DestroyParticles", DestroyParticles);
	}

	void Update()
	{
		if (mParticlesZapping)
		{
			// The bound of 100 matches the array from CreateParticles. Each sphere is rescaled
			// every frame to a random 0.1–0.2, so sizes jump between resting and double.
			for (int i = 0; i < 100; i++)
			{
				float value = Random.Range(0.1f, 0.2f);
				particles[i].transform.localScale = new Vector3(value, value, value);
			}
		}
	}

	private void CreateParticles()
	{
		particles = new GameObject[100];
		for (int i = 0; i < 100; i++)
		{
			GameObject newParticle = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			newParticle.name = "particle" + i;
			newParticle.transform.parent = this.transform;
			newParticle.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			// This is a world position: a random point in a 20-unit cube around the origin.
			newParticle.transform.position = new Vector3(Random.Range(-10f, 10f), Random.Range(-10f, 10f), Random.Range(-10f, 10f));
			particles[i] = newParticle;
		}
	}

	public void MakeParticlesZap(string parameters, TimeLineEventData e)
	{
		Debug.Log("Making particles zap");
		mParticlesZapping = true;
		e.parentEpisode.OnEventComplete(e.uid);
	}
	public void DestroyParticles(string parameters, TimeLineEventData e)
	{
		Debug.Log("Destroy particles");
		e.parentEpisode.OnEventComplete(e.uid);
		ActorPool.DestroyActor(this);
	}

	public override void DestroyActor()
	{
		// Destroying this root also destroys all 100 parented spheres.
		Destroy(gameObject);
	}

	public override bool CanBeDestroyed()
	{
		return true;
	}
}
