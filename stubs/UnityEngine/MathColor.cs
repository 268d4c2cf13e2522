// Stand-in for UnityEngine's Color, Color32, ColorUtility and Gradient (real math, no engine here).
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1) { }
        public static Color white => new Color(1, 1, 1, 1);
        public static Color black => new Color(0, 0, 0, 1);
        public static Color red => new Color(1, 0, 0, 1);
        public static Color green => new Color(0, 1, 0, 1);
        public static Color blue => new Color(0, 0, 1, 1);
        public static Color yellow => new Color(1, 0.921568632f, 0.0156862754f, 1);
        public static Color Lerp(Color x, Color y, float t) => LerpUnclamped(x, y, Mathf.Clamp01(t));
        public static Color LerpUnclamped(Color x, Color y, float t) =>
            new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        public static Color operator *(Color x, Color y) => new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
        public static Color operator *(Color x, float d) => new Color(x.r * d, x.g * d, x.b * d, x.a * d);
        public static Color operator *(float d, Color x) => x * d;
        public static bool operator ==(Color x, Color y) => (Vector4)x == (Vector4)y;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);
        public static implicit operator Color(Vector4 v) => new Color(v.x, v.y, v.z, v.w);
        public bool Equals(Color o) => r == o.r && g == o.g && b == o.b && a == o.a;
        public override bool Equals(object o) => o is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        public override string ToString() => FormattableString.Invariant($"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})");
    }

    [Serializable]
    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        static byte B(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
        public static implicit operator Color32(Color c) => new Color32(B(c.r), B(c.g), B(c.b), B(c.a));
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    public static class ColorUtility
    {
        static readonly (string, string)[] Named =
        {
            ("red", "f00"), ("cyan", "0ff"), ("blue", "00f"), ("darkblue", "0000a0"), ("lightblue", "add8e6"),
            ("purple", "800080"), ("yellow", "ff0"), ("lime", "0f0"), ("fuchsia", "f0f"), ("white", "fff"),
            ("silver", "c0c0c0"), ("grey", "808080"), ("gray", "808080"), ("black", "000"), ("orange", "ffa500"),
            ("brown", "a52a2a"), ("maroon", "800000"), ("green", "008000"), ("olive", "808000"), ("navy", "000080"),
            ("teal", "008080"), ("aqua", "0ff"), ("magenta", "f0f"),
        };

        public static bool TryParseHtmlString(string s, out Color color)
        {
            color = new Color(0, 0, 0, 1);
            if (string.IsNullOrEmpty(s)) return false;
            s = s.Trim();
            string hex = null;
            if (s[0] == '#') hex = s.Substring(1);
            else foreach (var (n, h) in Named) if (string.Equals(n, s, StringComparison.OrdinalIgnoreCase)) hex = h;
            if (hex == null || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _)) return false;
            if (hex.Length == 3 || hex.Length == 4)
            {
                var e = "";
                foreach (var ch in hex) e += new string(ch, 2);
                hex = e;
            }
            if (hex.Length != 6 && hex.Length != 8) return false;
            float P(int i) => Convert.ToInt32(hex.Substring(i, 2), 16) / 255f;
            color = new Color(P(0), P(2), P(4), hex.Length == 8 ? P(6) : 1);
            return true;
        }
    }

    public enum GradientMode { Blend, Fixed }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    // Keys are public fields (Unity has properties) so that JsonUtility fills them from data files.
    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// Both key arrays are live fields, so writing an element, as in gradient.colorKeys[0].time
        /// = 0.5f, changes the gradient at once; in Unity colorKeys and alphaKeys return copies,
        /// and such a write is lost unless the array is assigned back.
        /// </summary>
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
        public GradientMode mode = GradientMode.Blend;

        public Color Evaluate(float t)
        {
            t = Mathf.Clamp01(t);
            var ck = colorKeys ?? new GradientColorKey[0];
            var ak = alphaKeys ?? new GradientAlphaKey[0];
            var c = Sample(ck.Length, i => ck[i].time, i => (Vector4)ck[i].color, t, Color.white);
            var a = Sample(ak.Length, i => ak[i].time, i => new Vector4(ak[i].alpha, 0, 0, 0), t, Vector4.one);
            return new Color(c.x, c.y, c.z, a.x);
        }

        Vector4 Sample(int n, Func<int, float> time, Func<int, Vector4> val, float t, Vector4 none)
        {
            if (n == 0) return none;
            if (t <= time(0)) return val(0);
            for (int i = 1; i < n; i++)
            {
                if (t > time(i)) continue;
                if (mode == GradientMode.Fixed) return val(i);
                float span = time(i) - time(i - 1);
                return Vector4.LerpUnclamped(val(i - 1), val(i), span <= 0 ? 1 : (t - time(i - 1)) / span);
            }
            return val(n - 1);
        }
    }
}
