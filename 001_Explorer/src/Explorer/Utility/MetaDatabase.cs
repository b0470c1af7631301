/*
 * Loads a downloaded binary table of named objects and answers script lookups against it. The
 * constructor only queues the download; OnDownloadDone later reads the header list and then one
 * row per id into items. For columns whose type is stored negative, it also fills a value-to-rows
 * Hashtable that is shared between Header.index and indiciesByName. Until that callback has run,
 * items is empty, so Search, Get, DoesExist and the other queries find nothing. Search widens an
 * edit distance through SearchWithDistance and the comma-aware Levenshtein. In the "stars"
 * database, Get, Search and GetFieldValueBy also produce Kepler-16 entries that do not come from
 * the loaded rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Common;
using EcmaScript;
using Explorer;
using Explorer.Document;
using Explorer.Objects;

namespace Explorer.Utility {
	/// <summary>
	/// A meta database of named objects, loaded from a binary file.
	/// It also has some functions to make it easier locate objects in the script system.
	///
	/// This uses a basic binary format with a fixed list of headers and a data type for each header.  Strings are
	/// stored in a sequential, length prefixed format.  Headers are followed by a list of rows.
	/// Data rows are always prefixed by an ID for each row.
	///
	/// Header = int magic, ushort numHeaders, HeaderEntry * numHeaders
	/// HeaderEntry = byte type, byte len, char[len] name
	/// if type is < 0 then there is an index on that column
	///
	/// Body = DataRow *
	/// 	 = byte len, char[len] id, Field[numHeaders]
	/// </summary>
	public class MetaDatabase : IIdentifiable {
		/// <summary>
		/// One column of the table: type is the field code with its sign already removed, and index
		/// is non-null only for indexed columns, where it is the same Hashtable object stored under
		/// name in indiciesByName.
		/// </summary>
		public struct Header {
			public int type;
			public string name;
			public Hashtable index;
		}
		/// <summary>
		/// Only Print writes this, as an integer average of the id lengths, and only when there is
		/// at least one item.
		/// </summary>
		private int avgLengthOfStarNames = 10;
		
		/// <summary>
		/// The first four bytes of the download, read as UInt32, must equal this value, or loading
		/// throws before any header or row is stored.
		/// </summary>
		private const int MAGIC = 1163415344;

		[ExposedMember]
		public Explorer.Document.Document databaseDoc;
		
		[ExposedMember]
		public string ignoredValues;
		
		public List<Header> headers = new List<Header>();
		/// <summary>
		/// Maps a column name to a Hashtable of field value to List&lt;DynamicObject&gt;;
		/// IndexedGet reads it by column name and value.
		/// </summary>
		public Hashtable indiciesByName = new Hashtable();
		/// <summary>
		/// Maps each row id to its DynamicObject; only the first row read for an id is kept.
		/// </summary>
		public Hashtable items = new Hashtable();
		/// <summary>
		/// Grows only when a row is added to items, so after loading it equals items.Count.
		/// </summary>
		public int entryCount;
		private string _id;
		private string _url;

		/// <summary>
		/// The table is not filled here: the download is queued and OnDownloadDone fills headers,
		/// items and indexes when it completes.
		/// </summary>
		public MetaDatabase(string id, string url) {
			_id = id;
			_url = url;
			DownloadManager.Get().AddDownload(DownloadQueueLocation.Immediate, DownloadPriority.Urgent, url, null, OnDownloadDone, null, 3);
		}
		public string id { get { return _id; } }
		public string url { get { return _url; } }

		/// <summary>
		/// &lt;metaDatabase id="stars" url="$SERVERURL/stars.db" ignoredValues="..." /&gt; starts the
		/// download and puts the database among the document's identifiers under its id; null
		/// without an id or a url.
		/// </summary>
		public static MetaDatabase Parse(Common.Xml.XmlElement elem, Explorer.Document.Document document) {
			string id = Common.Xml.XmlParser.ParseStringAttribute("id", elem, string.Empty);
			string url = Common.Xml.XmlParser.ParseStringAttribute("url", elem, string.Empty);
			if (id == string.Empty || url == string.Empty)
				return null;
			MetaDatabase database = new MetaDatabase(id, Application.Get().ProcessUrl(url));
			database.databaseDoc = document;
			database.ignoredValues = Common.Xml.XmlParser.ParseStringAttribute("ignoredValues", elem, string.Empty);
			document.PutIdentifier(id, database);
			return database;
		}

		[ExposedFunction]
		public int ObjectCount() {
			return items.Count;
		}
		[ExposedFunction]
		public void Print(string path) {
			string val = this.id;
			int count = 0;
			int max = 0;
			int totalLength = 0;
			
			foreach(DictionaryEntry entry in items) {
                count++;
                val += "\n\n" + count + " " + entry.Key;
				string planetId = entry.Key.ToString();
                val += " Length=" + planetId.Length;
                totalLength += planetId.Length;
				if(max < planetId.Length)
					max = planetId.Length;
				DynamicObject dobj = (DynamicObject) entry.Value;
				IDictionary dict = dobj.GetDictionary();
				foreach (DictionaryEntry item in dict) {
					val += "\n   " + item.Key.ToString() + "=" + item.Value.ToString();
				}
			}
			if (count > 0)
				avgLengthOfStarNames = totalLength / count;
			val += "\n\nMax Length = " + max + " AVG(" + totalLength + ", " + count + ") = " + avgLengthOfStarNames;
			foreach (DictionaryEntry entry in items) {
				string checkVal = entry.Key.ToString();
				if(checkVal.Length > 10) {
					val += "\n More than avarage=" + checkVal;
				}
			}
			if(path != String.Empty) {
				File.WriteAllText(path + "/database" + id + ".txt", val);
				Console.Get().Write("database" + id + ".txt has been genetrated.", false);
			}
		}

		public DynamicObject this[string objectName] { get { return Get(objectName); } }

		[ExposedFunction]
		public List<string> Search(string searchEntry, int minResultCount) {
		    if (searchEntry.Length > 25) // performance issues
		        searchEntry = searchEntry.Substring(0, 25);
			return SearchWithDistance(searchEntry, 0, minResultCount);
		}
		/// <summary>
		/// Each level collects only the names at exactly this distance and then appends the results
		/// of the next level, so closer matches come first. For example, with minResultCount 2, one
		/// hit at distance 0 and two at distance 1 return three names. Four fields of every object
		/// are compared, and the displayName is reported whichever field matched.
		/// </summary>
		private List<string> SearchWithDistance(string searchEntry, int distance, int minResultCount) {
			List<string> results = new List<string>();
			List<string> usedNames = new List<string>();
			string[] fieldsTo = new string[] {"displayName", "id", "alt_name", "commonName"};
			// In the "halfstars" database the caller's minimum is replaced by 1, so the widening
			// stops at the first distance that yields any name.
			if(id == "halfstars")
				minResultCount = 1;
			foreach(DictionaryEntry entry in items) {
				DynamicObject dynamicObject = (DynamicObject) entry.Value;
				foreach (string fieldTo in fieldsTo) {
					string name = dynamicObject.GetAttribute(fieldTo).ToString();
					// usedNames holds the matched field value rather than the displayName, so a
					// second object whose field has the same value is skipped at this level.
					if(name != string.Empty && !usedNames.Contains(name) && Levenshtein(name, searchEntry) == distance) {
						 results.Add(dynamicObject.GetAttribute("displayName").ToString()); //Concat results + object name (At the end DeleteRedundantEntries will be called)
						 usedNames.Add(name); //Remember object names
					}
				}
			}
			// In the "stars" database the three Kepler-16 names are offered at their own distance
			// whether or not items holds them, matching what Get builds for them.
			if(Levenshtein("KEPLER-16", searchEntry) == distance && id == "stars")
				results.Add("Kepler-16");
			if(Levenshtein("KEPLER-16-A", searchEntry) == distance && id == "stars")
				results.Add("Kepler-16-A");
			if(Levenshtein("KEPLER-16-B", searchEntry) == distance && id == "stars")
				results.Add("Kepler-16-B");
			// DeleteRedundantEntries drops repeated displayNames at this level; SortObjectNames
			// returns the list as it is, so the order is the enumeration order of items.
			results = DeleteRedundantEntries(results);
			results = SortObjectNames(results);
			// The distance grows at most to 1000, the distance Levenshtein gives when nothing
			// matches, so a minimum that nothing can reach ends the widening there.
			if (results.Count < minResultCount && distance < 1000) //If there are not enaugh search results, repeat function with greater distance.
				results.AddRange(SearchWithDistance(searchEntry, distance + 1, minResultCount)); 
			return results;
		}

		/// <summary>
		/// Keeps the first occurrence of each string in the original order, so ["A","B","A"]
		/// becomes ["A","B"]; each Contains scans the list, so the cost grows with the square of
		/// the count.
		/// </summary>
		public List<string> DeleteRedundantEntries(List<string> list) {
			List<string> unique = new List<string>();
			foreach (string s in list) {
				if (!unique.Contains(s))
					unique.Add(s);
			}
			return unique;
		}

		[ExposedFunction]
		public bool DoesExist(string objName) {
			if(items.Contains(objName))
				return true;
			foreach(DictionaryEntry dict in items) {
				DynamicObject dynObj = (DynamicObject) dict.Value;
				if(objName.Equals(dynObj.GetAttribute("pl_name"))) {
					return true;
				}
			}
			return false;
		}
		
		private List<string> SortObjectNames(List<string> listOfStrings) {
		    return listOfStrings; //NOTE: Big O performance
		}
		
		/// <summary>
		/// Uppercases and strips spaces, '-', '_', '*' and '&amp;', so "Kepler-16 b" becomes
		/// "KEPLER16B" and punctuation differences cost nothing in Levenshtein.
		/// </summary>
		public string ReadyForSearch (string str) {
			str = str.ToUpper();
			str = str.Replace(" ", string.Empty);
			str = str.Replace("-", string.Empty);
			str = str.Replace("_", string.Empty);
			str = str.Replace("*", string.Empty);
			str = str.Replace("&", string.Empty);
			return str;
		}

		[ExposedFunction]
		public int Levenshtein (string a,string b) {
			int distance = 1000;
			if(a == string.Empty)
				return distance;
			a = ReadyForSearch(a);
			b = ReadyForSearch(b);
			string[] parts = a.Split(',');
			foreach(string s in parts) {
				if(s != string.Empty) {
					if (string.IsNullOrEmpty(s)) {
						if (!string.IsNullOrEmpty(b))
							return b.Length;
						return 0;
					}
					// When b normalises to empty, the length of the first non-empty part is
					// returned at once, without looking at later parts.
					if (string.IsNullOrEmpty(b)) {
					    if (!string.IsNullOrEmpty(s)) {
					        return s.Length;
					    } else return 0;
					}
					// arrI[i, j] holds the edit distance between the first i characters of s and
					// the first j of b; row 0 and column 0 start at i and j, the cost of deleting
					// or inserting that many characters.
					int[,] arrI = new int[s.Length + 1,b.Length + 1];
					int substitutionCost;
					int deletion;
					int insertion;
					int substitution;
					for (int i = 0; i <= arrI.GetUpperBound(0); i++) {
						arrI[i, 0] = i;
					}
					for (int i = 0; i <= arrI.GetUpperBound(1); i++) {
						arrI[0, i] = i;
					}
					for (int i = 1; i <= arrI.GetUpperBound(0); i++) {
						for (int j = 1; j <= arrI.GetUpperBound(1); j++) {
							// The bool is converted to 0 for equal characters and 1 otherwise, so
							// "CAT" against "CUT" ends with one substitution, a distance of 1.
							substitutionCost = Convert.ToInt32(!(s[i - 1] == b[j - 1]));
							deletion = arrI[i - 1, j] + 1;
							insertion = arrI[i, j - 1] + 1;
							substitution = arrI[i - 1, j - 1] + substitutionCost;
							arrI[i, j] = Math.Min(Math.Min(deletion, insertion), substitution);
						}
					}
					// The bottom-right cell is the distance for this part, and distance keeps the
					// minimum over all parts.
					distance = arrI[arrI.GetUpperBound(0), arrI.GetUpperBound(1)] < distance ? arrI[arrI.GetUpperBound(0), arrI.GetUpperBound(1)] : distance;
				}
			}
			return distance;
		}

		[ExposedFunction]
		public DynamicObject Get(string name) {
			if(name == string.Empty) return null;
			foreach(DictionaryEntry entry in items) {
				DynamicObject dynamicObject = (DynamicObject) entry.Value;
				if (name.ToUpper() == dynamicObject.GetAttribute("displayName").ToString().ToUpper() || name.ToUpper() == dynamicObject.GetAttribute("id").ToString().ToUpper())
					return dynamicObject;
			}
			// Only when no loaded row matched, the "stars" database builds a new object for any
			// name containing "KEPLER-16" (case-sensitive), filled with the fixed fields below.
			if(name.Contains("KEPLER-16") && id == "stars") {
				DynamicObject obj = new DynamicObject();
				obj.GetDictionary().Add("commonName", string.Empty);
				obj.GetDictionary().Add("has_commonName", false);
				obj.GetDictionary().Add("has_type", true);
				obj.GetDictionary().Add("starColor", "orange star");
				// "bin_KEPLER-16-B" also contains this text, so both B spellings get the 0.20
				// value and every other name gets 0.69.
				if(name.Contains("KEPLER-16-B")) {
					obj.GetDictionary().Add("st_mass", "0.20");
				} else {
					obj.GetDictionary().Add("st_mass", "0.69");
				}
				obj.GetDictionary().Add("has_constellation", false);
				obj.GetDictionary().Add("constellation", string.Empty);
				obj.GetDictionary().Add("starType", "K");
				obj.GetDictionary().Add("badPlanet", false);
				obj.GetDictionary().Add("has_mass",true);
				obj.GetDictionary().Add("planet_count", "1");
				obj.GetDictionary().Add("has_magnitude", false);
				obj.GetDictionary().Add("magnitude", string.Empty);
				obj.GetDictionary().Add("letter", "K");
				obj.GetDictionary().Add("position", "(422221295450463.375000, 1794340926662407.25, 380777058109141.6875)");
				obj.GetDictionary().Add("system_radius", "2635916760.000000");
				// The switch needs an exact name; another name that only contains KEPLER-16
				// matches no case and gets only the shared fields above.
				switch (name) {
					case "KEPLER-16":
						obj.GetDictionary().Add("id", "KEPLER-16");
						obj.GetDictionary().Add("alt_name", "Kepler-16");
						obj.GetDictionary().Add("displayName", "Kepler-16");
						obj.GetDictionary().Add("mass", "5655356059547401911133011968.000000");
						obj.GetDictionary().Add("radius", "512776.794721");
						obj.GetDictionary().Add("color", "RGBA(255, 255, 153, 0.4)");	
						break;
					case "KEPLER-16-A":
					case "bin_KEPLER-16-A":
						obj.GetDictionary().Add("id", "bin_KEPLER-16-A");
						obj.GetDictionary().Add("alt_name", "KEPLER-16-A");
						obj.GetDictionary().Add("displayName", "KEPLER-16-A");
						obj.GetDictionary().Add("mass", "1.37175812e30");
						obj.GetDictionary().Add("radius", "451309.95");
						obj.GetDictionary().Add("color", "RGBA(186, 186, 186, 255, 0.4)");
						break;
					case "KEPLER-16-B":
					case "bin_KEPLER-16-B":
						obj.GetDictionary().Add("id", "bin_KEPLER-16-B");
						obj.GetDictionary().Add("alt_name", "KEPLER-16-B");
						obj.GetDictionary().Add("displayName", "KEPLER-16-B");
						obj.GetDictionary().Add("mass", "4.02855746e29");
						obj.GetDictionary().Add("radius", "157342.965");
						obj.GetDictionary().Add("color", "RGBA(186, 186, 186, 255, 0.4)");
						break;
				}
				return obj;
			}
			return null;
		}
		
		[ExposedFunction]
        public string GetFieldValueBy(string criteria, string criteriaValue, string returnField) {
            if(ignoredValues.Contains(criteriaValue)) {
                return string.Empty;
            }
            // A displayName-to-id lookup for a Kepler-16 name is answered without reading items.
            // "KEPLER-16-A" and "bin_KEPLER-16-A" both yield "bin_KEPLER-16-A", and any other name
            // containing KEPLER-16 is returned unchanged.
            if(criteria == "displayName" && returnField == "id" && criteriaValue.Contains("KEPLER-16")) {
            	switch (criteriaValue) {
	            	case "KEPLER-16":
	            		criteriaValue = "KEPLER-16";
	            		break;
	            	case "KEPLER-16-A":
	            	case "bin_KEPLER-16-A":
	            		criteriaValue = "bin_KEPLER-16-A";
	            		break;
	            	case "KEPLER-16-B":
	            	case "bin_KEPLER-16-B":
	            		criteriaValue = "bin_KEPLER-16-B";
	            		break;
            	}
            	return criteriaValue;
            }
            foreach (DictionaryEntry entry in items) {
                DynamicObject dynamicObject = (DynamicObject) entry.Value;
                if (dynamicObject.HasAttribute(criteria) && dynamicObject.GetAttribute(criteria).ToString().ToUpper() == criteriaValue.ToUpper() && dynamicObject.HasAttribute(returnField)) {
                    return dynamicObject.GetAttribute(returnField).ToString();
                }
            }
            return string.Empty;
        }

		[ExposedFunction]
		public SystemObject GetBinObject(string name, Dictionary<string,WeakSystemObject> systemObjectLibrary){
			if (systemObjectLibrary.ContainsKey(name)){
				return systemObjectLibrary[name];
			}
			return null;
		}

		[ExposedFunction]
        public string DistanceBetweenTwoDBEntries(string nameFrom, string nameTo) {
            DynamicObject dynamicObjectFrom = (DynamicObject) items[nameFrom];
            DynamicObject dynamicObjectTo = (DynamicObject) items[nameTo];
            
            string vectorS = dynamicObjectFrom.GetAttribute("position").ToString();
            vectorS = vectorS.Replace("(", string.Empty);
            vectorS = vectorS.Replace(")", string.Empty);
            vectorS = vectorS.Replace(" ", string.Empty);
            string[] vectorA1 = vectorS.Split(',');
            // The values are parsed as float with the invariant culture, so large coordinates lose
            // precision before the distance is taken.
            UnityEngine.Vector3 vector1 = new UnityEngine.Vector3(float.Parse(vectorA1[0], CultureInfo.InvariantCulture), float.Parse(vectorA1[1], CultureInfo.InvariantCulture), float.Parse(vectorA1[2], CultureInfo.InvariantCulture));
            
            vectorS = dynamicObjectTo.GetAttribute("position").ToString();
            vectorS = vectorS.Replace("(", string.Empty);
            vectorS = vectorS.Replace(")", string.Empty);
            vectorS = vectorS.Replace(" ", string.Empty);
            string[] vectorA2 = vectorS.Split(',');
            UnityEngine.Vector3 vector2 = new UnityEngine.Vector3(float.Parse(vectorA2[0], CultureInfo.InvariantCulture), float.Parse(vectorA2[1], CultureInfo.InvariantCulture), float.Parse(vectorA2[2], CultureInfo.InvariantCulture));
            return UnityEngine.Vector3.Distance(vector1, vector2).ToString(CultureInfo.InvariantCulture);
        }

		[ExposedFunction]
		public void IndexedGet(string funcName, string name, string idx, Explorer.Document.Document doc) {
			if(!indiciesByName.Contains(name) || !((Hashtable)indiciesByName[name]).Contains(idx))
				return;
			foreach(DynamicObject dynObj in (List<DynamicObject>)((Hashtable)indiciesByName[name])[idx]) {
				Helper.ExecuteScriptWithVariable(funcName, doc, "planet", dynObj);
			}
		}


        [ExposedFunction]
		public string ReturnShaderString(string objectType, string objName) {
			bool hasCustom = false;
            if(objName.Contains("custom")) {
                hasCustom = true;
                objName = objName.Replace("custom",string.Empty);
            }
            string url = Application.Get().ProcessUrl("$SERVERURL/content/common/textures/exoplanets/" + objName.ToUpper());
            objectType = objectType.ToLower();
            if(hasCustom) {
                if(Get(objName) != null || Get(objName.ToLower()) != null || Get(objName.ToUpper()) != null) {
                    string customShaderString = "<shader name=\"Explorer/Exoplanet\" ><float name=\"_BaseMapCrossFade\" value=\"0.0\" /> </shader> <textureSet targetPropertyName=\"_BaseMap1\" source=\"images\" baseUrl=\"" + url + "\" urlExtension=\".png\" /> ";
                    return customShaderString;
                } else {
                    UnityEngine.Debug.Log("Planet entry " + objName + " does not exist (custom texture");
                    hasCustom = false;
                }
            } else {
                string type = "Unknown";
                // Each keyword test below can overwrite an earlier one, so the last match wins.
                // For example, "Lava No Atmosphere" first becomes LavaAtmos and then LavaNoAtmos.
                // Input with no keywords stays "Unknown".
                ShaderStringBuilder builder = new ShaderStringBuilder(objName);
    
                if(objectType.Contains("gas") && objectType.Contains("giant")) {
                    type = "GasGiant";
                }
                if(objectType.Contains("hot") && objectType.Contains("jupiter")) {
					type = "HotJupiter";									
				}
				if(objectType.Contains("lava") && objectType.Contains("atmos")) {
					type = "LavaAtmos";					
				}
				if(objectType.Contains("lava") && objectType.Contains("no") && objectType.Contains("atmos")) {
					type = "LavaNoAtmos";					
				}
				if(objectType.Contains("ice") && objectType.Contains("atmos")) {
					type = "IceAtmos";					
				}
				if(objectType.Contains("desert") && objectType.Contains("atmos")) {
					type = "DesertAtmos";
				}
				if(objectType.Contains("desert") && objectType.Contains("no") && objectType.Contains("atmos")) {
					type = "DesertNoAtmos";
				}
				builder.BuildShaderString(type);
				return builder.output;
            }
            return string.Empty;
        }

		/// <summary>
		/// Runs when the download completes and fills headers, indiciesByName, items and entryCount
		/// from the whole response in one pass.
		/// </summary>
		private void OnDownloadDone (Download download, UnityEngine.WWW webObject) {
			MemoryStream stream = new MemoryStream(webObject.bytes);
			BinaryReader reader = new BinaryReader(stream);

			if (reader.ReadUInt32() != MAGIC)
				throw new ApplicationException("Invalid MetaDatabase magic number");
			// The header count is a UInt16; the loop stops when the post-decrement reaches zero,
			// so a count of 0 reads no headers.
			int numHeaders = reader.ReadUInt16();
			while (numHeaders-- != 0) {
				Header h = new Header();
				// The type is a signed byte whose sign marks an indexed column, so -1 means an
				// indexed column of type 1.
				h.type = reader.ReadSByte();
				// The column name is UTF-8 with a one-byte length prefix, so it is at most 255
				// bytes long.
				h.name = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadByte()));
				if (h.type < 0) {
					h.type = -h.type;
					h.index = new Hashtable();
					indiciesByName[h.name] = h.index;
				} else {
					h.index = null;
				}
				headers.Add(h);
			}

			// Rows are read until PeekChar reports the end of the stream; there is no row count in
			// the file.
			while (reader.PeekChar() != -1) {
				DynamicObject dynObj = new DynamicObject();
				// Each row begins with its id, again UTF-8 with a one-byte length, and then holds
				// one field per header in header order.
				dynObj["id"] = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadByte()));
				foreach (Header h in headers) {
					// Field codes: 0 Int32, 1 string with a byte length, 2 string with an Int32
					// length, 3 float, 4 double, 5 to 10 float or double vectors and quaternions,
					// 11 three bytes, 12 a byte read as a bool. Any other code throws.
					switch (h.type) {
					case 0:
						dynObj[h.name] = reader.ReadInt32();
						break;
					case 1:
						var sLength = reader.ReadByte();
						// A length of 0 stores an empty string and reads no further bytes.
						if(sLength < 1) {
							dynObj[h.name] = String.Empty; 
						} else {
							dynObj[h.name] = Encoding.UTF8.GetString(reader.ReadBytes(sLength));	
						}
						break;
					case 2:
						var ssLength = reader.ReadInt32();
						if(ssLength < 1) {
							dynObj[h.name] = String.Empty; 
						} else {
							// The declared length is clamped to the bytes left in the stream, so a
							// length of 100 with 40 bytes left reads those 40.
							dynObj[h.name] = Encoding.UTF8.GetString(reader.ReadBytes((int)Math.Min(ssLength, stream.Length - stream.Position)));	
						}
						break;
					case 3:
						dynObj[h.name] = reader.ReadSingle();
						break;
					case 4:
						dynObj[h.name] = reader.ReadDouble();
						break;
					case 5:
						dynObj[h.name] = new UnityEngine.Vector2(reader.ReadSingle(), reader.ReadSingle());
						break;
					case 6:
						dynObj[h.name] = new Ranger.Vector2(reader.ReadDouble(), reader.ReadDouble());
						break;
					case 7:
						dynObj[h.name] = new UnityEngine.Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
						break;
					case 8:
						dynObj[h.name] = new Vector3d(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
						break;
					case 9:
						dynObj[h.name] = new UnityEngine.Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
						break;
					case 10:
						dynObj[h.name] = new Ranger.RotationQuaternion(reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble(), reader.ReadDouble());
						break;
					case 11:
						// The three bytes become the colour components as they are, so each lies
						// between 0 and 255.
						dynObj[h.name] = new UnityEngine.Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
						break;
					case 12:
						dynObj[h.name] = reader.ReadByte() != 0;
						break;
					default:
						throw new ApplicationException("Unsupported MetaDatabase header type: " + h.type);
					}
					// A row whose id is already loaded is dropped below, so it is kept out of the
					// column indexes too.
					if (h.index != null && !items.Contains(dynObj["id"])) {
						// Rows with an equal field value share one list; the keys compare as boxed
						// values, so Int32 5 and float 5 are different keys.
						if (!h.index.Contains(dynObj[h.name])) {
							h.index[dynObj[h.name]] = new List<DynamicObject>();
						}
						((List<DynamicObject>)h.index[dynObj[h.name]]).Add(dynObj);
					}
				}
				// For a repeated id the first row stays in items and later ones are only reported
				// on the console.
				if(items.Contains(dynObj["id"])) {
					Console.Get().Write("Duplicate ID detected, ignoring: " + dynObj.GetAttribute("displayName"), false);
				} else {
					entryCount++;
					items.Add(dynObj["id"], dynObj);
				}				
			}
			reader.Close();
			stream.Close();
		}
	}
}
