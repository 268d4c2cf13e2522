using UnityEngine;

/// <summary>
/// A noise sample: the gradient of the noise (its derivative along x, y and z).
/// </summary>
public struct NoiseSample {
	public Vector3 derivative;

	public static NoiseSample operator *(NoiseSample a, float b) {
		a.derivative *= b;
		return a;
	}
}

/// <summary>
/// Gradient (Perlin) noise, sampled for its analytic derivative.
/// </summary>
public static class Noise {

	private static readonly int[] hash = CreateHash();

	private static readonly Vector3[] gradients = {
		new Vector3(1, 1, 0), new Vector3(-1, 1, 0), new Vector3(1, -1, 0), new Vector3(-1, -1, 0),
		new Vector3(1, 0, 1), new Vector3(-1, 0, 1), new Vector3(1, 0, -1), new Vector3(-1, 0, -1),
		new Vector3(0, 1, 1), new Vector3(0, -1, 1), new Vector3(0, 1, -1), new Vector3(0, -1, -1)
	};

	private static int[] CreateHash() {
		// a fixed permutation of 0..255, repeated so that lookups never wrap
		var random = new System.Random(1);
		int[] p = new int[512];
		for (int i = 0; i < 256; i++) p[i] = i;
		for (int i = 255; i > 0; i--) {
			int j = random.Next(i + 1);
			int t = p[i]; p[i] = p[j]; p[j] = t;
		}
		for (int i = 0; i < 256; i++) p[256 + i] = p[i];
		return p;
	}

	private static float Smooth(float t) {
		return t * t * t * (t * (t * 6f - 15f) + 10f);
	}

	private static float SmoothDerivative(float t) {
		return 30f * t * t * (t * (t - 2f) + 1f);
	}

	private static Vector3 Gradient(int x, int y, int z) {
		return gradients[hash[hash[hash[x] + y] + z] % 12];
	}

	public static NoiseSample Perlin3D(Vector3 point, float frequency) {
		point *= frequency;
		int ix = Mathf.FloorToInt(point.x), iy = Mathf.FloorToInt(point.y), iz = Mathf.FloorToInt(point.z);
		float tx0 = point.x - ix, ty0 = point.y - iy, tz0 = point.z - iz;
		float tx1 = tx0 - 1f, ty1 = ty0 - 1f, tz1 = tz0 - 1f;
		ix &= 255; iy &= 255; iz &= 255;

		Vector3 g000 = Gradient(ix, iy, iz), g100 = Gradient(ix + 1, iy, iz);
		Vector3 g010 = Gradient(ix, iy + 1, iz), g110 = Gradient(ix + 1, iy + 1, iz);
		Vector3 g001 = Gradient(ix, iy, iz + 1), g101 = Gradient(ix + 1, iy, iz + 1);
		Vector3 g011 = Gradient(ix, iy + 1, iz + 1), g111 = Gradient(ix + 1, iy + 1, iz + 1);

		float v000 = Vector3.Dot(g000, new Vector3(tx0, ty0, tz0)), v100 = Vector3.Dot(g100, new Vector3(tx1, ty0, tz0));
		float v010 = Vector3.Dot(g010, new Vector3(tx0, ty1, tz0)), v110 = Vector3.Dot(g110, new Vector3(tx1, ty1, tz0));
		float v001 = Vector3.Dot(g001, new Vector3(tx0, ty0, tz1)), v101 = Vector3.Dot(g101, new Vector3(tx1, ty0, tz1));
		float v011 = Vector3.Dot(g011, new Vector3(tx0, ty1, tz1)), v111 = Vector3.Dot(g111, new Vector3(tx1, ty1, tz1));

		// trilinear blend of the corner values: a + b x + c y + d z + e xy + f xz + g yz + h xyz;
		// its derivative takes both the corner gradients and the blend weights into account
		float b = v100 - v000, c = v010 - v000, d = v001 - v000;
		float e = v110 - v010 - b, f = v101 - v001 - b, g = v011 - v001 - c;
		float h = v111 - v011 - v101 + v001 - v110 + v010 + v100 - v000;
		Vector3 da = g000, db = g100 - g000, dc = g010 - g000, dd = g001 - g000;
		Vector3 de = g110 - g010 - db, df = g101 - g001 - db, dg = g011 - g001 - dc;
		Vector3 dh = g111 - g011 - g101 + g001 - g110 + g010 + g100 - g000;

		float tx = Smooth(tx0), ty = Smooth(ty0), tz = Smooth(tz0);
		float dtx = SmoothDerivative(tx0), dty = SmoothDerivative(ty0), dtz = SmoothDerivative(tz0);

		NoiseSample sample;
		sample.derivative = da + db * tx + (dc + de * tx) * ty + (dd + df * tx + (dg + dh * tx) * ty) * tz;
		sample.derivative.x += (b + e * ty + (f + h * ty) * tz) * dtx;
		sample.derivative.y += (c + e * tx + (g + h * tx) * tz) * dty;
		sample.derivative.z += (d + f * tx + (g + h * tx) * ty) * dtz;
		sample.derivative *= frequency;
		return sample;
	}
}
