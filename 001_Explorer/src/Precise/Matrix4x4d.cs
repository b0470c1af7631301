using Ranger;

namespace Precise
{
	/// <summary>
	/// A rigid pose as a 4 by 4 matrix of doubles: rotation in the upper 3 by 3, translation in
	/// column 3. Applied to column vectors.
	/// </summary>
	public struct Matrix4x4d
	{
		private double[] m;

		public static Matrix4x4d identity
		{
			get
			{
				Matrix4x4d matrix = new Matrix4x4d();
				for (int i = 0; i < 4; i++)
				{
					matrix[i, i] = 1.0;
				}
				return matrix;
			}
		}

		public double this[int row, int column]
		{
			get { return this.m == null ? 0.0 : this.m[row * 4 + column]; }
			set
			{
				if (this.m == null)
				{
					this.m = new double[16];
				}
				this.m[row * 4 + column] = value;
			}
		}

		/// <summary>
		/// The pose of a rotation (frame to parent) and the frame's origin in the parent.
		/// </summary>
		public static Matrix4x4d FromPose(Matrix3x3 rotation, Double3 translation)
		{
			Matrix4x4d matrix = identity;
			for (int row = 0; row < 3; row++)
			{
				for (int column = 0; column < 3; column++)
				{
					matrix[row, column] = rotation[row, column];
				}
			}
			matrix[0, 3] = translation.x;
			matrix[1, 3] = translation.y;
			matrix[2, 3] = translation.z;
			return matrix;
		}

		public Double4 GetColumn(int column)
		{
			return new Double4(this[0, column], this[1, column], this[2, column], this[3, column]);
		}

		public static Matrix4x4d operator *(Matrix4x4d a, Matrix4x4d b)
		{
			Matrix4x4d product = new Matrix4x4d();
			for (int row = 0; row < 4; row++)
			{
				for (int column = 0; column < 4; column++)
				{
					double sum = 0.0;
					for (int k = 0; k < 4; k++)
					{
						sum += a[row, k] * b[k, column];
					}
					product[row, column] = sum;
				}
			}
			return product;
		}

		/// <summary>
		/// The inverse of a rigid pose: the transposed rotation and the turned-back translation.
		/// </summary>
		public Matrix4x4d RigidInverse()
		{
			Matrix4x4d inverse = identity;
			for (int row = 0; row < 3; row++)
			{
				for (int column = 0; column < 3; column++)
				{
					inverse[row, column] = this[column, row];
				}
			}
			for (int row = 0; row < 3; row++)
			{
				inverse[row, 3] = -(inverse[row, 0] * this[0, 3] + inverse[row, 1] * this[1, 3] + inverse[row, 2] * this[2, 3]);
			}
			return inverse;
		}
	}
}
