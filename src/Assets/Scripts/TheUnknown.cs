/*
 * Actor with empty Start and Update; it adds no behavior.
 */
using DG.Tweening;
using UnityEngine;

public class TheUnknown : Actor {

    void Start() {
    }

    void Update() {
        
    }
}
