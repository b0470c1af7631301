using System.Collections.Generic;

namespace Precise
{
	/// <summary>
	/// The precise side's objects and the frame poses they are placed from.
	/// </summary>
	public class World
	{
		public List<UnityObject> unityObjects = new List<UnityObject>();
		public PoseDatabase framePoseDatabase = new PoseDatabase();

		public UnityObject AddUnityObject(string name)
		{
			UnityObject unityObject = new UnityObject(name, this);
			this.unityObjects.Add(unityObject);
			return unityObject;
		}
	}
}
