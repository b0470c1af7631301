using System;
using System.IO;
using System.Text;
using Xunit;
using Precise.Animation;

namespace Explorer.Tests
{
	public class FoundationTests
	{
		// Writes a blob file: header lines, an empty line, then the points as little-endian doubles.
		private static Stream WriteBlob(string[] headers, double[][] points)
		{
			string path = Path.GetTempFileName();
			using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
			{
				writer.Write(Encoding.UTF8.GetBytes(string.Join("\n", headers) + "\n\n"));
				foreach (double[] point in points)
				{
					foreach (double value in point)
					{
						writer.Write(value);
					}
				}
			}
			return new MemoryStream(File.ReadAllBytes(path));
		}

		private static string[] Headers(int count, double start, double end)
		{
			return new[] { "'naif_id',399", "'frame',J2000", "'data_point_count'," + count,
				"'start_time_j2000'," + start, "'end_time_j2000'," + end };
		}

		[Fact]
		public void EphemerisBlobsInterpolateAndClamp()
		{
			// x = t^2: the cubic Hermite curve through (0, v 0) and (2, v 4) is exact.
			var pv = new PositionVelocityAnimationBlob(WriteBlob(Headers(2, 0, 2),
				new[] { new double[] { 0, 0, 0, 0, 0, 0, 0 }, new double[] { 2, 4, 0, 0, 4, 0, 0 } }));
			Assert.Equal(1.0, pv.GetPosition(1).x, 12);
			Assert.Equal(2.0, pv.GetVelocity(1).x, 12);
			Assert.Equal(0.0, pv.GetPosition(-5).x);
			Assert.Equal(4.0, pv.GetPosition(9).x);
			Assert.Equal(4.0, pv.GetVelocity(9).x);

			// Identity at t = 0, 90 degrees about z at t = 10; halfway is 45 degrees.
			double s = Math.Sqrt(0.5);
			var q = new QuaternionAnimationBlob(WriteBlob(Headers(2, 0, 10),
				new[] { new double[] { 0, 0, 0, 0, 1 }, new double[] { 10, 0, 0, s, s } }));
			var m = q.GetRotationMatrix(5);
			Assert.Equal(s, m[0, 0], 12);
			Assert.Equal(-s, m[0, 1], 12);
			Assert.Equal(s, m[1, 0], 12);
			Assert.Equal(1.0, m[2, 2], 12);
			Assert.Equal(1.0, q.GetRotationMatrix(-3)[0, 0], 12);
			Assert.Equal(-1.0, q.GetRotationMatrix(20)[0, 1], 12);
		}

		[Fact]
		public void WorldTransformCompressesBeyondTransition()
		{
			UnityEngine.Vector3 shown;
			double real;
			float display, scale;

			WorldTransform.Transform(new Vector3d(1000000, 0, 0), Vector3d.zero, out shown, out real, out display, out scale);
			Assert.Equal(1000000f, display);
			Assert.Equal(1f, scale);

			WorldTransform.Transform(new Vector3d(0, 3000000, 0), Vector3d.zero, out shown, out real, out display, out scale);
			double expected = 2000000 + Math.Pow(1000000, 0.7);
			Assert.Equal(3000000.0, real);
			Assert.Equal(expected, display, 0);
			Assert.Equal(expected, shown.y, 0);
			Assert.Equal(expected / 3000000, scale, 6);

			WorldTransform.Transform(new Vector3d(0, 0, 1e20), Vector3d.zero, out shown, out real, out display, out scale);
			Assert.Equal((float)WorldTransform.farDistance, display);
		}
	}
}
