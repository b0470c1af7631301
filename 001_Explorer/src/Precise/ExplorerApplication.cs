using System.Collections.Generic;
using Ranger;
using Precise.Animation;

namespace Precise
{
	/// <summary>
	/// A frame animated by data blobs: its origin in its parent frame over time (positions and
	/// velocities) and its rotation to the parent over time (quaternions). A frame without a
	/// blob stays at the parent's origin, or unrotated.
	/// </summary>
	public class AnimatedFrame
	{
		public string name;
		public string parentName;
		public PositionVelocityAnimationBlob positions;
		public QuaternionAnimationBlob rotations;

		public AnimatedFrame(string name, string parentName, PositionVelocityAnimationBlob positions, QuaternionAnimationBlob rotations)
		{
			this.name = name;
			this.parentName = parentName;
			this.positions = positions;
			this.rotations = rotations;
		}

		public FramePose PoseAt(double time)
		{
			Double3 position = (this.positions != null && this.positions.dataPointCount > 0) ? this.positions.GetPosition(time) : new Double3(0.0, 0.0, 0.0);
			Matrix3x3 rotation;
			if (this.rotations != null && this.rotations.dataPointCount > 0)
			{
				rotation = this.rotations.GetRotationMatrix(time);
			}
			else
			{
				rotation = new Matrix3x3();
				rotation[0, 0] = 1.0;
				rotation[1, 1] = 1.0;
				rotation[2, 2] = 1.0;
			}
			return new FramePose(this.name, this.parentName, position, rotation);
		}
	}

	/// <summary>
	/// The precise side of the viewer: animated frames evaluated at the viewer's clock into the
	/// animation frame pose database, handed to the world whose objects read them.
	/// </summary>
	public class ExplorerApplication
	{
		/// <summary>
		/// The equatorial (J2000) axes in the viewer's axes: x towards the vernal equinox, z
		/// towards the celestial north pole (the viewer's axes are tilted by the obliquity).
		/// </summary>
		private static readonly Vector3d equatorialX = new Vector3d(0d, 0d, 1d);
		private static readonly Vector3d equatorialY = new Vector3d(-0.9174821315715176d, -0.3977769956231563d, 0d);
		private static readonly Vector3d equatorialZ = new Vector3d(-0.3977769956231563d, 0.9174821315715176d, 0d);

		public World world = new World();
		public PoseDatabase explorerAnimationFramePoseDatabase = new PoseDatabase();

		private List<AnimatedFrame> animatedFrames = new List<AnimatedFrame>();
		private double evaluatedTime = double.NaN;

		public void AddAnimatedFrame(AnimatedFrame frame)
		{
			this.animatedFrames.Add(frame);
			this.evaluatedTime = double.NaN;
		}

		/// <summary>
		/// Evaluates every animated frame at the clock's time (once per time) and gives the poses
		/// to the world.
		/// </summary>
		public void TransferExplorerAnimationFramePoseDatabase()
		{
			double time = Explorer.TimeManager.Get().time;
			if (time != this.evaluatedTime)
			{
				foreach (AnimatedFrame frame in this.animatedFrames)
				{
					this.explorerAnimationFramePoseDatabase.Set(frame.PoseAt(time));
				}
				this.evaluatedTime = time;
			}
			this.world.framePoseDatabase.CopyFrom(this.explorerAnimationFramePoseDatabase);
		}

		/// <summary>
		/// An equatorial (J2000) position in kilometres to the viewer's axes, in kilometres.
		/// </summary>
		public static Vector3d PrecisePositionToExplorerPosition(Ranger.Vector3 position)
		{
			return equatorialX * position.x + equatorialY * position.y + equatorialZ * position.z;
		}
	}
}
