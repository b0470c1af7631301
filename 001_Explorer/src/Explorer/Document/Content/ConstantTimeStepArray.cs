using System;
using System.Collections;
using EcmaScript;
using Common.Xml;
using Common.Serialization;
using Common.Time;

namespace Explorer.Document.Content
{
	public class ConstantTimeStepArray : Content
	{
		/// <summary>
		/// The source of the data.
		/// </summary>
		public Explorer.Document.Data.DocumentListDataSource dataSourceDescription;
		/// <summary>
		/// The time step between each entry in the array.
		/// </summary>
		[ExposedMember]
		public double timeStep = 1.0;
		/// <summary>
		/// The start time of the array on the UTC timeline.
		/// </summary>
		[ExposedMember]
		public double startTime = 0.0;
		/// <summary>
		/// Holds one entry per time step from startTime; null until built or after Reset or
		/// Dispose.
		/// </summary>
		private DynamicObject[] _array;
		/// <summary>
		/// Keeps its last value when the clock leaves the active window; only Reset clears it.
		/// </summary>
		private DynamicObject  _currentValue;

		/// <summary>
		/// Constructor
		/// </summary>
		public ConstantTimeStepArray(string id, Document parentDocument) : base(id, parentDocument)
		{
		}

		/// <summary>
		/// ECMA object accessor of the resource data source.
		/// </summary>
		[ExposedMember]
		public Explorer.Document.Data.DocumentListDataSource dataSource { get { return dataSourceDescription; } }

		/// <summary>
		/// Returns whether or not the data has been built from the data source.
		/// </summary>
		[ExposedMember]
		public bool isDataBuilt { get { return this._array != null; } }

		/// <summary>
		/// The end time of the array. Returns the start time if the data has not been built yet.
		/// </summary>
		[ExposedMember]
		public double endTime { get { if (isDataBuilt) { return startTime + timeStep * _array.Length; } return startTime; } }

		/// <summary>
		/// Returns if the values are available in the array at the current time.
		/// </summary>
		[ExposedMember]
		public bool isActiveAtCurrentTime { get { double time = TimeManager.Get().time; return time >= this.startTime && time <= this.endTime; } }

		/// <summary>
		/// Returns the length of the array or 0 if the data has not been built yet.
		/// </summary>
		[ExposedMember]
		public int lengthOfArray { get { if (isDataBuilt) { return _array.Length; } return 0; } }

		/// <summary>
		/// Returns the current value from the array.
		/// </summary>
		[ExposedMember]
		public DynamicObject currentValue { get { return this._currentValue; } }

		/// <summary>
		/// Parses the ConstantTimeStepArray element and returns a ConstantTimeStepArray object if the id attribute is non-empty.
		/// </summary>
		public static ConstantTimeStepArray Parse(XmlElement rootElem, Document document)
		{
			string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
			// Elements without an id produce no content, and the caller receives null.
			if (id != string.Empty)
			{
				ConstantTimeStepArray constTimeStepArray = new ConstantTimeStepArray(id, document);
				constTimeStepArray.Parse(rootElem);
				return constTimeStepArray;
			}
			return null;
		}


		/// <summary>
		/// Parses the xml node.
		/// </summary>
		public void Parse(XmlElement rootElem)
		{
			if (rootElem != null) 
			{
				// Retrieve the start time
				string startTimeUtc = XmlParser.ParseStringAttribute("startTimeUtc",rootElem, string.Empty);
				// Attempt to parse the the startTimeUtc attribute
				if (startTimeUtc != string.Empty)
				{
					// If the utc has the form of YYYY-MM-DDTHH:MM:SSZ, we can use TimeUtil.UtcToJ2000() directly.
					this.startTime = TimeUtil.UtcToJ2000(startTimeUtc);
				}
				// Attempt to parse the the startTime attribute, falling back to the value from the startTimeUtc attribute.
				this.startTime = XmlParser.ParseDoubleAttribute("startTime",rootElem,this.startTime);

				// Parse the timeStep.
				this.timeStep = XmlParser.ParseDoubleAttribute("timeStep", rootElem, this.timeStep);

				// Read in the data source information
				if (rootElem.HasElem("data")) 
				{
					this.dataSourceDescription = Explorer.Document.Data.DocumentListDataSource.Parse(rootElem.GetFirstElem("data"), (Document)_parentDocument);
				}

				//Attempt to build the data right away
				bool buildImmediately = XmlParser.ParseBoolAttribute("buildImmediately",rootElem, false);

				// Without this the array stays unbuilt until script calls
				// BuildArrayFromDataSource, and Update does nothing.
				if (buildImmediately)
				{
					this.BuildArrayFromDataSource();
				}

			}

		}


		/// <summary>
		/// Dispose of all of the managed resources and call the ApplicationResource Dispose().
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposed && disposing)
			{
				if (this.dataSourceDescription != null)
				{
					this.dataSourceDescription.Dispose();
				}

				this._array = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Resets the ConstantTimeStepArray.
		/// </summary>
		public void Reset()
		{
			this._array = null;
			this._currentValue = null;
		}

		/// <summary>
		/// Builds the array from the Data Source.
		/// 
		/// EXPOSED TO ECMASCRIPT.
		/// 
		/// The data source should be set before calling this method.
		/// </summary>
		[ExposedFunction]
		public bool BuildArrayFromDataSource()
		{
			// Throws if no data element was parsed, since dataSourceDescription stays null.
			IEnumerable array = dataSourceDescription.GetDataSource();

			if (array != null)
			{
				System.Collections.Generic.List<DynamicObject> tempArray = new System.Collections.Generic.List<DynamicObject>();
				DynamicObject tempValue = null;
				foreach (object obj in array)
				{
					DynamicObject dObject = obj as DynamicObject;
					// An entry flagged empty repeats the last non-empty entry, so the array keeps
					// one slot per time step. Empty entries before the first real one store null.
					// Elements that are not DynamicObject make dObject null here.
					if (dObject.HasAttribute("empty") && BoolUtil.Parse((string)dObject["empty"]))
					{
						// Use the previous tempValue
						tempArray.Add(tempValue);
					}
					else
					{
						tempArray.Add(dObject);
						tempValue = dObject;
					}
				}
				this._array = tempArray.ToArray();
				tempArray.Clear();
				return true;
			}
			return false;
		}


		/// <summary>
		/// The content is updated.
		/// </summary>
		public override void Update()
		{
			if (this._array != null)
			{
				double time = TimeManager.Get().time;
				// Outside the window currentValue is not changed, so the value seen last stays
				// current.
				if (time >= this.startTime && time <= this.endTime)
				{
					// The index is the whole number of steps since startTime, clamped to the last
					// entry because endTime itself is inside the active window. With startTime 0,
					// timeStep 2 and 5 entries, time 7 gives index 3 and time 10 gives 5, clamped
					// to 4.
					int timeIndex = Math.Min((int)((time - this.startTime) / this.timeStep), this._array.Length - 1);
					if (timeIndex >= 0)
					{
						this._currentValue = this._array[timeIndex];
					}

				}
			}
		}
	}
}
