// Stand-in for the Vibration plugin (no vibrator here): each request is logged.
using UnityEngine;

public class Vibration : MonoBehaviour
{
    public static void CreateOneShot(long milliseconds, int amplitude) =>
        Debug.Log($"[Vibration] one shot {milliseconds} ms, amplitude {amplitude}");

    public static void CreateWaveform(long[] timings, int[] amplitudes, int repeat) =>
        Debug.Log($"[Vibration] waveform {string.Join(",", timings)} / {string.Join(",", amplitudes)}, repeat {repeat}");
}
