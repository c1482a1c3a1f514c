// Stand-in for Unity's maths types (not Unity's code): y up, z forward, angles in degrees.
using N = System.Numerics;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero => new Vector3(0f, 0f, 0f);
		public static Vector3 one => new Vector3(1f, 1f, 1f);
		public static Vector3 up => new Vector3(0f, 1f, 0f);
		public static Vector3 down => new Vector3(0f, -1f, 0f);
		public static Vector3 forward => new Vector3(0f, 0f, 1f);
		public static Vector3 back => new Vector3(0f, 0f, -1f);
		public static Vector3 right => new Vector3(1f, 0f, 0f);

		public float magnitude => ((N.Vector3)this).Length();
		public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

		public static implicit operator N.Vector3(Vector3 v) => new N.Vector3(v.x, v.y, v.z);
		public static implicit operator Vector3(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
		public static Vector3 operator +(Vector3 a, Vector3 b) => N.Vector3.Add(a, b);
		public static Vector3 operator -(Vector3 a, Vector3 b) => N.Vector3.Subtract(a, b);
		public static Vector3 operator -(Vector3 a) => -(N.Vector3)a;
		public static Vector3 operator *(Vector3 a, float d) => (N.Vector3)a * d;
		public static Vector3 operator *(float d, Vector3 a) => (N.Vector3)a * d;
		public static Vector3 operator /(Vector3 a, float d) => (N.Vector3)a / d;

		public static Vector3 Scale(Vector3 a, Vector3 b) => (N.Vector3)a * b;
		public static Vector3 Cross(Vector3 a, Vector3 b) => N.Vector3.Cross(a, b);
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => N.Vector3.Lerp(a, b, Mathf.Clamp01(t));
		public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
	}

	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public static Quaternion identity => N.Quaternion.Identity;

		public static implicit operator N.Quaternion(Quaternion q) => new N.Quaternion(q.x, q.y, q.z, q.w);
		public static implicit operator Quaternion(N.Quaternion q) => new Quaternion { x = q.X, y = q.Y, z = q.Z, w = q.W };
		public static Quaternion operator *(Quaternion a, Quaternion b) => N.Quaternion.Multiply(a, b);
		public static Vector3 operator *(Quaternion q, Vector3 v) => N.Vector3.Transform(v, q);

		public static Quaternion Inverse(Quaternion q) => N.Quaternion.Inverse(q);
		public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => N.Quaternion.Lerp(a, b, Mathf.Clamp01(t));
		public static Quaternion AngleAxis(float angle, Vector3 axis) => N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(axis), angle * Mathf.Deg2Rad);

		// Z first, then X, then Y.
		public static Quaternion Euler(Vector3 e) => N.Quaternion.CreateFromYawPitchRoll(e.y * Mathf.Deg2Rad, e.x * Mathf.Deg2Rad, e.z * Mathf.Deg2Rad);

		/// <summary>
		/// A zero forward, or one parallel to upwards, gives NaN components here, while Unity's
		/// LookRotation returns a usable rotation (identity, with a logged message, for a zero
		/// forward).
		/// </summary>
		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			N.Vector3 z = N.Vector3.Normalize(forward);
			N.Vector3 x = N.Vector3.Normalize(N.Vector3.Cross(upwards, z));
			N.Vector3 y = N.Vector3.Cross(z, x);
			return N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(x.X, x.Y, x.Z, 0f, y.X, y.Y, y.Z, 0f, z.X, z.Y, z.Z, 0f, 0f, 0f, 0f, 1f));
		}

		public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

		public Vector3 eulerAngles
		{
			get
			{
				float ex = Mathf.Asin(Mathf.Clamp(-2f * (y * z - w * x), -1f, 1f));
				float ey = Mathf.Atan2(2f * (x * z + w * y), 1f - 2f * (x * x + y * y));
				float ez = Mathf.Atan2(2f * (x * y + w * z), 1f - 2f * (x * x + z * z));
				return new Vector3(Mathf.Repeat(ex * Mathf.Rad2Deg, 360f), Mathf.Repeat(ey * Mathf.Rad2Deg, 360f), Mathf.Repeat(ez * Mathf.Rad2Deg, 360f));
			}
		}
	}

	public struct Color32
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;

		public Color32(byte r, byte g, byte b, byte a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	public struct Ray
	{
		public Vector3 origin;
		public Vector3 direction;
	}

	public static class Mathf
	{
		public const float PI = System.MathF.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static float Sin(float f) => System.MathF.Sin(f);
		public static float Cos(float f) => System.MathF.Cos(f);
		public static float Asin(float f) => System.MathF.Asin(f);
		public static float Atan2(float y, float x) => System.MathF.Atan2(y, x);
		public static float Sqrt(float f) => System.MathF.Sqrt(f);
		public static float Abs(float f) => System.MathF.Abs(f);
		public static float Tan(float f) => System.MathF.Tan(f);
		public static float Min(float a, float b) => System.MathF.Min(a, b);
		public static float Max(float a, float b) => System.MathF.Max(a, b);
		/// <summary>
		/// System.Math.Clamp throws when min is greater than max, whereas Unity's Mathf.Clamp
		/// returns a value without throwing.
		/// </summary>
		public static float Clamp(float value, float min, float max) => System.Math.Clamp(value, min, max);
		public static float Clamp01(float value) => Clamp(value, 0f, 1f);
		public static float Repeat(float t, float length) => t - System.MathF.Floor(t / length) * length;
	}

	public static class Random
	{
		private static System.Random _random = new System.Random();

		public static int Range(int min, int max) => _random.Next(min, max);
	}
}
