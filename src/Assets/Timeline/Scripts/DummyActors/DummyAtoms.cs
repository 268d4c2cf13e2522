/*
 * Creates 100 small spheres around the world origin and, on timeline events, makes them flicker in
 * size or removes the whole actor. Handlers are registered in Awake and removed in OnDestroy, so
 * they stay active for the object's whole life, even while it is disabled. Both handlers report
 * completion to the triggering episode at once, so each event finishes in the same frame.
 */
using UnityEngine;

public class DummyAtoms : Actor
{
	GameObject[] atoms;
	bool mAtomsZapping;

	[SerializeField]
	Material atomMat;

	private void Awake()
	{
		EventManager.StartListening("MakeAtomsStickTogether", MakeAtomsStickTogether);
		EventManager.StartListening("DestroyAtoms", DestroyAtoms);
		CreateAtoms();
	}

	private void OnDestroy()
	{
		EventManager.StopListening("MakeAtomsStickTogether", MakeAtomsStickTogether);
		EventManager.StopListening("DestroyAtoms", DestroyAtoms);
	}

	void Update()
	{
		if(mAtomsZapping)
		{
			// The bound of 100 must match the array size made in CreateAtoms. Each frame every
			// sphere gets a new uniform scale between 0.2 and 0.4, so the spheres pulse between
			// their resting size and double it.
			for (int i = 0; i < 100; i++)
			{
				float value = Random.Range(0.2f, 0.4f);
				atoms[i].transform.localScale = new Vector3(value, value, value);
			}
		}
	}

	private void CreateAtoms()
	{
		atoms = new GameObject[100];
		for(int i = 0; i < 100; i++)
		{
			GameObject newAtom = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			newAtom.name = "atom" + i;
			newAtom.transform.parent = this.transform;
			newAtom.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
			// This sets the world position: a random point in a 20-unit cube centred on the
			// origin, not on the actor.
			newAtom.transform.position = new Vector3(Random.Range(-10f, 10f), Random.Range(-10f, 10f), Random.Range(-10f, 10f));
			newAtom.GetComponent<MeshRenderer>().material = atomMat;
			atoms[i] = newAtom;
		}
	}

	public void MakeAtomsStickTogether(string parameters, TimeLineEventData e)
	{
		Debug.Log("Making atoms stick together");
		mAtomsZapping = true;
		e.parentEpisode.OnEventComplete(e.uid);
	}

	public void DestroyAtoms(string parameters, TimeLineEventData e)
	{
		Debug.Log("Destroy atoms");
		e.parentEpisode.OnEventComplete(e.uid);
		ActorPool.DestroyActor(this);
	}

	public override void DestroyActor()
	{
		// Destroying the root also destroys every parented sphere, and OnDestroy then unregisters
		// both handlers.
		Destroy(gameObject);
	}

	public override bool CanBeDestroyed()
	{
		return true;
	}
}
