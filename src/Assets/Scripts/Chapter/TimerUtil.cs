using System;

/// <summary>
/// Times on the history of the universe: a value and its unit.
/// </summary>
public static class TimerUtil
{
    public enum TimeUnit
    {
        Zero,
        MicroSecond,
        Second,
        Minute,
        Hour,
        Day,
        Year
    }

    [Serializable]
    public struct TimeData
    {
        public float value;
        public TimeUnit unit;

        public TimeData(float value, TimeUnit unit)
        {
            this.value = value;
            this.unit = unit;
        }

        // the value as displayed: thousands grouped, no needless decimals
        public string GetValue()
        {
            return double.Parse(value.ToString()).ToString("#,0.##");
        }
    }
}
