/*
 * Turns a progress value t from 0 to 1 into a displayed duration that climbs from a start time to
 * an end time through a sequence of unit sections, such as seconds, then minutes, then hours.
 * TimeBlend picks the section that holds t, eases within it along that section's curve, and
 * returns the number with its unit in a TimeBlendOutput. GetUnitString supplies the localised unit
 * label. Sections in MicroSecond units go to MicroSecondBlend, which steps through powers of ten
 * and prints fractions by their leading significant digits.
 */
using System;
using System.Text;
using UnityEngine;

public struct TimeBlendOutput
{
	public readonly float rawValue;
	public readonly string value;
	public readonly TimerUtil.TimeUnit unit;

	public TimeBlendOutput(float rawValue, string value, TimerUtil.TimeUnit unit)
	{
		this.rawValue = rawValue;
		this.value = value;
		this.unit = unit;
	}

	public static string GetUnitString(float value, TimerUtil.TimeUnit unit)
	{
		switch (unit)
		{
		case TimerUtil.TimeUnit.Minute:
			// Only a value of exactly 1 takes the singular key, so 0 and fractions such as 1.5 use
			// the plural.
			return Localisation.LocalisationController.instance.GetString(value == 1 ? "UnitMinute" : "UnitMinutes");
		case TimerUtil.TimeUnit.Hour:
			return Localisation.LocalisationController.instance.GetString(value == 1 ? "UnitHour" : "UnitHours");
		case TimerUtil.TimeUnit.Day:
			return Localisation.LocalisationController.instance.GetString(value == 1 ? "UnitDay" : "UnitDays");
		case TimerUtil.TimeUnit.Year:
			return Localisation.LocalisationController.instance.GetString(value == 1 ? "UnitYear" : "UnitYears");
		// Second and every unit not listed, including MicroSecond, use the seconds keys.
		default:
			return Localisation.LocalisationController.instance.GetString(value == 1 ? "UnitSecond" : "UnitSeconds");
		}
	}
}

[Serializable]
public class TimeBlend
{
	[Serializable]
	private class TimeBlendSection
	{
		public float startRatio;
		public TimerUtil.TimeUnit unit;

		public AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);
		/// <summary>
		/// -1 means no explicit value. It is used both for an unset section start and for an unset
		/// end.
		/// </summary>
		public float endValue = -1;
	}

	[SerializeField] private TimeBlendSection[] _sections;

	public TimeBlendOutput Evaluate(TimerUtil.TimeData start, TimerUtil.TimeData end, float t)
	{
		float nextStartRatio = 1;
		float sectionEnd = -1;
		TimeBlendSection section  = _sections[0];
		// Expects ascending startRatio values and ends on the last section whose startRatio is at
		// most t. After a break, nextStartRatio and sectionEnd come from the following section. If
		// t passes every start they hold 1 and the last section's own endValue, and with one
		// section they stay 1 and -1.
		for (int i = 0, len = _sections.Length - 1; i < len; ++i)
		{
			TimeBlendSection nextSection = _sections[i + 1];

			nextStartRatio = nextSection.startRatio;
			sectionEnd = nextSection.endValue;

			if (nextSection.startRatio > t)
			{
				break;
			}

			section = nextSection;
			nextStartRatio = 1;
		}

		// Example: sections Second at 0 and Minute at 0.5, both with endValue -1, start 0 and end
		// 5 minutes. At t 0.25 the first section runs from 0 to 60 and gives 30. At t 0.75 the
		// second section starts at 1, ends at 5 and gives 3.
		float sectionStart = section == _sections[0] ? start.value : (section.endValue > -Mathf.Epsilon ? section.endValue : 1);

		if (sectionEnd <= 0)
		{
			sectionEnd = GetEndValue(section.unit, end);
		}

		// Clamping keeps the curve input within 0–1 even when t lies outside the section.
		float curveValue = section.curve.Evaluate(Mathf.Clamp01((t - section.startRatio) / (nextStartRatio - section.startRatio)));

		if (section.unit == TimerUtil.TimeUnit.MicroSecond)
		{
			MicroSecondBlend mSec = new MicroSecondBlend(start.value, sectionEnd);
			// The raw value lerps straight from start.value and ignores sectionStart.
			return new TimeBlendOutput(Mathf.Lerp(start.value, sectionEnd, curveValue), mSec.Evaluate(curveValue), TimerUtil.TimeUnit.MicroSecond);
		}

		float output = sectionStart + ((sectionEnd - sectionStart) * curveValue);
		// Flooring shows whole units only. "#,0" adds the current culture's group separators and
		// no decimals.
		output = Mathf.Floor(output);
		return new TimeBlendOutput(output, output.ToString("#,0"), section.unit);
	}

	public float GetEndValue(TimerUtil.TimeUnit unit, TimerUtil.TimeData end)
	{
		// In the end's own unit the section runs up to the real end. Otherwise it fills the whole
		// larger unit, such as 60 seconds or 24 hours.
		if (unit == end.unit)
		{
			return end.value;
		}
		switch (unit)
		{
		case TimerUtil.TimeUnit.MicroSecond:
			return 1;
		case TimerUtil.TimeUnit.Second:
			return 60;
		case TimerUtil.TimeUnit.Minute:
			return 60;
		case TimerUtil.TimeUnit.Hour:
			return 24;
		case TimerUtil.TimeUnit.Day:
			return 365;
		// Year and any other unit fall back to the end value.
		default:
			return end.value;
		}
	}
}

