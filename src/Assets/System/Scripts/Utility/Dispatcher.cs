/*
 * Lets other threads queue actions that Update later runs on the main thread, with the same lock
 * held while adding and while draining.
 */
using UnityEngine;
using System.Collections.Generic;

public class Dispatcher : MonoBehaviour {

    protected Queue<System.Action> _pending = new Queue<System.Action>();

    void Update() {
        lock (_pending) {
            // The queue is drained completely each frame, and the actions run while the lock is
            // still held.
            while (_pending.Count != 0)
                _pending.Dequeue()();
        }
    }

    public void Invoke(System.Action a) {
        lock (_pending) {
            _pending.Enqueue(a);
        }
    }

}
