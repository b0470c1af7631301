using System;
using System.Globalization;

/// <summary>
/// A vector of doubles for positions that need more precision than Vector3 holds. Converts to and
/// from UnityEngine.Vector3 implicitly.
/// </summary>
public struct Vector3d
{
	[EcmaScript.ExposedMember]
	public double x;
	[EcmaScript.ExposedMember]
	public double y;
	[EcmaScript.ExposedMember]
	public double z;

	public Vector3d(double x, double y, double z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public static Vector3d zero { get { return new Vector3d(0, 0, 0); } }
	public static Vector3d up { get { return new Vector3d(0, 1, 0); } }
	public static Vector3d right { get { return new Vector3d(1, 0, 0); } }
	public static Vector3d forward { get { return new Vector3d(0, 0, 1); } }

	public double sqrMagnitude { get { return x * x + y * y + z * z; } }

	[EcmaScript.ExposedMember]
	public double magnitude { get { return Math.Sqrt(sqrMagnitude); } }

	/// <summary>
	/// The unit vector in the same direction; the zero vector stays zero.
	/// </summary>
	public Vector3d normalized
	{
		get
		{
			double m = magnitude;
			return m > 0 ? this / m : zero;
		}
	}

	public UnityEngine.Vector3 ToVector3()
	{
		return new UnityEngine.Vector3((float)x, (float)y, (float)z);
	}

	public static double Dot(Vector3d a, Vector3d b)
	{
		return a.x * b.x + a.y * b.y + a.z * b.z;
	}

	public static Vector3d Cross(Vector3d a, Vector3d b)
	{
		return new Vector3d(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
	}

	/// <summary>
	/// Straight-line blend; t is clamped to 0..1.
	/// </summary>
	public static Vector3d Lerp(Vector3d a, Vector3d b, double t)
	{
		t = Math.Max(0, Math.Min(1, t));
		return a + (b - a) * t;
	}

	/// <summary>
	/// Turns a towards b through the angle between them while the length blends linearly; t is
	/// clamped to 0..1. Parallel, opposite or zero vectors blend in a straight line.
	/// </summary>
	public static Vector3d Slerp(Vector3d a, Vector3d b, double t)
	{
		t = Math.Max(0, Math.Min(1, t));
		double aLength = a.magnitude;
		double bLength = b.magnitude;
		if (aLength == 0 || bLength == 0)
		{
			return Lerp(a, b, t);
		}
		Vector3d aDir = a / aLength;
		Vector3d bDir = b / bLength;
		double cos = Math.Max(-1, Math.Min(1, Dot(aDir, bDir)));
		Vector3d perpendicular = bDir - aDir * cos;
		if (perpendicular.sqrMagnitude < 1e-24)
		{
			return Lerp(a, b, t);
		}
		double angle = Math.Acos(cos) * t;
		Vector3d direction = aDir * Math.Cos(angle) + perpendicular.normalized * Math.Sin(angle);
		return direction * (aLength + (bLength - aLength) * t);
	}

	public static Vector3d operator +(Vector3d a, Vector3d b)
	{
		return new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z);
	}

	public static Vector3d operator -(Vector3d a, Vector3d b)
	{
		return new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z);
	}

	public static Vector3d operator -(Vector3d a)
	{
		return new Vector3d(-a.x, -a.y, -a.z);
	}

	public static Vector3d operator *(Vector3d a, double d)
	{
		return new Vector3d(a.x * d, a.y * d, a.z * d);
	}

	public static Vector3d operator *(double d, Vector3d a)
	{
		return new Vector3d(a.x * d, a.y * d, a.z * d);
	}

	public static Vector3d operator /(Vector3d a, double d)
	{
		return new Vector3d(a.x / d, a.y / d, a.z / d);
	}

	public static bool operator ==(Vector3d a, Vector3d b)
	{
		return a.x == b.x && a.y == b.y && a.z == b.z;
	}

	public static bool operator !=(Vector3d a, Vector3d b)
	{
		return !(a == b);
	}

	public static implicit operator UnityEngine.Vector3(Vector3d v)
	{
		return v.ToVector3();
	}

	public static implicit operator Vector3d(UnityEngine.Vector3 v)
	{
		return new Vector3d(v.x, v.y, v.z);
	}

	public override bool Equals(object obj)
	{
		return obj is Vector3d && this == (Vector3d)obj;
	}

	public override int GetHashCode()
	{
		return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
	}

	/// <summary>
	/// "(x, y, z)" in the invariant culture.
	/// </summary>
	public override string ToString()
	{
		return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", x, y, z);
	}
}
