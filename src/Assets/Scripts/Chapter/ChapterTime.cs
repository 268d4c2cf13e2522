/*
 * Maps normalized animation progress to a displayed time: a number, its formatted text and a unit.
 * Sections are laid out in order of animationRelativeStartTime. Evaluate finds the section whose
 * window holds t and shapes the local progress with that section's curve. It then blends between
 * the section's start and end times, either through MicroSecondBlend or in the start unit followed
 * by promotion to a larger unit. GetStartTime and GetEndTime read the first and last sections.
 */
using UnityEngine;

[System.Serializable]
public class ChapterTime
{
    [SerializeField]
    private float _animationDuration;
    
    [SerializeField]
    public TimerUtil.TimeData _displayTime;

    [SerializeField]
    private ChapterTimeSection[] _sections;
    

    public TimerUtil.TimeData GetDisplayTime()
    {
        return _displayTime;
    }

    public float GetDuration()
    {
        return _animationDuration;
    }

    public TimerUtil.TimeData GetStartTime()
    {
        // With no sections, the method returns zero seconds instead of indexing into an empty
        // array.
        if(_sections.Length == 0)
        {
            return new TimerUtil.TimeData(0, TimerUtil.TimeUnit.Second);
        }

        return _sections[0].timelineStart;
    }

    public TimerUtil.TimeData GetEndTime()
    {
        if(_sections.Length == 0)
        {
            return new TimerUtil.TimeData(0, TimerUtil.TimeUnit.Second);
        }

        return _sections[_sections.Length-1].timelineEnd;
    }

    /// <summary>
    /// t is progress from 0 to 1 over _animationDuration. A section's window runs from its start
    /// divided by the duration up to the next section's start, or to 1 for the last section. For
    /// example, with duration 10 and starts at 0 and 4, the windows are [0,0.4] and [0.4,1], and t
    /// = 0.2 gives local progress 0.5 in the first. A t exactly on a boundary matches the earlier
    /// section.
    /// </summary>
    public TimeBlendOutput Evaluate(float t)
    {
        int n = 0;
        int len = _sections.Length;
        
        for(; n < len; n++)
        {
            ChapterTimeSection section = _sections[n];
            ChapterTimeSection nextSection = n + 1 >= len ? null : _sections[n + 1];

            float startT = section.animationRelativeStartTime / _animationDuration;
            float endT = nextSection == null ? 1 : nextSection.animationRelativeStartTime / _animationDuration;

            // Take care of duplicates timestamp selection
            if(t >= startT && t <= endT)
            {
                float minRange = section.timelineStart.value;
                float maxRange = section.timelineEnd.value;
                float lerp = Mathf.InverseLerp(startT, endT, t);
                lerp = section.curve.Evaluate(lerp);

                // Micro-second unit will handle in a different way
                //   In micro-second unit the value will have a inverse effect
                if (section.timelineStart.unit == TimerUtil.TimeUnit.MicroSecond)
                {
                    if (section.isPause)
                    {
                        // Pause sections hold at the start value and ignore progress.
                        return new TimeBlendOutput(minRange, MicroSecondBlend.Format(minRange, 0, 36, 0.6f), TimerUtil.TimeUnit.MicroSecond);
                    }
                    else
                    {
                        MicroSecondBlend blend = new MicroSecondBlend(minRange, maxRange);

                        // The numeric value is a plain lerp between start and end using the curved
                        // progress. Only the text comes from MicroSecondBlend.
                        return new TimeBlendOutput(Mathf.Lerp(minRange, maxRange, lerp), blend.Evaluate(lerp, 0, 36), TimerUtil.TimeUnit.MicroSecond);
                    }
                }

                // Convert max range to target unit
                maxRange = ConvertToUnit(maxRange, section.timelineEnd.unit, section.timelineStart.unit);

                // Example: start 30 Second and end 2 Minute. maxRange becomes 120, so lerp 0.5
                // gives 75. FindSuitableUnit turns that into 1.25 Minute and then floors it to 1
                // Minute.
                float blendedValue = minRange + (maxRange - minRange) * lerp;
                blendedValue = Mathf.Floor(blendedValue);

                TimerUtil.TimeData suitableTime = FindSuitableUnit(new TimerUtil.TimeData(blendedValue, section.timelineStart.unit));
                
                // The "#,0" format drops decimals and groups thousands, so 12345 becomes "12,345"
                // with the culture's separator.
                return new TimeBlendOutput(suitableTime.value, suitableTime.value.ToString("#,0"), suitableTime.unit);
            }
        }

        // when the playback time is out of range, provide the end of  last item for output
        if(t >= 1 && len > 0)
        {
            // Reached only when t lies past every window. The last section's end is reported,
            // promoted to a larger unit where it fits.
            ChapterTimeSection section = _sections[len - 1];
            TimerUtil.TimeData suitableTime = FindSuitableUnit(new TimerUtil.TimeData( section.timelineEnd.value, section.timelineEnd.unit));
            
            return new TimeBlendOutput(suitableTime.value, suitableTime.value.ToString("#,0"), suitableTime.unit);
        }

        // otherwise provide the default value
        return new TimeBlendOutput(0, "0", TimerUtil.TimeUnit.Second);
    }

