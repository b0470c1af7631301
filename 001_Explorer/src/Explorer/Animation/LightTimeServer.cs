/*
 * Places its parent body at an offset from the object with id "earth", where the offset comes from
 * a web request. Update queues a request for the current simulation time and ten seconds later, at
 * most once per updateDelay. Every frame, it sets the parent's local position to earth's world
 * position plus the last offset received. OnLtdDownloadDone turns each reply into that offset,
 * which stays zero until a reply arrives, so the body sits on earth until then.
 */
namespace Explorer.Animation
{
	using System;
	using System.Globalization;

	using Common.Xml;
	using Explorer.Objects;
	using EcmaScript;
	using Common.Time;

	public class LightTimeServer : AnimationSource
	{
		#region Variables
		[ExposedMember]
		public string _objectName = string.Empty;

		[ExposedMember]
		public Vector3d _earthRelativePosition = Vector3d.zero;
		[ExposedMember]
		public Vector3d _worldPosition = Vector3d.zero;

		/// <summary>
		/// Starts at negative infinity so the first Update always sends a request.
		/// </summary>
		private float lastUpdateTime = float.NegativeInfinity;

		/// <summary>
		/// Minimum gap between requests, in real seconds since startup, so the rate does not change
		/// when simulation time is paused or sped up.
		/// </summary>
		[ExposedMember]
		public float updateDelay = 1f;

		#region Celestial Constants
		/// <summary>
		/// Basis for turning right ascension and declination into a vector: RA 0 and Dec 0 map onto
		/// celestialRight, RA 90° and Dec 0 onto celestialForward, and Dec 90° onto celestialUp.
		/// </summary>
		private static Vector3d celestialRight = new Vector3d(0d, 0d, 1d);
		private static Vector3d celestialForward = new Vector3d(-0.9174821315715176d, -0.3977769956231563d, 0d);
		private static Vector3d celestialUp = new Vector3d(-0.3977769956231563d, 0.9174821315715176d, 0d);
		#endregion
		#endregion

		public LightTimeServer(SystemObject parentBody) : base(parentBody)
		{}

		public static LightTimeServer Parse(XmlElement rootElem, SystemObject parentSystemObject)
		{
			if(parentSystemObject != null)
			{
				LightTimeServer LTD = new LightTimeServer(parentSystemObject);
				LTD.Parse(rootElem);
				return LTD;
			}

			return null;
		}

		#region Animationsource implementation
		public override void Parse(XmlElement rootElem)
		{
			if(rootElem != null)
			{
				_objectName = XmlParser.ParseStringAttribute("objectName", rootElem, _objectName);

				base.Parse(rootElem);
			}
		}

		public override void Update()
		{
			if(parent == null) throw new ApplicationException("Animation source lost parent!");

			if(UnityEngine.Time.realtimeSinceStartup - lastUpdateTime >= updateDelay)
			{
				string time = TimeUtil.J2000SecondsToFormattedString(TimeManager.Get().time, "yyyy-MM-ddTHH:mm:ss.f");
				string timePlus = TimeUtil.J2000SecondsToFormattedString(TimeManager.Get().time + 10d, "yyyy-MM-ddTHH:mm:ss.f");

				string url = string.Format("http://ltd.example/getObservables/DSS14/{0:s}/DSS14/{1:s}/{2:s}/1?raw=y", _objectName, time, timePlus);

				DownloadManager.Get().AddDownload(DownloadQueueLocation.Front, DownloadPriority.Urgent, url, null, OnLtdDownloadDone, null, 3, false, false, null);

				lastUpdateTime = UnityEngine.Time.realtimeSinceStartup;
			}

			// This runs every frame, not only after a download, so the body follows earth's motion
			// using the most recent offset.
			_worldPosition = Application.Get().GetObjectById("earth").worldPosition + _earthRelativePosition;

			parent.localPosition = _worldPosition;
		}

		private void OnLtdDownloadDone(Download download, UnityEngine.WWW webObject)
		{
			string fileText = webObject.text;

			//the server reports failures as text starting with "Error"
			if(fileText.StartsWith("Error")) return;

			string[] lines = fileText.Split('\n');

			// Only the first line of the reply is read, and after trimming, fields 7 and 8 hold
			// degrees.
			for(int i = 0; i < 1; i++)
			{
				string line = lines[i];
				string[] args = line.Split(',');
				for(int j = 0; j < args.Length; ++j)
				{
					args[j] = args[j].Trim();
				}

				double RA = double.Parse(args[7], CultureInfo.InvariantCulture) * Math.PI / 180d;    // right ascension
				double Dec = double.Parse(args[8], CultureInfo.InvariantCulture) * Math.PI / 180d;   // declination
				double midDist = double.Parse(args[9], CultureInfo.InvariantCulture);                 // kilometers

				// Spherical-to-Cartesian conversion scaled by the distance; for example, Dec 0 and
				// RA 0 gives celestialRight times midDist.
				_earthRelativePosition = celestialRight * Math.Cos(Dec) * Math.Cos(RA) * midDist + celestialForward * Math.Cos(Dec) * Math.Sin(RA) * midDist + celestialUp * Math.Sin(Dec) * midDist;
			}
		}

		public override void LateUpdate()
		{
			//light time doesn't need anything here...
		}
		#endregion
	}
}
