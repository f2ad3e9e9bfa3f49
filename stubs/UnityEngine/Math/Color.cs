// Stand-in for Unity's Color: an RGBA float colour with Unity's constants, operators, Lerp and conversions.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Color : IEquatable<Color>
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public Color(float r, float g, float b)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = 1f;
		}

		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return r;
					case 1: return g;
					case 2: return b;
					case 3: return a;
					default: throw new IndexOutOfRangeException("Invalid Color index(" + index + ")!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: r = value; break;
					case 1: g = value; break;
					case 2: b = value; break;
					case 3: a = value; break;
					default: throw new IndexOutOfRangeException("Invalid Color index(" + index + ")!");
				}
			}
		}

		public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
		public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
		public static Color blue { get { return new Color(0f, 0f, 1f, 1f); } }
		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
		public static Color yellow { get { return new Color(1f, 0.92156863f, 0.015686275f, 1f); } }
		public static Color cyan { get { return new Color(0f, 1f, 1f, 1f); } }
		public static Color magenta { get { return new Color(1f, 0f, 1f, 1f); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
		public static Color grey { get { return new Color(0.5f, 0.5f, 0.5f, 1f); } }
		public static Color clear { get { return new Color(0f, 0f, 0f, 0f); } }

		public float grayscale { get { return 0.299f * r + 0.587f * g + 0.114f * b; } }
		public float maxColorComponent { get { return Math.Max(Math.Max(r, g), b); } }

		public static Color Lerp(Color a, Color b, float t)
		{
			return LerpUnclamped(a, b, Mathf.Clamp01(t));
		}

		public static Color LerpUnclamped(Color a, Color b, float t)
		{
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
		{
			float aMax = Math.Max(rgbColor.r, Math.Max(rgbColor.g, rgbColor.b));
			float aMin = Math.Min(rgbColor.r, Math.Min(rgbColor.g, rgbColor.b));
			float aDelta = aMax - aMin;
			V = aMax;
			S = aMax > 0f ? aDelta / aMax : 0f;
			if (aDelta <= 0f)
			{
				H = 0f;
				return;
			}
			float aHue;
			if (aMax == rgbColor.r)
			{
				aHue = (rgbColor.g - rgbColor.b) / aDelta;
			}
			else if (aMax == rgbColor.g)
			{
				aHue = 2f + (rgbColor.b - rgbColor.r) / aDelta;
			}
			else
			{
				aHue = 4f + (rgbColor.r - rgbColor.g) / aDelta;
			}
			aHue /= 6f;
			if (aHue < 0f)
			{
				aHue += 1f;
			}
			H = aHue;
		}

		public static Color HSVToRGB(float H, float S, float V)
		{
			return HSVToRGB(H, S, V, true);
		}

		public static Color HSVToRGB(float H, float S, float V, bool hdr)
		{
			Color aResult = white;
			if (S == 0f)
			{
				aResult.r = V;
				aResult.g = V;
				aResult.b = V;
				return aResult;
			}
			if (V == 0f)
			{
				aResult.r = 0f;
				aResult.g = 0f;
				aResult.b = 0f;
				return aResult;
			}
			float aH = H * 6f;
			int aSector = (int)Math.Floor(aH);
			float aFraction = aH - aSector;
			float aP = V * (1f - S);
			float aQ = V * (1f - S * aFraction);
			float aT = V * (1f - S * (1f - aFraction));
			switch (((aSector % 6) + 6) % 6)
			{
				case 0: aResult.r = V; aResult.g = aT; aResult.b = aP; break;
				case 1: aResult.r = aQ; aResult.g = V; aResult.b = aP; break;
				case 2: aResult.r = aP; aResult.g = V; aResult.b = aT; break;
				case 3: aResult.r = aP; aResult.g = aQ; aResult.b = V; break;
				case 4: aResult.r = aT; aResult.g = aP; aResult.b = V; break;
				default: aResult.r = V; aResult.g = aP; aResult.b = aQ; break;
			}
			if (!hdr)
			{
				aResult.r = Mathf.Clamp01(aResult.r);
				aResult.g = Mathf.Clamp01(aResult.g);
				aResult.b = Mathf.Clamp01(aResult.b);
			}
			return aResult;
		}

		public static Color operator +(Color a, Color b) { return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a); }
		public static Color operator -(Color a, Color b) { return new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a); }
		public static Color operator *(Color a, Color b) { return new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a); }
		public static Color operator *(Color a, float b) { return new Color(a.r * b, a.g * b, a.b * b, a.a * b); }
		public static Color operator *(float b, Color a) { return new Color(a.r * b, a.g * b, a.b * b, a.a * b); }
		public static Color operator /(Color a, float b) { return new Color(a.r / b, a.g / b, a.b / b, a.a / b); }

		public static bool operator ==(Color lhs, Color rhs)
		{
			return (Vector4)lhs == (Vector4)rhs;
		}

		public static bool operator !=(Color lhs, Color rhs)
		{
			return !(lhs == rhs);
		}

		public static implicit operator Vector4(Color c) { return new Vector4(c.r, c.g, c.b, c.a); }
		public static implicit operator Color(Vector4 v) { return new Color(v.x, v.y, v.z, v.w); }

		public override bool Equals(object other)
		{
			return other is Color && Equals((Color)other);
		}

		public bool Equals(Color other)
		{
			return r == other.r && g == other.g && b == other.b && a == other.a;
		}

		public override int GetHashCode()
		{
			return ((Vector4)this).GetHashCode();
		}

		public override string ToString()
		{
			return ToString("F3");
		}

		public string ToString(string format)
		{
			return string.Format(CultureInfo.InvariantCulture, "RGBA({0}, {1}, {2}, {3})", r.ToString(format, CultureInfo.InvariantCulture), g.ToString(format, CultureInfo.InvariantCulture), b.ToString(format, CultureInfo.InvariantCulture), a.ToString(format, CultureInfo.InvariantCulture));
		}
	}
}
