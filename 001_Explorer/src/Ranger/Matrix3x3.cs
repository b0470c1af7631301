/*
 * Nine named fields rather than an array make the struct a plain value: a copy copies every
 * element, and a default instance is the zero matrix, which AnimatedFrame.PoseAt turns into the
 * identity by setting the diagonal. The indexer maps row * 3 + column to a field, so [1, 2] is
 * case 5, m12.
 */
namespace Ranger
{
	/// <summary>
	/// A 3 by 3 matrix of doubles, read and written by [row, column].
	/// </summary>
	public struct Matrix3x3
	{
		private double m00, m01, m02, m10, m11, m12, m20, m21, m22;

		public double this[int row, int column]
		{
			get
			{
				switch (row * 3 + column)
				{
					case 0: return m00;
					case 1: return m01;
					case 2: return m02;
					case 3: return m10;
					case 4: return m11;
					case 5: return m12;
					case 6: return m20;
					case 7: return m21;
					case 8: return m22;
					default: throw new System.IndexOutOfRangeException();
				}
			}
			set
			{
				switch (row * 3 + column)
				{
					case 0: m00 = value; break;
					case 1: m01 = value; break;
					case 2: m02 = value; break;
					case 3: m10 = value; break;
					case 4: m11 = value; break;
					case 5: m12 = value; break;
					case 6: m20 = value; break;
					case 7: m21 = value; break;
					case 8: m22 = value; break;
					default: throw new System.IndexOutOfRangeException();
				}
			}
		}
	}
}