public struct MicroSecondBlend
{
	private readonly float _start;
	private readonly float _deltaPerStep;

	public MicroSecondBlend(float start, float end)
	{
		_start = start;
		int steps = 0;
		float time = _start;
		// Counts how many tenfold steps lift start to at least end. Example: start 0.001 and end 1
		// take about three steps, which makes _deltaPerStep 0.5. A start of 0 or less, or one
		// already at end or above, leaves steps at 0.
		while (time > 0 && time < end)
		{
			time *= 10;
			steps++;
		}
		_deltaPerStep = 1f / (steps - 1);
	}

	public string GetValue(int extendedDecimals = 0, int maxDecimals = 36)
	{
		return Format(_start, extendedDecimals, maxDecimals);
	}

	public string Evaluate(float delta, int extendedDecimals = 0, int maxDecimals = 36)
	{
		// Example with _start 0.001 and _deltaPerStep 0.5: delta 0.25 falls in step 0 and blends
		// halfway from 0.001 toward 0.01, giving 0.0055.
		int step = Mathf.FloorToInt(delta / _deltaPerStep);
		float start = _start * Mathf.Pow(10, step);
		float end = _start * Mathf.Pow(10, step + 1);
		float stepT = (delta % _deltaPerStep) / _deltaPerStep;
		return Format(Mathf.Lerp(start, end, stepT), extendedDecimals, maxDecimals);
	}

	public static string Format(float time, int extendedDecimals = 0, int maxDecimals = 36, float shift = 0)
	{
		if (time < 1)
		{
			StringBuilder sb = new StringBuilder("0.");
			float d = time;
			int i = 0;
			int extended = 0;
			for (; i < maxDecimals; ++i)
			{
				// Moves the next decimal digit into the integer part. shift is added before
				// flooring.
				d = 10 * (d - Mathf.Floor(d));
				int n = Mathf.FloorToInt(d + shift);
				sb.Append(n);

				if (extended == 0 && n > 0)
				{
					extended++;
				}
				else if (extended > 0)
				{
					extended++;
				}

				// Counting starts at the first non-zero digit, so extendedDecimals 0 stops right
				// after it: 0.0055 prints as 0.005.
				if (extended > extendedDecimals)
				{
					break;
				}
			}

			if (i >= maxDecimals)
			{
				// If no non-zero digit appears within maxDecimals, as with 0, the result is "0".
				return "0";
			}

			return sb.ToString();
		}

		return time.ToString();
	}
}
