/*
 * Keeps one static list of the actors present in the scene, filled by AddActor and searched by
 * name or by type. The removal methods take an actor out of the list before calling its
 * DestroyActor. Removal by name and bulk removal check CanBeDestroyed first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;


///Update 11/15: the actorPool is now only for maintaining what are in the current scene, and is not in charge of loading anything.

public class ActorPool : Singleton<ActorPool> {

	public static List<Actor> actors;


	public ActorPool() { }

	/// <summary>
	/// The list is static but rebuilt here, so each Awake empties it, and a static call made before
	/// the first Awake finds it null.
	/// </summary>
	public void Awake() {
		actors = new List<Actor>();
	}

	/// <summary>
	/// Returns the first actor whose GameObject name or GetActorName equals the given text; when
	/// none does, it logs a warning and returns null.
	/// </summary>
	public static Actor FindActor(string actorName) {   
		foreach(Actor actor in actors) {
			if(actorName == actor.name
				|| actorName == actor.GetActorName()) {
				return actor;
			}
		}
		
		Debug.LogWarning("Could not find actor named:" + actorName);
		return null;
	}

	
	public static void ClearActors<T>() {

		int i = 0;
		while(i < actors.Count) {
			Actor actor = actors[i];		
			if(actor is T) {

				actors.RemoveAt(i);
				actor.DestroyActor();
				//note, don't increment i, since you removed an element the indices shift
			}
			else{
				++i; //for other elements, increment i
			}
		}
	}

  public static Actor FindActor<T>() {
		foreach(Actor actor in actors) {
			if(actor is T) {
				return actor;
			}
		}
		
		Debug.LogWarning("Could not find actor of type:" + typeof(T));
		return null;
	}

	public static List<Actor> FindActors<T>() {	
		List<Actor> tActors = new List<Actor>();
		foreach(Actor actor in actors) {
			if(actor is T) {
				tActors.Add(actor);
			}
		}
		
		return tActors;
	}

	public static void DestroyActors() {

				
		// Entries whose objects Unity has already destroyed compare equal to null, so they are
		// dropped before CanBeDestroyed is called on them. The loop then walks a copy so that
		// Remove does not break the enumeration.
		actors.RemoveAll(item => item == null);

		foreach(Actor actor in actors.ToArray()) {
			if(actor.CanBeDestroyed()) {
				actors.Remove(actor);
				actor.DestroyActor();
			}
			else if (actor is ARFeed)
			{
				//Turn off optical flow rendering
				(actor as ARFeed).setOpticalFlowEnabled(false);
			}

		}
	}

	public static void AddActor(Actor actor) {
		actors.Add(actor);
	}

	public static void DestroyActor(string name) {

		Actor actor = FindActor(name);

		if(!actor) {
			Debug.LogWarning("Cannot find actor with name:" + name + " in actor pool");
			return;
		}
		
		if(!actor.CanBeDestroyed()) {
				Debug.LogWarning("Actor cannot be destroyed: " + name);
				return;
		}
		
		
		actors.Remove(actor);
		actor.DestroyActor();
		
	}

	public static void DestroyActor(Actor actor) {
		
	
		if(!actor.CanBeDestroyed()) {	
			Debug.LogError("Actor cannot be destroyed: " + actor.name);
		}
	
		if(actors.Contains(actor)) {
			actors.Remove(actor);
			actor.DestroyActor();
			return;
		}
		else {
			Debug.LogError("Cannot find actor: " + actor.name + " in actor pool");
		}
	
	}

}
