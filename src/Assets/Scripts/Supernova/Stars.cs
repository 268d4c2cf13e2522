/*
 * Star-cluster actor that, after the "Supernova" timeline event, keeps growing its scale each
 * frame, and removes itself through ActorPool on "DestroyStars". Growth compounds by 1 +
 * 0.2·deltaTime per frame, about 22% per second.
 */
using UnityEngine;
using UnityEngine.Events;

//hidden version of Supernova
public class Stars : Actor {
    private bool mInflating = false;
    

    private void Awake() {
        // Subscribes in Awake but unsubscribes in OnDisable, so re-enabling the object does not
        // subscribe again.
        EventManager.StartListening("Supernova", Supernova);
        EventManager.StartListening("DestroyStars", DestoyStars);
    }
    private void OnDisable() {
        EventManager.StopListening("Supernova", Supernova);
        EventManager.StopListening("DestroyStars", DestoyStars);
    }
    private void Update() {
        if (mInflating) {
            transform.localScale = transform.localScale * (1f + Time.deltaTime * 0.2f);
        }
    }

    public void Supernova(string parameters, TimeLineEventData e) {
        Debug.Log("Starting supernova");
        mInflating = true;
        e.parentEpisode.OnEventComplete(e.uid);
    }
    public void DestoyStars(string parameters, TimeLineEventData e) {
        Debug.Log("Destroy Stars");
        // Completes the event before handing this actor to ActorPool for removal.
        e.parentEpisode.OnEventComplete(e.uid);
        ActorPool.DestroyActor(this);
    }
    public override void DestroyActor() {
        Destroy(this.gameObject);
    }
    public override bool CanBeDestroyed() {
        return true;
    }
}
