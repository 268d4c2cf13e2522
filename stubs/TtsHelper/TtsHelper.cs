// Stand-in for the TtsHelper text-to-speech plugin: logs the text and reports the end of speech
// after the time a voice would take to say it.
using System;
using UnityEngine;

public class TtsHelper : MonoBehaviour
{
    private const float kSecondsPerCharacter = 0.06f;

    public static event Action<bool> SpeakCallbackEvent;

    private float _remaining = -1f;

    public void Speak(string text)
    {
        Debug.Log("[TTS] " + text);
        _remaining = (text ?? string.Empty).Length * kSecondsPerCharacter;
    }

    private void Update()
    {
        if (_remaining < 0f) return;
        _remaining -= Time.deltaTime;
        if (_remaining < 0f) SpeakCallbackEvent?.Invoke(true);
    }
}
