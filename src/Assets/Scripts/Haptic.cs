/*
 * Turns named vibration requests into one-shot or waveform calls on Vibration, either from the
 * helper methods or the "Vibrate" timeline event, and completes that event when one is given.
 */
using UnityEngine;

public class Haptic : Actor
{
    private Vibration mHaptic;

    void Awake()
    {
        mHaptic = gameObject.AddComponent<Vibration>();
    }

    void Update()
    {
        if (mPaused)
        {
            return;
        }
    }

    public override string GetActorName() { return "Haptic"; }

    public override void DestroyActor()
    {
        Destroy(mHaptic);
        Destroy(this);
    }

    public void vibrateDistance()
    {
        Vibrate("light", null);
    }

    public void vibrateSupernova()
    {
        Vibrate("supernova", null);
    }

    public void vibrateFirstGenStar()
    {
        Vibrate("first_gen_star", null);
    }

    /// <summary>
    /// Names are lowercased, so matching ignores case. An unknown name plays nothing but still
    /// completes the event.
    /// </summary>
    void Vibrate(string parameters, TimeLineEventData e)
    {

        parameters = parameters.ToLower();

        if (parameters == "light")
        {
            Vibration.CreateOneShot(100, 50);
        }
        else if (parameters == "medium")
        {
            Vibration.CreateOneShot(100, 100);
        }
        else if (parameters == "heavy")
        {
            Vibration.CreateOneShot(100, 255);
        }
        else if(parameters == "first_gen_star")
        {
            // Each pattern entry pairs with the amplitude at the same index; the amplitudes here
            // alternate rising pulses with zero gaps before a climbing tail.
            long[] pattern = { 50, 50, 60, 40, 70, 30, 80, 20, 90, 10, 100, 30, 30, 30, 30, 30, 30, 500};
            int[] amplitudes = { 30, 0, 60, 0, 90, 0, 120, 0, 150, 0, 180, 185, 190, 195, 200, 205, 210, 215 };
            Vibration.CreateWaveform(pattern, amplitudes, -1);
        }
        else if(parameters == "supernova")
        {
            long[] pattern = { 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30, 30 };
            // Amplitude falls by 5 per step, from 255 down to 10.
            int[] amplitudes = { 
              255, 250, 245, 240, 235, 230, 225, 220, 215, 210, 205, 200, 195, 190, 185, 180, 175, 170, 165, 160, 155, 150, 145, 140, 135, 130, 125, 120, 115, 110, 
              105, 100, 95, 90, 85, 80, 75, 70, 65, 60, 55, 50, 45, 40, 35, 30, 25, 20, 15, 10
            };
            Vibration.CreateWaveform(pattern, amplitudes, -1 /* A repeat index of -1, plays non-repeatedly */);
        }
        else if (parameters == "second_gen_star")
        {
          long[] pattern = { 300, 150, 180, 150, 108, 150, 64};
          // Zero amplitudes give silent gaps between three decaying pulses.
          int[] amplitudes = {200, 0, 120, 0, 72, 0, 42 };
          Vibration.CreateWaveform(pattern, amplitudes, -1 /* A repeat index of -1, plays non-repeatedly */);
        }
        else if (parameters == "pin_drop")
        {
            Vibration.CreateOneShot(100, 255);
        }
        
        if (e != null)
        {
            e.parentEpisode.OnEventComplete(e.uid);
        }
    }

    void OnEnable()
    {
        bindDefaultEvents();
        EventManager.StartListening("Vibrate", Vibrate);
    }

    void OnDisable()
    {
        unbindDefaultEvents();
        EventManager.StopListening("Vibrate", Vibrate);
    }
}
