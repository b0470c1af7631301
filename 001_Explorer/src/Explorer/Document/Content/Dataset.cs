/*
 * Wraps a cube-map texture set, with an optional data map, that can be activated on a target body.
 * Parse builds one from XML only when the id, target body and cube map are all present. Apply
 * refreshes the cube map and, once it is ready, hands the dataset to the body's spheroid. Remove
 * undoes that only while this dataset is still the active one, and Dispose calls Remove before
 * releasing both maps.
 */
using System;

using CubeSphere;

using Common.Xml;

using EcmaScript;

using Explorer.Objects;

using UnityEngine;

using Object = UnityEngine.Object;

namespace Explorer.Document.Content
{
	public class Dataset : Content, IDisposable, Common.IDownloadProgress, IAnimatableContent
	{
		private string _targetBodyId;
		private CubeMap _cubeMap;
		private bool _isApplied;
		
		private DataMap _dataMap;
		
		private DateTime _associatedDate;

		public Dataset(string id, Document parentDocument, string targetBodyId, CubeMap cubeMap)
			: base(id, parentDocument)
		{
			
			_cubeMap = cubeMap;
			// The cube map of each dataset is set to urgent download priority.
			_cubeMap.downloadPriority = DownloadPriority.Urgent;
			_targetBodyId = targetBodyId;
		}

		[ExposedMember]
		public CubeMap cubeMap
		{
			get
			{
				return _cubeMap;
			}
		}

		public override bool isReady
		{
			get
			{
				return _cubeMap.isReady;
			}
		}

		[ExposedMember]
		public bool isApplied
		{
			get
			{
				return _isApplied;
			}
		}
		
		[ExposedMember]
		public DataMap dataMap
		{
			get
			{
				return _dataMap;
			}
		}
		
		[ExposedMember]
		public DateTime associatedDate
		{
			get
			{
				return _associatedDate;
			}
		}

		[ExposedFunction]
		public void Apply()
		{
			// The cube map is updated before the readiness check. While it is not ready, the call
			// does nothing more and must be repeated.
			_cubeMap.Update();
			if (isReady)
			{
				SystemObject targetBodyObject = Application.Get().GetObjectById(_targetBodyId);
				if (targetBodyObject != null)
				{
					// Atmosphere and body components are switched on only when the atmosphere
					// option is on; otherwise their state is left as it is.
					if (Application.Get ().eyesOnTheEarth.atmosphereOn)
					{
						targetBodyObject.SetActiveStateOfComponentsOfType(true, typeof(Atmosphere));
						targetBodyObject.SetActiveStateOfComponentsOfType(true, typeof(SpheroidBody));
					}
					BaseSpheroidBody spheroidBody = targetBodyObject.GetSpheroidBody();
					if (spheroidBody != null)
					{
						spheroidBody.ActivateDataset (this);
						// Marked applied only after the spheroid has taken the dataset; a missing
						// body or spheroid leaves the flag unchanged.
						_isApplied = true;
					}
				}
			}
		}

		[ExposedFunction]
		public void Remove()
		{
			SystemObject targetBodyObject = Application.Get().GetObjectById(_targetBodyId);
			if (targetBodyObject != null)
			{
				BaseSpheroidBody spheroidBody = targetBodyObject.GetSpheroidBody ();
				// The identity check keeps this dataset from removing another one that has
				// replaced it on the body.
				if (spheroidBody != null && spheroidBody.dataset == this)
				{
					spheroidBody.RemoveDataset();
					_isApplied = false;
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (! disposed)
			{
				if (disposing)
				{
					// Removed first, so the body no longer holds this dataset when its maps are
					// disposed.
					Remove();
					if (_cubeMap != null)
					{
						_cubeMap.Dispose();
					}
					_cubeMap = null;
					if (_dataMap !=null)
					{
						_dataMap.Dispose();
					}
					_dataMap = null;
				}
			}
			base.Dispose(disposing);
		}

		public static Dataset Parse(XmlElement rootElem, Document document)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			string targetBodyId = XmlParser.ParseUrlAttribute ("targetBody", rootElem, string.Empty);
			CubeMap cubeMap = CubeMap.Parse(rootElem);
			
			DataMap dataMap = null;
			string dataTextUrl = XmlParser.ParseUrlAttribute("dataTexUrl", rootElem, string.Empty);
			if ( dataTextUrl != string.Empty && id != string.Empty && targetBodyId != string.Empty && cubeMap != null )
			{
				dataMap = new DataMap(dataTextUrl);
			}

			// Returns null unless id, targetBody and a cube map are all present. Without these no
			// data map is made, so none starts a download.
			if (id != string.Empty && targetBodyId != string.Empty && cubeMap != null)
			{
				Dataset dataset = new Dataset(id, document, targetBodyId, cubeMap);
				
				if (dataMap != null)
				{
					dataset._dataMap = dataMap;
				}
				
				DateTime datetime = DateTime.Today;
				// An empty or unparseable associatedDate falls back to today's date.
				if (!DateTime.TryParse(XmlParser.ParseStringAttribute("associatedDate", rootElem, string.Empty), out datetime))
				{
					datetime = DateTime.Today;
				}
				dataset._associatedDate = datetime;
				
				return dataset;
			}
			return null;
		}
		
		[ExposedFunction]
		public void ForceBackgroundDownload()
		{
			// The null check covers calls after Dispose, which clears the cube map.
			if (_cubeMap != null)
			{
				_cubeMap.Update();
			}
		}

		#region IDownloadProgress implementation
		public bool isDownloadDone {
			get {
				// Counts only the cube map, while downloadProgress also weighs the data map.
				return _cubeMap.isDownloadDone;
			}
		}
		
		public float downloadProgress {
			get {
				// Weights are 6/7 for the cube map and 1/7 for the data map. With both complete
				// the total is 1.0; without a data map the cube map counts alone.
				float p = _cubeMap.downloadProgress * (_dataMap != null ? 0.857142857f : 1f);
				
				if (_dataMap != null)
				{
					p += _dataMap.downloadProgress * 0.142857142857f;
				}
				
				return p;
			}
		}
		#endregion

	}
}
