namespace Precise
{
	/// <summary>
	/// A named object of the precise world, placed from the frame pose database.
	/// </summary>
	public class UnityObject
	{
		public string name;
		private World world;

		/// <summary>
		/// The pose of the object's frame in the reference frame of the last update (column 3 is
		/// its origin there, in kilometres).
		/// </summary>
		public Matrix4x4d mx_cc_oo = Matrix4x4d.identity;

		public UnityObject(string name, World world)
		{
			this.name = name;
			this.world = world;
		}

		/// <summary>
		/// Takes the pose of frame x in frame r from the world's frame pose database.
		/// </summary>
		public void UpdateTransformToFramePoseMatrix(string r, string x)
		{
			PoseDatabase database = this.world.framePoseDatabase;
			this.mx_cc_oo = database.GetFrameToRootMatrix(r).RigidInverse() * database.GetFrameToRootMatrix(x);
		}
	}
}
