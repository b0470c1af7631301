/*
 * Manages dated Earth datasets for script code, which reaches this lazily created singleton
 * through its exposed members. Downloaded inventory files become DataInventory objects keyed by
 * processed URL, and the counting, gallery and calendar helpers read their ranges and missing
 * dates, so these return nothing until UpdateDataInventory's download has been parsed. The
 * animation loaders expand a template once per available date, add the result to a document, and
 * queue the created frames in a trash can that is later emptied one item per update call.
 * DataVideoAnimation separately steps through monthly or yearly video files, downloading them in a
 * chain and alternating between a front layer and a backup layer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Explorer.Document;
using Explorer.Document.Content;
using Explorer.Document.Interface.Custom;

namespace Explorer.Unique
{
	public class EyesOnTheEarth
	{
		/// <summary>
		/// True only between an EmptyDatasetTrashCan call that found items and the
		/// UpdateDatasetTrashCanEmptying call that finds the deletion list drained.
		/// </summary>
		private bool isEmptyingDatasetTrashCan = false;
		/// <summary>
		/// Frames waiting to be deleted. They stay here until EmptyDatasetTrashCan moves them into
		/// datasetsBeingDeleted.
		/// </summary>
		private List<IAnimatableContent> datasetTrashCan;
		/// <summary>
		/// Frames already scheduled for removal. They are taken from the front, one per
		/// UpdateDatasetTrashCanEmptying call.
		/// </summary>
		private List<IAnimatableContent> datasetsBeingDeleted;
		
		/// <summary>
		/// Keys are URLs after Application.ProcessUrl, so each lookup must process its argument the
		/// same way before it searches.
		/// </summary>
		private Dictionary<string, DataInventory> dataInventoriesByUrl;

		// -------------------------------------------
		// Class creation
		// -------------------------------------------
		
		[EcmaScript.ExposedMember]
		public bool atmosphereOn = true;
		
		/// <summary>
		/// One animation object is shared by every caller of the singleton.
		/// </summary>
		[EcmaScript.ExposedMember]
		public DataVideoAnimation dataVideoAnimation = new DataVideoAnimation();
		
		EyesOnTheEarth() {
			datasetTrashCan = new List<IAnimatableContent>();
			datasetsBeingDeleted = new List<IAnimatableContent>();
			dataInventoriesByUrl = new Dictionary<string, DataInventory>();
		}
		
		static EyesOnTheEarth instance = null;
		/// <summary>
		/// Builds the instance on the first call and returns that same object on every later call,
		/// so the trash cans and inventories are shared.
		/// </summary>
		public static EyesOnTheEarth Get() {
			if (instance == null) {
				instance = new EyesOnTheEarth();
			}
			return instance;
		}

		// -------------------------------------------
		// Dataset animation
		// -------------------------------------------
		
		[EcmaScript.ExposedFunction]
		public void AddDatasetToTrashCan(IAnimatableContent dataset) {
			// Null entries are dropped here, so a failed lookup in LoadDatasetsForAnimation never
			// reaches the deletion list.
			if (dataset != null) {
				datasetTrashCan.Add(dataset);
			}
		}
		
		/// <summary>
		/// Moves everything queued so far into the deletion list and starts removal. Calling it
		/// with an empty trash can clears the flag, which pauses any removal still in progress
		/// until the next call that finds items.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void EmptyDatasetTrashCan() {
			if (datasetTrashCan.Count > 0) {
				isEmptyingDatasetTrashCan = true;
				datasetsBeingDeleted.AddRange(datasetTrashCan);
				datasetTrashCan.Clear();
			}
			else {
				isEmptyingDatasetTrashCan = false;
			}
		} 
		
		/// <summary>
		/// Meant to be called repeatedly. Each call removes at most one frame from the document, so
		/// deleting N frames takes N calls plus one more call to clear the flag.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void UpdateDatasetTrashCanEmptying(Document.Document document) {
			if (isEmptyingDatasetTrashCan) {
				if (datasetsBeingDeleted.Count > 0) {
					document.RemoveFromDocument(datasetsBeingDeleted[0]);
					datasetsBeingDeleted.RemoveAt(0);
				}
				else {
					isEmptyingDatasetTrashCan = false;
				}
			}
		}

		// -------------------------------------------
		// Dataset animation creation functions
		// -------------------------------------------

		[EcmaScript.ExposedFunction]
		public void LoadDailyDatasetsForAnimation(string name, string dataFolder, Document.Document document, DateTime startDate, DateTime endDate, DataInventory dataInventory,
			string templateString, DatasetAnimation datasetAnimation, string datasetIdTemplateString) {

			// Steps one calendar day at a time from the start date.
			LoadDatasetsForAnimation(name, dataFolder, document, startDate, endDate, dataInventory, templateString, datasetAnimation, datasetIdTemplateString, AdvanceDateTimeByOneDay);
		}

		/// <summary>
		/// Steps one month at a time, keeping the day of the month, so a start of 2005-01-01 gives
		/// 2005-02-01, then 2005-03-01.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void LoadMonthlyDatasetsForAnimation(string name, string dataFolder, Document.Document document, DateTime startDate, DateTime endDate, DataInventory dataInventory,
			string templateString, DatasetAnimation datasetAnimation, string datasetIdTemplateString) {

			LoadDatasetsForAnimation(name, dataFolder, document, startDate, endDate, dataInventory, templateString, datasetAnimation, datasetIdTemplateString, AdvanceDateTimeByOneMonth);
		}

		/// <summary>
		/// Steps with AdvanceDateTimeByQuarterlyInterpolatedMonth, which visits the first four days
		/// of each month.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void LoadQuarterlyInterpolatedMonthlyDatasetsForAnimation(string name, string dataFolder, Document.Document document, DateTime startDate, DateTime endDate, DataInventory dataInventory,
		string templateString, DatasetAnimation datasetAnimation, string datasetIdTemplateString) {

			LoadDatasetsForAnimation(name, dataFolder, document, startDate, endDate, dataInventory, templateString, datasetAnimation, datasetIdTemplateString, AdvanceDateTimeByQuarterlyInterpolatedMonth);
		}

		// Used to advance the date xml frames downloaded from generated global imagery
		private delegate DateTime AdvanceDateTimeForAnimation(DateTime currentDate);
		
		/// <summary>
		/// Builds document markup for every available date and records one frame ID per date. The
		/// start is raised to the inventory's rangeStart, and the walk stops at whichever comes
		/// first, endDate or rangeEnd. Dates listed as missing are skipped, but the walk still
		/// moves past them. All the markup is parsed in a single ParseAddition call. After that,
		/// each frame ID is looked up and its content is queued in the trash can, so the frames can
		/// be removed later.
		/// </summary>
		private void LoadDatasetsForAnimation(string name, string dataFolder, Document.Document document, DateTime startDate, DateTime endDate, DataInventory dataInventory,
			string templateString, DatasetAnimation datasetAnimation, string datasetIdTemplateString, AdvanceDateTimeForAnimation dateTimeAdvanceFunc) {

			if (document == null || dataInventory == null || datasetAnimation == null) {
				return;
			}
			
			// clamp dates
			if (startDate < dataInventory.rangeStart) {
				startDate = dataInventory.rangeStart;
			}
			
			// The swap runs after the clamp. If endDate falls before rangeStart, the clamped start
			// becomes the end and the earlier endDate becomes the start.
			if (endDate < startDate) {
				DateTime swapDate = startDate;
				startDate = endDate;
				endDate = swapDate;
			}

			// Clears the frames first, so the frame IDs read after parsing come only from dates
			// added below.
			datasetAnimation.ClearAllFrames();

			string animationFramesString = string.Empty;
			
			DateTime currentDate = startDate;
			DateTime[] missingDates = dataInventory.missingDates;
			int missingDateCount = missingDates.Length;
			// The loop compares whole DateTime values, time of day included. Start dates should
			// therefore be midnight values, to match the parsed inventory dates and the
			// missing-date checks.
			while (currentDate <= endDate && currentDate <= dataInventory.rangeEnd) {
			
				bool currentDateMissing = false;
				for (int j = 0; j < missingDateCount; j++) {
					if (currentDate == missingDates[j]) {
						currentDateMissing = true;
						break;
					}
				}
			
				if (!currentDateMissing) {
					string newParsedString = templateString;
					newParsedString = newParsedString.Replace("${NAME}", name);
					newParsedString = newParsedString.Replace("${DATAFOLDER}", dataFolder);
					// "yy" gives a two-digit year, so 2005-03-07 fills ${YEAR}, ${MONTH} and
					// ${DAY} with 05, 03 and 07.
					newParsedString = newParsedString.Replace("${YEAR}", currentDate.ToString("yy"));
					newParsedString = newParsedString.Replace("${MONTH}", currentDate.ToString("MM"));
					newParsedString = newParsedString.Replace("${DAY}", currentDate.ToString("dd"));
					animationFramesString += newParsedString;
					
					// The ID template is filled with the same values, so each frame ID matches the
					// content parsed from the first template.
					newParsedString = datasetIdTemplateString;
					newParsedString = newParsedString.Replace("${NAME}", name);
					newParsedString = newParsedString.Replace("${DATAFOLDER}", dataFolder);
					newParsedString = newParsedString.Replace("${YEAR}", currentDate.ToString("yy"));
					newParsedString = newParsedString.Replace("${MONTH}", currentDate.ToString("MM"));
					newParsedString = newParsedString.Replace("${DAY}", currentDate.ToString("dd"));
					datasetAnimation.AddFrame(newParsedString);
				}
				
				currentDate = dateTimeAdvanceFunc.Invoke(currentDate);
			}
			
			// All frames are added in one parse. GetAnimatableContentById below can only find them
			// after this call.
			document.ParseAddition(animationFramesString);
			
			foreach (string frameId in datasetAnimation.frameIds) {
				AddDatasetToTrashCan(document.GetAnimatableContentById(frameId));
			}
		}

		[EcmaScript.ExposedFunction]
		public int CountDailyMaps(DateTime startDate, DateTime endDate, DataInventory dataInventory) {
			return CountMaps(startDate, endDate, dataInventory, AdvanceDateTimeByOneDay);
		}

		[EcmaScript.ExposedFunction]
		public int CountMonthlyMaps(DateTime startDate, DateTime endDate, DataInventory dataInventory) {
			return CountMaps(startDate, endDate, dataInventory, AdvanceDateTimeByOneMonth);
		}

		[EcmaScript.ExposedFunction]
		public int CountQuarterlyInterpolatedMonthlyMaps(DateTime startDate, DateTime endDate, DataInventory dataInventory) {
			return CountMaps(startDate, endDate, dataInventory, AdvanceDateTimeByQuarterlyInterpolatedMonth);
		}

		/// <summary>
		/// Uses the same stepping and missing-date test as the loader. However, it does not clamp
		/// to the inventory's range, so dates outside rangeStart to rangeEnd are counted too. For
		/// example, daily from 2005-01-01 to 2005-01-05 with 2005-01-03 missing gives 4.
		/// </summary>
		private int CountMaps(DateTime startDate, DateTime endDate, DataInventory dataInventory, AdvanceDateTimeForAnimation dateTimeAdvanceFunc) {
			int count = 0;
			
			DateTime currentDate = startDate;
			DateTime[] missingDates = dataInventory.missingDates;
			int missingDateCount = missingDates.Length;
			while (currentDate <= endDate) {
				
				bool currentDateMissing = false;
				for (int j = 0; j < missingDateCount; j++) {
					if (currentDate == missingDates[j]) {
						currentDateMissing = true;
					}
				}
				
				if (!currentDateMissing) {
					count++;
				}
				
				currentDate = dateTimeAdvanceFunc.Invoke(currentDate);
			}
			return count;
		}
		
		// date advancement for normal daily dates
		private DateTime AdvanceDateTimeByOneDay(DateTime currentDate) {
			return currentDate.AddDays(1);
		}
		
		// date advancement for monthly dates
		private DateTime AdvanceDateTimeByOneMonth(DateTime currentDate) {
			return currentDate.AddMonths(1);
		}
		
		// date advancement for mostly monthly, but interpolated quarterly dates
		// ex: 2004/11/1, 2005/2/1, 2005/5/1, 2005/8/1, 2005/11/1
		private DateTime AdvanceDateTimeByQuarterlyInterpolatedMonth(DateTime currentDate) {
			// Moves forward a day and keeps it while the day is 1 to 4. On reaching day 5 or
			// later, it jumps to the 1st of the next month. From 2004-11-01 it yields 11-02, 11-03
			// and 11-04, then 12-01. From 2004-11-10 it goes straight to 12-01.
			currentDate = currentDate.AddDays(1);
			if (currentDate.Day > 4) {
				// Adding 1 minus Day lands on the 1st of the same month before AddMonths. This
				// avoids month-length trouble, for example on the 31st.
				currentDate = currentDate.AddDays(1 - currentDate.Day);
				currentDate = currentDate.AddMonths(1);
			}
			return currentDate;
		}
		
		// -------------------------------------------
		// Data Inventory creation functions
		// -------------------------------------------

		[EcmaScript.ExposedFunction]
		public DataInventory GetDataInventoryByUrl(string url) {
			// Returns null when the inventory has not been downloaded and parsed yet, or when the
			// file was rejected.
			url = Application.Get().ProcessUrl(url);
			if(dataInventoriesByUrl.ContainsKey(url)) {
				return dataInventoriesByUrl[url];
			}
			return null;
		}
		
		/// <summary>
		/// Walks back one day at a time from rangeEnd to rangeStart, both ends included, and counts
		/// days that are not missing. A range of 2005-01-01 to 2005-01-10 with one missing date
		/// gives 9. Returns 0 when no inventory is loaded.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public int CountValidDates(string url) {
			DataInventory dataInventory = GetDataInventoryByUrl(url);
			int validDates = 0;
			if (dataInventory == null) {
				return validDates;
			}
			// The >= comparison counts rangeStart itself, as the gallery walk does.
			for (DateTime i=dataInventory.rangeEnd; i >= dataInventory.rangeStart; i=i.AddDays(-1)){
				if(!dataInventory.IsDateMissing(i))validDates++;
			}
			return validDates;
		}
		/// <summary>
		/// Like CountValidDates, but counts only dates whose four-digit year string equals year. An
		/// empty year counts every date. For example, "2005" matches 2005-06-01, but "05" matches
		/// nothing.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public int CountValidDatesWithYear(string url, string year) {
			DataInventory dataInventory = GetDataInventoryByUrl(url);
			int validDates = 0;
			if(dataInventory!=null){
				for (DateTime i=dataInventory.rangeEnd; i >= dataInventory.rangeStart; i=i.AddDays(-1)){
					if(!dataInventory.IsDateMissing(i)) {
						if(i.Year.ToString() == year || year == string.Empty){
							validDates++;
						}
					}
				}
			}
			else{
				Console.Get().Write("No dataInventory: "+Application.Get().ProcessUrl(url), false);
			}
			return validDates;
		}

		/// <summary>
		/// An empty year makes every date eligible, both for skipping and for output.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public string MakeImageGalleryHierarchy(string url, int daysBack, int galleryImagesDisplayed){
			return MakeImageGalleryHierarchyWithYear(url, daysBack, galleryImagesDisplayed, string.Empty);
		}
				/// <summary>
				/// Walks from newest to oldest. The first daysBack matching valid dates are passed
				/// over. Then a node is collected for each later match until galleryImagesDisplayed
				/// nodes exist. A limit of 0 or less never matches the count, so every remaining
				/// date is emitted. The stack reverses the order, so the output runs oldest first.
				/// For example, valid dates on the 10th to the 5th, with daysBack 2 and limit 3,
				/// skip the 10th and 9th and emit the 6th, 7th and 8th.
				/// </summary>
				[EcmaScript.ExposedFunction]
		public string MakeImageGalleryHierarchyWithYear(string url, int daysBack, int galleryImagesDisplayed, string currentEventYear = null){
			DataInventory dataInventory = GetDataInventoryByUrl(url);
			Stack<string> stack = new Stack<string>();
			if (dataInventory != null) {
				DateTime newestDate = dataInventory.rangeEnd;
				DateTime oldestDate = dataInventory.rangeStart;
				int galleryImages = 0;
				for (DateTime i=newestDate; i>=oldestDate; i=i.AddDays(-1)){
					if(!dataInventory.IsDateMissing(i)){
						//skip the first x dates because we want to display previous images and not too many current event images
						if(daysBack > 0){
							if(i.Year.ToString() == currentEventYear || currentEventYear == string.Empty){
								daysBack--;
								continue;
							}
						}
						if(i.ToString("yyyy") == currentEventYear || currentEventYear == string.Empty){
							// Dates are written as yyMMdd, so 2005-03-07 becomes 050307.
							stack.Push("<node date=\"" + i.ToString("yyMMdd") + "\"/>\n");
							galleryImages++;
							if(galleryImages == galleryImagesDisplayed){
								break;
							}
						}
					}
				}
			}
			else{
				Console.Get().Write("No dataInventory: "+Application.Get().ProcessUrl(url), false);
			}
			string s = "<hierarchyDataSource id=\"imageGallery\">\"\n";
			while (stack.Count > 0)
				s += stack.Pop();
			s += "</hierarchyDataSource>";
            return s;
		}

		/// <summary>
		/// Copies the inventory's range and its full missing-date list into the calendar, replacing
		/// any missing dates it held before. Does nothing when no inventory is loaded for the URL.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void ApplyDataInventoryMissingDatesToCalendar(string url, Calendar calendar) {
			DataInventory dataInventory = GetDataInventoryByUrl(url);
			if (dataInventory != null) {
				calendar.validDateRangeStart = dataInventory.rangeStart;
				calendar.validDateRangeEnd = dataInventory.rangeEnd;
				
				calendar.ClearMissingDates();
				foreach (DateTime missingDate in dataInventory.missingDates) {
					calendar.AddMissingDate(missingDate);
				}
			}
		}
		
		/// <summary>
		/// Reports only whether a parsed inventory is stored. It is false while the download is
		/// still pending and after an invalid file was rejected.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public bool CheckIfDataInventoryExists(string url) {
			return dataInventoriesByUrl.ContainsKey(Application.Get().ProcessUrl(url));
		}
		
		[EcmaScript.ExposedFunction]
		public void UpdateDataInventory(string url) {
			// Inventories are stored under the URL reported by the download. GetDataInventoryByUrl
			// and CheckIfDataInventoryExists process their argument the same way.
			DownloadManager.Get().AddDownload(DownloadQueueLocation.Front, DownloadPriority.Medium, Application.Get().ProcessUrl(url), null, ParseDataInventory, null, 3, false, false, null);
		}
		
		/// <summary>
		/// Download callback. It accepts the file only when it starts with VALID_FILE_PREFIX,
		/// otherwise it just logs. The parsed inventory replaces any earlier one stored under the
		/// same URL, so repeated updates stay current instead of throwing on a duplicate key. A
		/// line with fewer fields than expected, or a non-numeric field, makes int.Parse or the
		/// indexing throw before anything is stored.
		/// </summary>
		private void ParseDataInventory(Download download, WWW webObject) {
			string downloadUrl = DownloadManager.Get().GetURL(webObject);
			string txt = webObject.text;
			if (txt.StartsWith(DataInventory.VALID_FILE_PREFIX)) {
				
				DataInventory dataInventory = new DataInventory();
				string[] lines = webObject.text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
				// Line 0 is the prefix line. Line 1 holds six dash-separated fields for start and
				// end, as in "2004-11-01-2005-11-01". Each later line holds one missing date. Empty
				// lines are dropped, so "\r\n" endings and a final newline add none.
				string[] rangeSelection = lines[1].Split('-');
				dataInventory.rangeStart = new DateTime(int.Parse(rangeSelection[0]), int.Parse(rangeSelection[1]), int.Parse(rangeSelection[2]));
				dataInventory.rangeEnd = new DateTime(int.Parse(rangeSelection[3]), int.Parse(rangeSelection[4]), int.Parse(rangeSelection[5]));

				// The missing-date array is always created, even when empty. Callers such as
				// IsDateMissing and the loaders read its Length without a null check.
				if (lines.Length > 2) {
					dataInventory.InitializeMissingDatesArray(lines.Length - 2);
					for (int i = 2; i < lines.Length; i++) {
						string[] missingDateSel = lines[i].Split('-');
						dataInventory.AddMissingDate(i-2, new DateTime(int.Parse(missingDateSel[0]), int.Parse(missingDateSel[1]), int.Parse(missingDateSel[2])));
					}
				} else {
					dataInventory.InitializeMissingDatesArray(0);
				}
				if (dataInventoriesByUrl.ContainsKey(downloadUrl)) {
					dataInventoriesByUrl.Remove(downloadUrl);
				}
				dataInventoriesByUrl.Add(downloadUrl, dataInventory);
			} else {
				Console.Log("'" + DownloadManager.Get().GetURL(webObject) + "' data inventory file is invalid.", false);
			}
		}
		
		// -------------------------------------------
		// Funtions reimplemented from EcmaScript
		// -------------------------------------------
		[EcmaScript.ExposedFunction]
		public void CancelAllDatasetDownloads(){
			// Removes queued downloads whose URL contains "EyesData" but not "data_inventory", so
			// inventory files keep loading while dataset frames are dropped. The queue is read
			// again on every pass. After a successful removal, i steps back so the same index is
			// checked again. Any exception stops the scan silently.
			try{
				for(int i = 0; i < DownloadManager.Get().DownloadQueue.Length; i++){
					if(DownloadManager.Get().DownloadQueue[i].Contains("EyesData") && !DownloadManager.Get().DownloadQueue[i].Contains("data_inventory")){
						if (DownloadManager.Get().RemoveFromQueue(DownloadManager.Get().DownloadQueue[i])){
							i--;
						}
					}
				}
			}
			catch (Exception){
			}
		}

		/// <summary>
		/// Plain substring search over the queued download URLs. It returns false both when nothing
		/// matches and when reading the queue throws.
		/// </summary>
		[EcmaScript.ExposedFunction]
        public bool StringFoundInQueue(string searchQuery){
			try{
				for(int i = 0; i < DownloadManager.Get().DownloadQueue.Length; i++){
					if(DownloadManager.Get().DownloadQueue[i].Contains(searchQuery)){
						return true;
					}
				}
			}
			catch (Exception){
			}
			return false;
		}
		
		/// <summary>
		/// Builds a launch link that restores the current view. It holds the clock's UTC time in
		/// invariant format with hundredths, such as 2005-11-01T12:00:00.00, plus the time rate and
		/// the followed object. For an orbit camera it also holds the zoom and the Euler angles.
		/// Document identifiers are appended only when they are non-empty or true. The link is then
		/// processed, logged and percent-encoded into a request to a URL-shortening service.
		/// Application.ShortcutURIShorteningDone receives that request's result.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void CreateShortcutURI(string launchURL) {
			// base url
			string sBase = launchURL;

			// main java page
			string uri = sBase + "?";
			
			// utc
			string utcPrefix = "&utc={0:s}";
			// TimeUtil.J2000ToDateTime turns the clock's J2000 time into a DateTime before
			// formatting.
			uri += string.Format(utcPrefix, Common.Time.TimeUtil.J2000ToDateTime(Application.Get().clock.time).ToString("yyyy-MM-ddTHH:mm:ss.ff", System.Globalization.DateTimeFormatInfo.InvariantInfo));
			
			// timerate
			string timerate = "&timerate={0:s}";
			uri += string.Format(timerate, Application.Get().clock.timeRate.ToString());
			// current camera position
			if (Application.Get().mainCamera.currentState is Explorer.Camera.OrbitCamera){
				Explorer.Camera.OrbitCamera orbitCamera = Application.Get().mainCamera.currentState as Explorer.Camera.OrbitCamera;
				uri += "&objectid=" + Application.Get().mainCamera.followTarget.id;
				uri += "&zoomlevel=" + orbitCamera.zoomController.targetZoomLevel;
				Quaternion q = orbitCamera.freeLook.GetOrientation();
				Vector3 eulerAngles = q.eulerAngles;
				uri += "&eulerx=" + eulerAngles.x + "&eulery=" + eulerAngles.y + "&eulerz=" + eulerAngles.z;
			} else {
				uri += "&objectid=" + Application.Get().mainCamera.followTarget.id;
			}
			
			//Document.objectid is used to track the current view, but Camera.followTarget.id was chosen to be able to 
			// follow modified object lists.
			
			// current document
			Document.Document document = DocumentManager.Get().activeDocuments[0];

			// special events
			if ((string)document.GetIdentifier("climateEventExlink") != string.Empty) {
				uri += "&climateEventExlink=" + document.GetIdentifier("climateEventExlink");
			} else if ((bool)document.GetIdentifier("currentlyOnImagePatch")) {
				uri += "&currentIotdId=" + document.GetIdentifier("currentIotdId");
			}
			if ((bool)document.GetIdentifier("areFutureMissionsEnabled")) {
				uri += "&areFutureMissionsEnabled=" + document.GetIdentifier("areFutureMissionsEnabled");
			}
			
			if(document.HasIdentifier("areErnMissionsEnabled") && (bool)document.GetIdentifier("areErnMissionsEnabled")){
				uri += "&areErnMissionsEnabled=" + document.GetIdentifier("areErnMissionsEnabled");
			}
			
			if ((string)document.GetIdentifier("vitalSignExlink") != string.Empty) {
				uri += "&vitalSignExlink=" + document.GetIdentifier("vitalSignExlink");
			}

			// datasets
			if ((string)document.GetIdentifier("activeDatasetGroupExlink") != string.Empty) {
				uri += "&activeDatasetGroupExlink=" + document.GetIdentifier("activeDatasetGroupExlink");
			}
			if ((string)document.GetIdentifier("activeDatasetExlink") != string.Empty) {
				uri += "&activeDatasetExlink=" + document.GetIdentifier("activeDatasetExlink");
			}
			if ((string)document.GetIdentifier("activeDatasetModeExlink") != string.Empty) {
				uri += "&activeDatasetModeExlink=" + document.GetIdentifier("activeDatasetModeExlink");
			}
			
			if ((string)document.GetIdentifier("datasetDateRangeStartExlink") != string.Empty) {	// check the date ranges
				uri += "&datasetDateRangeStartExlink=" + document.GetIdentifier("datasetDateRangeStartExlink");
			}
			if ((string)document.GetIdentifier("datasetDateRangeEndExlink") != string.Empty) {
				uri += "&datasetDateRangeEndExlink=" + document.GetIdentifier("datasetDateRangeEndExlink");
			}
			
			// flags
                string flags = (bool)document.GetIdentifier("topographyIsOn") ? "1" : "0";
                flags += (Application.Get().mainCamera.isUsingAnaglyphic) ? "1" : "0";
                Explorer.Objects.SystemObject so = ComparisonManager.Get().GetCompareObject();
                if (so != null && so.id == "car")
                {
                    flags += "1";
                }
                else if (so != null && so.id == "scientist")
                {
                    flags += "2";
                }
                else
                {
                    flags += "0";
                }
                uri += "&flags=" + flags;
			
			uri = Application.Get().ProcessUrl(uri);
			Console.Get().Write(uri, false);
			
			
			// shortening
			string shortener = "http://api.bitly.com/v3/shorten?login=YOUR_BITLY_LOGIN&apiKey=YOUR_BITLY_API_KEY&format=txt&longUrl=";
			
			// Each Replace runs on the output of the one before it, so the order of these calls
			// decides the final encoding.
			string encodedUrl = shortener + uri.Replace(" ", "%20")
				.Replace("#", "%23")
				.Replace("$", "%24")
				.Replace("%", "%25")
				.Replace("&", "%26")
				.Replace("@", "%40")
				.Replace("=", "%3D")
				.Replace("?", "%3F");
			// The flag is cleared before queuing, so a reader of shortcutIsReady does not take an
			// older result as this one.
			Application.Get().shortcutIsReady = false;
			DownloadManager.Get().AddDownload(DownloadQueueLocation.Immediate, DownloadPriority.Urgent, encodedUrl, null, Application.Get().ShortcutURIShorteningDone, null, 3, false, false, null);
		}
		
		/// <summary>
		/// Reads the three-character string built by CreateShortcutURI. Topography is turned on
		/// through the ToggleTopography script. A '1' in position 1 enables anaglyph view. Position
		/// 2 sets the comparison against the document's objectid. A string shorter than three
		/// characters throws IndexOutOfRangeException.
		/// </summary>
		[EcmaScript.ExposedFunction]
		public void ParseURIFlags(string flags){
			// apply flags to the passed in URI
			// more flags can be added here
			Document.Document document = DocumentManager.Get().activeDocuments[0];
			
			if (flags[0] == '1')
				document.ExecuteScript("ToggleTopography");
			if (flags[1] == '1')
				Application.Get().mainCamera.isUsingAnaglyphic = true;
				
			if (flags[2] == '1')
				ComparisonManager.Get().SetComparison((string)document.GetIdentifier("objectid"), "car");
			
			if (flags[2] == '2')
				ComparisonManager.Get().SetComparison((string)document.GetIdentifier("objectid"), "scientist");
		}
		
		
		// for displaying images within climate events
		[EcmaScript.ExposedFunction]
		public string MakeNewsArchiveHierarchy(string names, int daysBack, int galleryImagesDisplayed){
			// Picks a window of up to galleryImagesDisplayed names that ends daysBack names before
			// the end of the list, kept in list order. With 10 names, limit 3 and daysBack 2,
			// start is 5, so names 5, 6 and 7 are emitted. When the list is too short, start stays
			// at 0. Names are split on commas and are not trimmed.
			string[] imageNames = names.Split(',');
			string s = "<hierarchyDataSource id=\"newsArchive\">\"\n";
			int galleryImages = 0;
			int start =0;
			if(imageNames.Length - galleryImagesDisplayed - daysBack > 0){
				start = imageNames.Length - galleryImagesDisplayed - daysBack;
			}
			for (int j = start; j < imageNames.Length; j++){
				s += "<node name=\"" + imageNames[j] + "\"/>\n";
				galleryImages++;
				if(galleryImages == galleryImagesDisplayed){
					break;
				}
			}
			s += "</hierarchyDataSource>";
			return s;
		}
		// -------
		// classes
		// -------
		[EcmaScript.ExposedMember]
		public class DataInventory
		{
			/// <summary>
			/// ParseDataInventory accepts a file only if its text starts with this exact string.
			/// </summary>
			internal const string VALID_FILE_PREFIX = "This file is automatically generated by data_inventory.py. Last generation:";
			
			[EcmaScript.ExposedMember] // java script function available
			public DateTime rangeStart;

			[EcmaScript.ExposedMember] // java script function available
			public DateTime rangeEnd;

			/// <summary>
			/// Stays null until InitializeMissingDatesArray runs. ParseDataInventory always calls
			/// it, so inventories from that path always have an array.
			/// </summary>
			private DateTime[] _missingDates;

            public DataInventory()
            {
            }

			public DateTime[] missingDates { 
				get { return _missingDates; }
			}
			
			/// <summary>
			/// A negative count is ignored and leaves any earlier array in place.
			/// </summary>
			public void InitializeMissingDatesArray(int count) {
				if (count >= 0) {
					_missingDates = new DateTime[count];
				}
			}
			
			/// <summary>
			/// Writes to a fixed slot. An out-of-range index is ignored, so
			/// InitializeMissingDatesArray must run first with the full count.
			/// </summary>
			public void AddMissingDate(int index, DateTime missingDate) {
				if (index >= 0 && index < _missingDates.Length) {
					_missingDates[index] = missingDate;
				}
			}
			
            [EcmaScript.ExposedFunction]
			public bool IsDateMissing(DateTime date) {
				for (int i = 0; i < missingDates.Length; i++) {
					if (date == missingDates[i]) {
						return true;
					}
				}
				return false;
			}
		}
		
		/// <summary>
		/// Plays a dated series of video files on a pair of layers. PlayAll works out which file
		/// URLs exist and starts a download chain that plays files as they arrive. Update is then
		/// called repeatedly: near the end of each clip it loads the next downloaded file on the
		/// backup layer, and at the end it swaps the layers. Dates are strings in mm/dd/yyyy form,
		/// and URLs have the form base/dataset/interval/yy/mm01.extension.
		/// </summary>
		[EcmaScript.ExposedMember]
		public class DataVideoAnimation {
			[EcmaScript.ExposedMember]
			public string id;
			
			[EcmaScript.ExposedMember]
			public string dataInventoryURL;
			
			private string _videoLayer; 
			private string _videoLayerBackup;
			
			[EcmaScript.ExposedMember]
			public Video video;
			
			[EcmaScript.ExposedMember]
			public Video videoBackup;
			
			[EcmaScript.ExposedMember]
			public string videoLayer {
				get { return _videoLayer; }
				// Looks up the video in document right away, so document must be set before this
				// property.
				set {
					_videoLayer = value;
					video = document.GetVideoById(videoLayer);
				}
			}
			
			[EcmaScript.ExposedMember]
			public string videoLayerBackup {
				get { return _videoLayerBackup; }
				set {
					_videoLayerBackup = value;
					videoBackup = document.GetVideoById(videoLayerBackup);
				}
			}
			
			[EcmaScript.ExposedMember]
			public Explorer.Document.Document document; //document where video layer is located
			
			[EcmaScript.ExposedMember]
			public bool loop;
			
			/// <summary>
			/// Any value other than "yearly" steps one month at a time. The value is also used as a
			/// folder name in each file URL.
			/// </summary>
			[EcmaScript.ExposedMember]
			public string interval = "monthly";
			
			[EcmaScript.ExposedMember]
			public string dataset;
			
			[EcmaScript.ExposedMember]
			public string rangeStart;
			
			[EcmaScript.ExposedMember]
			public string rangeEnd;
			
			[EcmaScript.ExposedMember]
			public string currentDate;

			[EcmaScript.ExposedMember]
			public string nextDate;
			
			[EcmaScript.ExposedMember]
			public bool awake;

			[EcmaScript.ExposedMember]
			public int countTotalDownloads;
			
			// subject to change (should placed in DownloadManager ideally)
			[EcmaScript.ExposedMember]
			public string baseURL;

			[EcmaScript.ExposedMember]
			public string extension;
			
			[EcmaScript.ExposedMember]
			public bool skip = true; // if a date data is missing, skip, else repeat the current stuh
			
			/*  
			* 1. Download Init (SET)
			* 2. Remaining downloads (QUEUE)
			* 3. During Download
			* 4. Downloaded (FILO)
			* 
			*/
			[EcmaScript.ExposedMember] // download queue
			public List<string> remainingDownloadsURL = new List<string>();
			
			/// <summary>
			/// Collects URLs that WebFileExists reported as absent, during both InitURL and
			/// ConvertDateToURL.
			/// </summary>
			private List<string> missingURL = new List<string>();
			
			/// <summary>
			/// URL of the file whose download is in flight. Set to empty once the chain has no more
			/// queued files.
			/// </summary>
			public string currentDownloadingURL = string.Empty;
			
			/// <summary>
			/// Maps each computed file URL to the URL its download reported. StartPlaying and
			/// Update treat a key here as meaning that date is ready.
			/// </summary>
			Dictionary<string,string> activeURL = new Dictionary<string,string>();
			
			[EcmaScript.ExposedMember]
			public float rate = 1.0f;

			/// <summary>
			/// Keeps the last positive duration. The end-of-clip test then still works on a frame
			/// where durationFrames reads 0.
			/// </summary>
			private int frameCount = 0;
			
			/// <summary>
			/// Sent as the last argument of each /Video/Fade command.
			/// </summary>
			private float videoTrans = 0.001f;
			
			/// <summary>
			/// Set when PrepairBackup has loaded the next file on the backup layer, and cleared by
			/// StartBackup when the layers swap. This stops the next file being launched again on
			/// every update.
			/// </summary>
			private bool nextVideoReady = false;
			public void Update() {
				// if paused dont update
				if (!awake){ return; }
				
				// The video is fetched again on each update, because StartBackup changes which
				// layer is in front.
				video = document.GetVideoById(videoLayer);
				
				video.videoBase.SetRate(rate);
				// Looping is forced off, so the clip reaches its final frame and the swap branch
				// below can run.
				if (video.videoBase.loop){ video.videoBase.loop = false; }
				
				if (video.videoBase.isReadyToPlay) {
					// save frame count
					if (video.videoBase.durationFrames > 0) { frameCount = video.videoBase.durationFrames; }
					
					// Before the last frame, the next date's file is loaded on the backup layer
					// once it has downloaded. On the last frame, the prepared backup takes over.
					if (video.videoBase.timeFrames < frameCount - 1) {
						if (nextVideoReady == false) { // backup and stack for preparing
							if (activeURL.ContainsKey(ConvertDateToURL(GetNextDate()))) {
                                string near_url = ConvertDateToURL(GetNextDate());
                                
                                Application.Get().GetBaseImageLayer(videoLayer).downloadingVideo = true;
                                
                                //preload next video 
                                if (near_url == string.Empty) { currentDate = GetNextDate(); }
                                PrepairBackup(near_url);
							}
						}
					}
					else { // backup ready
						if(nextVideoReady){
							// With looping off, playback sleeps after the clip for rangeEnd. The
							// date still advances first, and GetNextDate returns empty at that
							// point.
							if (loop == false && currentDate == rangeEnd) { awake = false; }
							
							currentDate = GetNextDate();
							string preparingURL = ConvertDateToURL(currentDate);
							if (Application.Get().WebFileExists(preparingURL)) {
								StartBackup(preparingURL);
							}
						}
					}
				}
				else {
					// While the player is not ready and downloads remain, the layer stays marked
					// as downloading.
					if (remainingDownloadsURL.Count > 0) { // download started asyncronusly, skipping frame
                        Application.Get().GetBaseImageLayer(videoLayer).downloadingVideo = true;
					}
				}
			} // function update
			
			/// <summary>
			/// Sets awake before Update runs, because Update returns at once when awake is false.
			/// </summary>
			[EcmaScript.ExposedFunction]
			public void ForceUpdate() {
				awake = true;
				Update();
			}
			
			public string GetNextDate() {
				return GetNextDate(rangeStart, rangeEnd, currentDate, interval, true);
			}
			public string GetNextDate(string current, bool check = true){
				return GetNextDate(rangeStart, rangeEnd, current, interval, check);
			}
			/// <summary>
			/// Returns the date one month later, keeping the day. After December the year rolls
			/// over: "12/15/2005" gives "01/15/2006" and "11/01/2005" gives "12/01/2005". The
			/// yearly interval gives January of the next year. Once current reaches rangeEnd, the
			/// result is empty, or rangeStart when looping. Inputs that are not 10 characters long
			/// are logged and give an empty result.
			/// </summary>
			[EcmaScript.ExposedFunction]
			public string GetNextDate(string start, string end, string current, string interval, bool checkExistence = true)
			{
				if (ConvertDateToInt(current) >= ConvertDateToInt(rangeEnd) && !loop) {return string.Empty;} // return empty string if current is larger than endtdate
				else if(ConvertDateToInt(current) >= ConvertDateToInt(rangeEnd) && loop){return rangeStart;} // go to start date
				if (start.Length != 10 || end.Length != 10 || current.Length != 10) {
					UnityEngine.Debug.Log("GetNextDate function should receive mm/dd/yyyy format variables"); 
					UnityEngine.Debug.Log("current " + current); 
					UnityEngine.Debug.Log("start " + start); 
					UnityEngine.Debug.Log("end " + end);
					return string.Empty;
				}
				
				String nextDate = string.Empty;
				//////// set month
				int currentMonth = int.Parse(current.Substring(0, 2));
				int nextMonth = (currentMonth + 1) % 12 == 0 ? 12 : (currentMonth + 1) % 12;
				///////// set year
				int currentYear = int.Parse(current.Substring(6, 4));
				// (month + 1) / 12 is 1 only for months 11 and 12. The factor of 0 for month 11
				// keeps November to December in the same year.
				int addedDate = (int.Parse(current.Substring(0, 2))+1) /12 * ( nextMonth == 12 ? 0 : 1); // if end of the year, stay same
				int nextYear = currentYear + addedDate;
				
				///////// if yearly mode
				if (interval == "yearly")
				{
					nextMonth = 1;
					nextYear = int.Parse(current.Substring(6, 4)) + 1;
				}
				
				nextDate += nextMonth.ToString();
				nextDate = (nextMonth < 10 ? "0" + nextDate : nextDate);
				nextDate += "/" + current.Substring(3, 2);
				nextDate += "/" + nextYear.ToString();
				return nextDate;
			}
			
			private string ConvertDateToURL(string date) {
				return ConvertDateToURL(date, interval);
			}
			/// <summary>
			/// Builds base/dataset/interval/yy/mm01.extension, or yy/0101 when the interval is
			/// yearly. The two-digit year comes from the last two year digits, so "03/15/2005" with
			/// extension mp4 gives .../monthly/05/0301.mp4. Parts are joined with Path.Combine.
			/// When the file is absent and skip is set, it moves on through GetNextDate and tries
			/// the following date, so the result may belong to a later date than the one passed in.
			/// </summary>
			private string ConvertDateToURL(string date, string interval) {
				if (baseURL == null) { UnityEngine.Debug.Log("Please specify baseURL"); return string.Empty; }
				if (dataset == null) { UnityEngine.Debug.Log("Please specify dataset"); return string.Empty; }
				if (date == null) { UnityEngine.Debug.Log("Please specify date"); return string.Empty; }
				
				string workingURL = System.IO.Path.Combine(baseURL, dataset);
				// The folder uses the field interval, not the parameter. The parameter only
				// selects the yearly file name.
				workingURL = System.IO.Path.Combine(workingURL, this.interval);
				
				string[] parts = date.Split('/');
				if (parts.Length < 3) { UnityEngine.Debug.Log("Can't split date by /. "); return string.Empty; }
				
				workingURL = System.IO.Path.Combine(workingURL, parts[2].Substring(2, 2));
				if (interval == "yearly") { workingURL = System.IO.Path.Combine(workingURL, "0101"); }
				else { workingURL = System.IO.Path.Combine(workingURL, parts[0] + "01"); }
				workingURL = workingURL + "." + extension;
				
				if (!Application.Get().WebFileExists(workingURL)) {
					if (workingURL != string.Empty){ missingURL.Add(workingURL); }
					if (skip && parts.Length == 3) { 
						return ConvertDateToURL(GetNextDate(date,false)); 
					}
					UnityEngine.Debug.Log("ConvertDateToURL (doesn't exist): " + workingURL);
					return string.Empty;
				}
				
				return workingURL;
			}
			[EcmaScript.ExposedFunction]
			public string ConvertURLToDate(string url) {
				string[] parts = url.Split('/');
				string date = string.Empty;
				if (parts.Length > 2) {
					string[] fileNameParts = parts[parts.Length - 1].Split('.');
					if(fileNameParts[0].Length != 4){
						date = string.Empty;
					}
					else{
						date = fileNameParts[0].Substring(0, 2) + "/" + fileNameParts[0].Substring(2, 2) + "/20" + parts[parts.Length - 2];
					}
				}
				if (date == string.Empty || date.Length != 10)
				{UnityEngine.Debug.Log("ConvertURLToDate takes ***yy/mmdd.ext format: "+url); date = string.Empty;}
				return date;
			}
			
			/// <summary>
			/// Reorders mm/dd/yyyy into a sortable yyyymmdd number, so "03/15/2005" becomes
			/// 20050315. Other lengths give 0, which the callers use as a marker for an invalid
			/// date.
			/// </summary>
			private int ConvertDateToInt(string date) {
				if (date.Length != 10) { UnityEngine.Debug.Log("ConvertDateToInt takes ***mm/dd/yyyy format"); return 0; }
				return int.Parse(date.Substring(6, 4) + date.Substring(0, 2) + date.Substring(3, 2));
			}
			
			/// <summary>
			/// Reverses ConvertDateToInt: 20050315 gives "03/15/2005".
			/// </summary>
			private string ConvertDateToString(int date) {
				int yy = date / 10000;
				int mm = (date - yy * 10000) / 100;
				int dd = date % 100;
				return (mm < 10 ? "0" + mm.ToString() : mm.ToString()) + "/" + (dd < 10 ? "0" + dd.ToString() : dd.ToString()) + "/" + yy;
			}
			
			[EcmaScript.ExposedFunction]
			public void Print() {
				UnityEngine.Debug.Log("DataVideoAnimation");
				UnityEngine.Debug.Log("rangeStartURL=" + rangeStart);
				UnityEngine.Debug.Log("rangeEndURL=" + rangeEnd);
				UnityEngine.Debug.Log("videoLayer=" + videoLayer);
				UnityEngine.Debug.Log("baseURL=" + baseURL);
				UnityEngine.Debug.Log("dataset=" + dataset);
				UnityEngine.Debug.Log("loop=" + loop);
				UnityEngine.Debug.Log("awake=" + awake);
			}
			
			/// <summary>
			/// Lists the files after rangeStart, up to and including rangeEnd, that exist on the
			/// server, stepping with GetNextDate. rangeStart itself is left out because
			/// StartDownloading fetches it first. A range that is reversed or badly formatted
			/// leaves the list empty.
			/// </summary>
			public void InitURL() {
				baseURL = Application.Get().ProcessUrl(baseURL);
				
				countTotalDownloads = 0;
				remainingDownloadsURL.Clear();
				
				string i = rangeStart;
				
				if (ConvertDateToInt(rangeStart) <= ConvertDateToInt(rangeEnd) && ConvertDateToInt(rangeStart) != 0) {
					// The loop steps before it tests, so the first date added is the one after
					// rangeStart.
					while (ConvertDateToInt(i) < ConvertDateToInt(rangeEnd)) {
						i = GetNextDate(i, false);
						if(Application.Get().WebFileExists(ConvertDateToURL(i))){
							remainingDownloadsURL.Add(ConvertDateToURL(i));
							countTotalDownloads++;
						}
						else{
							missingURL.Add(ConvertDateToURL(i));
						}
					}
				}
			}
			
			/// <summary>
			/// Starts the chain. Each completed download calls NextDowloadingVideo, which queues
			/// the next one.
			/// </summary>
			private void StartDownloading() {
				currentDownloadingURL = ConvertDateToURL(rangeStart);
				DownloadManager.Get().AddDownload(DownloadQueueLocation.Front, DownloadPriority.High, currentDownloadingURL, null, NextDowloadingVideo, null, 5, false, true, null);
			}
			
			[EcmaScript.ExposedFunction]
			public void PlayAll() {
				Application.Get().GetBaseImageLayer(videoLayer).downloadingVideo = true;
				
				currentDate = rangeStart;
				
				InitURL();
				StartDownloading();
				ForceUpdate();
			}
			
			/// <summary>
			/// A missing URL returns early only when skip is false. Otherwise it carries on, but
			/// launches nothing unless the URL has finished downloading. The fade, launch and seek
			/// commands show the clip on the given layer from its first frame.
			/// </summary>
			private void StartPlaying(string url, string layer) {
				if (url == string.Empty || url == null || !Application.Get().WebFileExists(url)) {
					UnityEngine.Debug.Log(url + " does not exist.");
					if (skip == false) { UnityEngine.Debug.Log("Skipping..."); return; }
				}
				currentDate = ConvertURLToDate(url);
				if (activeURL.ContainsKey(url)) {
					
					Application.Get().OSCLocalCallback("/Video/Fade " + layer + " " + 1 + " " + videoTrans);
					Application.Get().OSCLocalCallback("/Video/Launch " + layer + " " + activeURL[url]);
					Application.Get().OSCLocalCallback("/Video/Seek " + layer + " " + 0);
				}
			}
			
			/// <summary>
			/// Download callback. It records the finished file, plays it if it belongs to
			/// currentDate, then queues the following date's file. That file is taken off the
			/// remaining list first, so each URL is queued at most once. The chain ends when the
			/// list is empty or the next URL is not on it.
			/// </summary>
			private void NextDowloadingVideo(Download download, WWW webObject) {
				if (!activeURL.ContainsKey(currentDownloadingURL)) { 
					activeURL.Add(currentDownloadingURL, download.url); 
				}
				
				if(currentDownloadingURL == ConvertDateToURL(currentDate)){ StartPlaying(currentDownloadingURL, videoLayer); }
				
				if (remainingDownloadsURL.Count == 0) { currentDownloadingURL = string.Empty; return; }
				currentDownloadingURL = ConvertDateToURL(GetNextDate(ConvertURLToDate(currentDownloadingURL),true));
				
				if (remainingDownloadsURL.Contains(currentDownloadingURL)) {
					remainingDownloadsURL.Remove(currentDownloadingURL);
                    DownloadManager.Get().AddDownload(DownloadQueueLocation.Front, DownloadPriority.High, currentDownloadingURL, null, NextDowloadingVideo, null, 5, false, true, null);
					
				} 
			}
			
			[EcmaScript.ExposedFunction]
			public void PrepairBackup(string dateURL) {
				Application.Get().OSCLocalCallback("/Video/Launch " + videoLayerBackup + " " + dateURL);
				Application.Get().OSCLocalCallback("/Video/Fade " + videoLayerBackup + " " + 0 + " " + videoTrans);
				nextVideoReady = true;
			}
			
			[EcmaScript.ExposedFunction]
			public void StartBackup(string url) {
				Video temp = video;
				string temp_layer = videoLayer;
				
				video = videoBackup;
				videoLayer = videoLayerBackup;
				
				videoBackup = temp;
				videoLayerBackup = temp_layer;
				
				nextVideoReady = false;
				
				StartPlaying(url, videoLayer);
			}
			
			[EcmaScript.ExposedFunction]
			public void StopUpdate() {
				awake = false;
			}
		}
    }
}
