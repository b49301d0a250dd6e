// Stands in for Managed DirectX 1.1 (Microsoft.DirectX) here: the vector and matrix math the
// editor calls, computed for real.
using System;

namespace Microsoft.DirectX
{
	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float valueX, float valueY, float valueZ)
		{
			X = valueX;
			Y = valueY;
			Z = valueZ;
		}

		public static Vector3 Empty
		{
			get
			{
				return new Vector3();
			}
		}

		public static Vector3 operator +(Vector3 left, Vector3 right)
		{
			return new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
		}

		public static Vector3 operator -(Vector3 left, Vector3 right)
		{
			return new Vector3(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
		}

		public static Vector3 operator *(Vector3 left, float right)
		{
			return new Vector3(left.X * right, left.Y * right, left.Z * right);
		}

		public static Vector3 operator *(float left, Vector3 right)
		{
			return right * left;
		}

		public static Vector3 Cross(Vector3 left, Vector3 right)
		{
			return new Vector3(left.Y * right.Z - left.Z * right.Y,
				left.Z * right.X - left.X * right.Z,
				left.X * right.Y - left.Y * right.X);
		}

		/// <summary>
		/// Internal in this stub, so only code in its own assembly can call it. The Managed DirectX
		/// Vector3.Dot is public.
		/// </summary>
		internal static float Dot(Vector3 left, Vector3 right)
		{
			return left.X * right.X + left.Y * right.Y + left.Z * right.Z;
		}

		public float Length()
		{
			return (float)Math.Sqrt(Dot(this, this));
		}

		// A zero vector stays zero.
		public void Normalize()
		{
			float length = Length();
			if (length != 0)
			{
				this = this * (1 / length);
			}
		}
	}

	public struct Vector2
	{
		public float X;
		public float Y;
	}

	/// <summary>
	/// Row vectors times the matrix, as Direct3D does: the translation sits in M41 to M43.
	/// </summary>
	public struct Matrix
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public static Matrix Identity
		{
			get
			{
				Matrix m = new Matrix();
				m.M11 = m.M22 = m.M33 = m.M44 = 1;
				return m;
			}
		}

		public static Matrix Translation(Vector3 offset)
		{
			Matrix m = Identity;
			m.M41 = offset.X;
			m.M42 = offset.Y;
			m.M43 = offset.Z;
			return m;
		}

		public static Matrix Invert(Matrix source)
		{
			System.Numerics.Matrix4x4 inverse;
			System.Numerics.Matrix4x4.Invert(new System.Numerics.Matrix4x4(
				source.M11, source.M12, source.M13, source.M14,
				source.M21, source.M22, source.M23, source.M24,
				source.M31, source.M32, source.M33, source.M34,
				source.M41, source.M42, source.M43, source.M44), out inverse);
			Matrix m;
			m.M11 = inverse.M11; m.M12 = inverse.M12; m.M13 = inverse.M13; m.M14 = inverse.M14;
			m.M21 = inverse.M21; m.M22 = inverse.M22; m.M23 = inverse.M23; m.M24 = inverse.M24;
			m.M31 = inverse.M31; m.M32 = inverse.M32; m.M33 = inverse.M33; m.M34 = inverse.M34;
			m.M41 = inverse.M41; m.M42 = inverse.M42; m.M43 = inverse.M43; m.M44 = inverse.M44;
			return m;
		}

		// Left-handed projection: view-space z from znearPlane to zfarPlane maps to depth 0 to 1.
		public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znearPlane, float zfarPlane)
		{
			float yScale = 1 / (float)Math.Tan(fieldOfViewY / 2);
			Matrix m = new Matrix();
			m.M11 = yScale / aspectRatio;
			m.M22 = yScale;
			m.M33 = zfarPlane / (zfarPlane - znearPlane);
			m.M34 = 1;
			m.M43 = -znearPlane * zfarPlane / (zfarPlane - znearPlane);
			return m;
		}

		// Left-handed view: the camera looks down +z from cameraPosition towards cameraTarget.
		public static Matrix LookAtLH(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
		{
			Vector3 zAxis = cameraTarget - cameraPosition;
			zAxis.Normalize();
			Vector3 xAxis = Vector3.Cross(cameraUpVector, zAxis);
			xAxis.Normalize();
			Vector3 yAxis = Vector3.Cross(zAxis, xAxis);

			Matrix m = Identity;
			m.M11 = xAxis.X; m.M12 = yAxis.X; m.M13 = zAxis.X;
			m.M21 = xAxis.Y; m.M22 = yAxis.Y; m.M23 = zAxis.Y;
			m.M31 = xAxis.Z; m.M32 = yAxis.Z; m.M33 = zAxis.Z;
			m.M41 = -Vector3.Dot(xAxis, cameraPosition);
			m.M42 = -Vector3.Dot(yAxis, cameraPosition);
			m.M43 = -Vector3.Dot(zAxis, cameraPosition);
			return m;
		}
	}

	public class DirectXException : ApplicationException
	{
		public DirectXException(string message) : base(message)
		{
		}

		public int ErrorCode { get; protected set; }
	}
}