    /// <summary>
    /// Relies on TimeUnit being ordered from smaller to larger units, because current &lt; target
    /// means converting upward. For example, 90 Second to Minute divides by ConvertToUnit(1,
    /// Minute, Second) = 60, giving 1.5. Years count as 365 days.
    /// </summary>
    private float ConvertToUnit(float value, TimerUtil.TimeUnit current, TimerUtil.TimeUnit target)
    {
        if (current == target)
        {
            return value;
        }

        // from small to big unit: divide by the big unit counted in the small one
        if (current < target)
        {
            return value / ConvertToUnit(1, target, current);
        }

        // convert from big to small unit
        while (current != target)
        {
            if (current == TimerUtil.TimeUnit.Year)
            {
                value *= 365;
                current = TimerUtil.TimeUnit.Day;
            }
            else if (current == TimerUtil.TimeUnit.Day)
            {
                value *= 24;
                current = TimerUtil.TimeUnit.Hour;
            }
            else if (current == TimerUtil.TimeUnit.Hour)
            {
                value *= 60;
                current = TimerUtil.TimeUnit.Minute;
            }
            else if (current == TimerUtil.TimeUnit.Minute)
            {
                value *= 60;
                current = TimerUtil.TimeUnit.Second;
            }
            else
            {
                // microseconds (and zero) are counted in seconds
                current = target;
            }
        }

        return value;
    }

    /// <summary>
    /// Promotes one step at a time, and each check sees the previous result. For example, 7200
    /// Second becomes 120 Minute and then 2 Hour. Values left in Second keep their fraction, while
    /// all larger units are floored. MicroSecond passes through unchanged.
    /// </summary>
    private static TimerUtil.TimeData FindSuitableUnit(TimerUtil.TimeData data)
    {
        TimerUtil.TimeData time = data;

        // if unit number exceeds the maximum of its term,
        // convert to higher units
        if(time.unit == TimerUtil.TimeUnit.Second && time.value >= 60)
        {
            time.value /= 60;
            time.unit = TimerUtil.TimeUnit.Minute;
        }

        if (time.unit == TimerUtil.TimeUnit.Minute && time.value >= 60)
        {
            time.value /= 60;
            time.unit = TimerUtil.TimeUnit.Hour;
        }

        if (time.unit == TimerUtil.TimeUnit.Hour && time.value >= 24)
        {
            time.value /= 24;
            time.unit = TimerUtil.TimeUnit.Day;
        }

        if (time.unit == TimerUtil.TimeUnit.Day && time.value >= 365)
        {
            time.value /= 365;
            time.unit = TimerUtil.TimeUnit.Year;
        }

        if (time.unit != TimerUtil.TimeUnit.Second)
        {
            time.value = Mathf.Floor(time.value);
        }

        return time;
    }

}

[System.Serializable]
public class ChapterTimeSection
{
    /// <summary>
    /// animationRelativeStartTime is in the same units as _animationDuration. isPause is read only
    /// for MicroSecond sections.
    /// </summary>
    public string name;
    public float animationRelativeStartTime;
    public TimerUtil.TimeData timelineStart;
    public TimerUtil.TimeData timelineEnd;
    public AnimationCurve curve;
    public bool isPause;
    
}
