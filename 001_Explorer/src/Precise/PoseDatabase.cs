using System.Collections.Generic;
using Ranger;

namespace Precise
{
	/// <summary>
	/// The pose of a named frame in its parent frame at one moment: where its origin is
	/// (kilometres) and the rotation from its axes to the parent's.
	/// </summary>
	public class FramePose
	{
		public string name;
		/// <summary>
		/// The frame this pose is given in; empty for a root frame.
		/// </summary>
		public string parentName;
		public Double3 position;
		public Matrix3x3 rotation;

		public FramePose(string name, string parentName, Double3 position, Matrix3x3 rotation)
		{
			this.name = name;
			this.parentName = parentName;
			this.position = position;
			this.rotation = rotation;
		}
	}

	/// <summary>
	/// Frame poses by name, all at the same moment.
	/// </summary>
	public class PoseDatabase
	{
		private Dictionary<string, FramePose> poses = new Dictionary<string, FramePose>();

		public void Set(FramePose pose)
		{
			this.poses[pose.name] = pose;
		}

		public bool Contains(string name)
		{
			return this.poses.ContainsKey(name);
		}

		public void CopyFrom(PoseDatabase other)
		{
			this.poses = new Dictionary<string, FramePose>(other.poses);
		}

		/// <summary>
		/// The pose of the frame in the root of its chain of parents (a frame not in the database
		/// is a root: the identity). A chain that loops stops where it repeats.
		/// </summary>
		public Matrix4x4d GetFrameToRootMatrix(string name)
		{
			Matrix4x4d matrix = Matrix4x4d.identity;
			HashSet<string> seen = new HashSet<string>();
			FramePose pose;
			while (name != null && seen.Add(name) && this.poses.TryGetValue(name, out pose))
			{
				matrix = Matrix4x4d.FromPose(pose.rotation, pose.position) * matrix;
				name = pose.parentName;
			}
			return matrix;
		}
	}
}
