/*
 * Holds one loaded scene document: a registry of its parsed objects in per-type tables keyed by
 * id, an identifier environment for its scripts, and the queues of imports and asset bundle
 * downloads it must finish before it counts as ready. The parser and scripts register objects
 * through AddToDocument and look them up through the Get...ById methods. The host calls Update
 * once per frame and Render for each GUI event: Update runs the start, ready and update scripts
 * and ticks every registered updatable and root element, and PreReadyUpdate requests pending
 * imports one at a time. Readiness is worked out lazily from weakly held IReadyable objects and is
 * cached once reached. Dispose runs the destroy script, disposes what was registered, clears all
 * tables and unloads the bundles it loaded.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EcmaScript;
using Explorer.Downloads;
using Explorer.Document.Content;
using Common.Animation;
using W = Common.WeakReferences;
using Explorer.Document.Interface;
using Explorer.Document.Data;
using Common;
using Common.Maths;

namespace Explorer.Document
{
	/// <summary>
	/// Equality is by reference only, so two documents built from the same id and url are still
	/// different documents.
	/// </summary>
	[Serializable]
	public class Document : IDisposable, IIdentifiable, IHasWeakReference, IEquatable<Document>
	{
		/// <summary>
		/// When set, the isReady getter logs every child that is not yet ready, one console line
		/// per child on each check.
		/// </summary>
		[ExposedMember]
		public bool debugReady;
		[ExposedMember]
		public bool openOnlyWhenReady;
		/// <summary>
		/// Both id and url are read-only from outside and set only in the constructor.
		/// </summary>
		protected string _id = string.Empty;
		[ExposedMember]
		public string id
		{
			get { return _id; }
		}

		protected string _url = string.Empty;
		[ExposedMember]
		public string url
		{
			get { return _url; }
		}

		public bool Equals(Document target)
		{
			return ReferenceEquals(this, target);
		}

		/// <summary>
		/// Once true this flag is never set back to false in this class, so readiness latches:
		/// later content that is not ready will not make isReady false again.
		/// </summary>
		private bool _isReady;
		[ExposedMember]
		public bool isReady
		{
			// The check runs in order: the cached flag, then the import queue, then each weakly
			// held readyable. Asset bundle downloads are not part of this test; only ForceReady
			// looks at them.
			get
			{
				// If this document is marked as ready, just tell them it's ready - No recalculating needed
				if (_isReady)
				{
					return true;
				}

				// If we're waiting to download something else don't say we're ready yet.
				if (documentsToImport.Count > 0)
				{
					return false;
				}

				// Loop through our children and check they're all ready.
				bool foundOneNotReady = false;
				P.F.Start("Check Ready");
				for (int i = 0; i < readyableItems.Count; i++)
				{
					// A weak reference whose target has been collected is skipped, so collected
					// objects never block readiness.
					if (readyableItems[i] != null
						&& readyableItems[i].IsAlive
						&& readyableItems[i].Target != null)
					{
						IReadyable readyable = (IReadyable) readyableItems[i].Target;
						if (P.F.enabled)
						{
							P.F.Start(readyable.GetType().Name);
						}
						if (readyable.isDisposed)
						{
							// This object has been disposed since being added. Just ignore it.
							P.F.End();
							continue;
						}
						if (readyable is Dataset)
						{
							// Don't bother checking datasets - They're massively numerous and
							// rarely take any time to become ready. We got a performance increase
							// by not doing this.
							P.F.End();
							continue;
						}
						if (readyable.isReady == false)
						{
							if (debugReady)
							{
								Console.Get().Write(
									Time.frameCount + ": "
									+ _id + ": "
									+ readyable + " (" + readyable.GetType() + ")"
									+ (readyable is Content.Content ? ": " + (readyable as Content.Content).id : string.Empty)
									, false);
							}
							// The loop keeps going after the first item that is not ready, so that
							// with debugReady on, every item still waiting is logged in that
							// frame.
							foundOneNotReady = true;
						}
						P.F.End();
					}
				}
				P.F.End();

				// Set our flag to prevent doing this all again.
				_isReady = !foundOneNotReady;

				return _isReady;
			}
		}

		private bool _isDone;
		[ExposedMember]
		public bool isDone
		{
			get { return _isDone; }
		}

		private bool _isActive = true;

		/// <summary>
		/// Created in the constructor with the application-wide environment as its parent, so a
		/// name not found here is looked for there.
		/// </summary>
		private IdentifierEnvironment _identifierEnvironment;
		[ExposedMember]
		public IdentifierEnvironment identifierEnvironment
		{
			get { return _identifierEnvironment; }
		}

		/// <summary>
		/// Returns false rather than throwing once Dispose has set the environment to null.
		/// </summary>
		[ExposedFunction]
		public bool HasIdentifier(string identifierName)
		{
			if (_identifierEnvironment != null)
			{
				return _identifierEnvironment.HasIdentifier(identifierName);
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// The environment's own lookup is called only after HasIdentifier, so a missing name or a
		/// disposed document gives null.
		/// </summary>
		[ExposedFunction]
		public object GetIdentifier(string identifierName)
		{
			if (HasIdentifier(identifierName))
			{
				return _identifierEnvironment.GetIdentifier(identifierName);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Unlike HasIdentifier and GetIdentifier, this throws when the environment is gone, for
		/// example after Dispose.
		/// </summary>
		[ExposedFunction]
		public void PutIdentifier(string identifierName, object value)
		{
			if (_identifierEnvironment != null)
			{
				_identifierEnvironment.PutIdentifier(identifierName, value);
			}
			else
			{
				throw new Exception("Unable to put identifier '" + identifierName + "'");
			}
		}

		[ExposedFunction]
		public void ExecuteScript(string scriptId)
		{
			Helper.ExecuteScript(scriptId, this);
		}

		/// <summary>
		/// The parameter is visible to the script under the name "current".
		/// </summary>
		[ExposedFunction]
		public void ExecuteScriptWithParameter(string scriptId, object parameter)
		{
			Helper.ExecuteScriptWithVariable(scriptId, this, "current", parameter);
		}

		/// <summary>
		/// Runs the named script seven times, binding "currentValue" to 1, 2, ... 7 because i
		/// starts at 1 and stops before 8.
		/// </summary>
		[ExposedFunction]
		public void PlayEoEDatasetRange(string startDatePath, string endDatePath, string mode, string functionName)
		{
			for (int i = 1; i < 8; i++)
			{
				Helper.ExecuteScriptWithVariable(functionName, this, "currentValue", i);
			}
		}

		private string _onStartScriptId = string.Empty;
		[ExposedMember]
		public string onStartScriptId
		{
			get { return _onStartScriptId; }
			set { _onStartScriptId = value; }
		}

		/// <summary>
		/// Set by Update the first time it runs, even when no start script id is set, so a script
		/// id assigned later is never run.
		/// </summary>
		private bool _onStartScriptAlreadyRun;
		[ExposedMember]
		public bool onStartScriptAlreadyRun
		{
			get { return _onStartScriptAlreadyRun; }
		}

		private string _onReadyScriptId = string.Empty;
		[ExposedMember]
		public string onReadyScriptId
		{
			get { return _onReadyScriptId; }
			set { _onReadyScriptId = value; }
		}

		/// <summary>
		/// Set once isReady is first true in Update; like the start flag, it is set even when the
		/// ready script id is empty.
		/// </summary>
		private bool _onReadyScriptAlreadyRun;
		[ExposedMember]
		public bool onReadyScriptAlreadyRun
		{
			get { return _onReadyScriptAlreadyRun; }
		}

		/// <summary>
		/// This becomes true once every requested bundle download has ended, loaded or failed.
		/// </summary>
		[ExposedMember]
		public bool isFinishedDownloadingAssetBundles
		{
			get
			{
				return remainingBundleDownloads == 0;
			}
		}

		/// <summary>
		/// Goes up by one in AddAssetBundle and down by one in either download callback, so it
		/// comes back to zero only when every requested bundle has ended either way.
		/// </summary>
		private int remainingBundleDownloads;
		/// <summary>
		/// Counts only the failures; the isFinished check above does not read it.
		/// </summary>
		private int failedBundleDownloads;

		[ExposedMember]
		public bool isFinishedImportingDocuments
		{
			get
			{
				return documentsToImport.Count == 0;
			}
		}

		/// <summary>
		/// Used as a first-in-first-out queue: only element 0 is ever requested or removed, so
		/// imports are fetched and parsed one after another in the order they were added.
		/// </summary>
		public List<DocumentToImport> documentsToImport;

		/// <summary>
		/// Names of bundles this document loaded, kept so that Dispose can unload exactly those.
		/// </summary>
		public List<string> assetBundleNames = new List<string>();

		/// <summary>
		/// Each table maps an id string to one object; an object that fits several types is stored
		/// in each matching table. The tables are untyped, so each getter casts on the way out.
		/// </summary>
		private Hashtable documentObjectsById;
		private Hashtable scriptSequencesById;
		private Hashtable eventListTriggersById;
		private Hashtable imagesById;
		private Hashtable videosById;
		private Hashtable audioById;
		private Hashtable constantTimeStepArraysById;
		private Hashtable datasetsById;
		private Hashtable meshDataSetsById;
		private Hashtable valueDefinitionsById;
		private Hashtable animatableContentById;
		private Hashtable datasetAnimationsById;
		private Hashtable placemarkContentById;
		private Hashtable contentListsById;
		private Hashtable timersById;
		private Hashtable spatialTracksById;
		private Hashtable orientationTracksById;
		private Hashtable timeTracksById;
		private Hashtable animationTracksById;
		private Hashtable hierarchyDataSourcesById;
		private Hashtable scriptsById;
		private Hashtable listDataSourceById;
		private Hashtable stylesById;
		/// <summary>
		/// Holds each element converted to WeakDocumentComponent; GetElementById and
		/// RemoveFromDocument convert back.
		/// </summary>
		private Hashtable elementsById;
		private Hashtable dataPatchesById;

		/// <summary>
		/// Every table and list is created here, so the getters never need null checks while the
		/// document is alive.
		/// </summary>
		public Document(string id, string url)
		{
			_id = id;
			_url = url;

			// Local flags
			_isReady = false;
			_isDone = false;

			// The hash code makes the environment name differ between documents that share an id.
			_identifierEnvironment = new IdentifierEnvironment("document " + GetHashCode());
			_identifierEnvironment.parent = ExplorerEnvironment.Get().identifierEnvironment;
			// Binding "document" lets this document's scripts reach the object that owns them.
			_identifierEnvironment.PutIdentifier("document", this);

			// Script variables
			documentsToImport = new List<DocumentToImport>();
			scriptsById = new Hashtable();
			documentObjectsById = new Hashtable();
			scriptSequencesById = new Hashtable();
			eventListTriggersById = new Hashtable();
			imagesById = new Hashtable();
			videosById = new Hashtable();
			audioById = new Hashtable();
			constantTimeStepArraysById = new Hashtable();
			datasetsById = new Hashtable();
			meshDataSetsById = new Hashtable();
			valueDefinitionsById = new Hashtable();
			animatableContentById = new Hashtable();
			datasetAnimationsById = new Hashtable();
			placemarkContentById = new Hashtable();
			contentListsById = new Hashtable();
			dataPatchesById = new Hashtable();
			stylesById = new Hashtable();
			elementsById = new Hashtable();
			timersById = new Hashtable();
			spatialTracksById = new Hashtable();
			orientationTracksById = new Hashtable();
			timeTracksById = new Hashtable();
			animationTracksById = new Hashtable();
			hierarchyDataSourcesById = new Hashtable();
			listDataSourceById = new Hashtable();

			// Element variables
			readyableItems = new List<WeakReference>();
			updatableItems = new List<WeakReference>();
			disposableItems = new List<WeakReference>();
			rootElements = new List<Element>();

			// Set up default values. Possibly this should not be done here, but it's convenient,
			// and certainly quicker than fetching them from their source each time.
			imagesById["clear"] = Image.clear;
			imagesById["white"] = Image.white;
			imagesById["black"] = Image.black;
			imagesById["transparent80"] = Image.transparent80;
			imagesById["transparent60"] = Image.transparent60;
			imagesById["transparent40"] = Image.transparent40;
			imagesById["transparent20"] = Image.transparent20;
			imagesById["transparent75"] = Image.transparent75;
			imagesById["transparent50"] = Image.transparent50;
			imagesById["transparent25"] = Image.transparent25;
			stylesById["none"] = Interface.Style.none;
		}

		public object GetWeakReference()
		{
			return (WeakDocument) this;
		}

		/// <summary>
		/// Registers an object under its id in every table whose type it matches, then in the weak
		/// readyable, updatable and disposable lists. A second object with an id already in use
		/// replaces the first one in that table. A null or non-identifiable object is logged, but a
		/// non-identifiable one still reaches the weak lists below.
		/// </summary>
		public void AddToDocument(object obj)
		{
			if (obj is IIdentifiable)
			{
				IIdentifiable theId = obj as IIdentifiable;
				if (obj is DocumentObject)
				{
					documentObjectsById[theId.id] = obj as DocumentObject;
				}
				if (obj is ScriptSequence)
				{
					scriptSequencesById[theId.id] = obj as ScriptSequence;
				}
				if (obj is EventListTrigger)
				{
					eventListTriggersById[theId.id] = obj as EventListTrigger;
				}
				if (obj is Image)
				{
					imagesById[theId.id] = obj as Image;
				}
				if (obj is Video)
				{
					videosById[theId.id] = obj as Video;
				}
				if (obj is Audio)
				{
					audioById[theId.id] = obj as Audio;
				}
				if (obj is ConstantTimeStepArray)
				{
					constantTimeStepArraysById[theId.id] = obj as ConstantTimeStepArray;
				}
				if (obj is Dataset)
				{
					datasetsById[theId.id] = obj as Dataset;
				}
				if (obj is MeshDataset)
				{
					meshDataSetsById[theId.id] = obj as MeshDataset;
				}
				if (obj is ValueDefinition)
				{
					valueDefinitionsById[theId.id] = obj as ValueDefinition;
				}
				if (obj is IAnimatableContent)
				{
					animatableContentById[theId.id] = obj as IAnimatableContent;
				}
				if (obj is DatasetAnimation)
				{
					datasetAnimationsById[theId.id] = obj as DatasetAnimation;
				}
				if (obj is PlacemarkContent)
				{
					placemarkContentById[theId.id] = obj as PlacemarkContent;
				}
				if (obj is ContentList)
				{
					contentListsById[theId.id] = obj as ContentList;
				}
				if (obj is DocumentTimer)
				{
					timersById[theId.id] = obj as DocumentTimer;
				}
				if (obj is SpatialTrack)
				{
					spatialTracksById[theId.id] = obj as SpatialTrack;
				}
				if (obj is OrientationTrack)
				{
					orientationTracksById[theId.id] = obj as OrientationTrack;
				}
				if (obj is TimeTrack)
				{
					timeTracksById[theId.id] = obj as TimeTrack;
				}
				if (obj is AnimationTrack)
				{
					animationTracksById[theId.id] = obj as AnimationTrack;
				}
				if (obj is HierarchyDataSource)
				{
					hierarchyDataSourcesById[theId.id] = obj as HierarchyDataSource;
				}
				if (obj is Script)
				{
					scriptsById[theId.id] = obj as Script;
				}
				// Any identifiable enumerable counts as a list data source, so collection-like
				// objects that also fit another type land here as well.
				if (obj is IEnumerable)
				{
					listDataSourceById[theId.id] = obj as IEnumerable;
				}
				if (obj is Explorer.Document.Interface.Style)
				{
					stylesById[theId.id] = obj as Explorer.Document.Interface.Style;
				}
				if (obj is Element)
				{
					elementsById[theId.id] = (WeakDocumentComponent)(obj as Element);
				}
				if (obj is DataPatch)
				{
					dataPatchesById[theId.id] = obj as DataPatch;
				}
			}
			else
			{
				System.Console.WriteLine(id + ": Unknown " + (obj == null ? "null" : "object of type " + obj.GetType()) + " added");
			}

			// Elements are kept out of the weak lists here; the ones meant to be ticked and
			// disposed go through AddRootElement instead.
			if (obj is Element)
			{
				return;
			}
			if (obj is IReadyable)
			{
				// Weak references let the document watch these objects without keeping them alive
				// itself.
				readyableItems.Add(new WeakReference(obj as IReadyable));
			}
			if (obj is IUpdatable)
			{
				updatableItems.Add(new WeakReference(obj as IUpdatable));
			}
			if (obj is IDisposeStatus)
			{
				disposableItems.Add(new WeakReference(obj as IDisposeStatus));
			}
		}

		/// <summary>
		/// Root elements are held strongly and ticked and rendered in the order added; they get a
		/// weak disposable entry so that Dispose reaches them.
		/// </summary>
		public void AddRootElement(Element element)
		{
			rootElements.Add(element);
			disposableItems.Add(new WeakReference(element));
		}

		[ExposedFunction]
		public void RemoveFromDocument(object obj)
		{
			if (obj is IIdentifiable)
			{
				IIdentifiable theId = obj as IIdentifiable;
				if (obj is DocumentObject)
				{
					if (documentObjectsById.ContainsValue(obj as DocumentObject))
					{
						documentObjectsById.Remove(theId.id);
					}
				}
				if (obj is ScriptSequence)
				{
					if (scriptSequencesById.ContainsValue(obj as ScriptSequence))
					{
						scriptSequencesById.Remove(theId.id);
					}
				}
				if (obj is EventListTrigger)
				{
					if (eventListTriggersById.ContainsValue(obj as EventListTrigger))
					{
						eventListTriggersById.Remove(theId.id);
					}
				}
				if (obj is Image)
				{
					if (imagesById.ContainsValue(obj as Image))
					{
						imagesById.Remove(theId.id);
					}
				}
				if (obj is Video)
				{
					if (videosById.ContainsValue(obj as Video))
					{
						videosById.Remove(theId.id);
					}
				}
				if (obj is Audio)
				{
					if (audioById.ContainsValue(obj as Audio))
					{
						audioById.Remove(theId.id);
					}
				}
				if (obj is ConstantTimeStepArray)
				{
					if (constantTimeStepArraysById.ContainsValue(obj as ConstantTimeStepArray))
					{
						constantTimeStepArraysById.Remove(theId.id);
					}
				}
				if (obj is Dataset)
				{
					if (datasetsById.ContainsValue(obj as Dataset))
					{
						datasetsById.Remove(theId.id);
					}
				}
				if (obj is MeshDataset)
				{
					if (meshDataSetsById.ContainsValue(obj as MeshDataset))
					{
						meshDataSetsById.Remove(theId.id);
					}
				}
				if (obj is ValueDefinition)
				{
					if (valueDefinitionsById.ContainsValue(obj as ValueDefinition))
					{
						valueDefinitionsById.Remove(theId.id);
					}
				}
				if (obj is IAnimatableContent)
				{
					if (animatableContentById.ContainsValue(obj as IAnimatableContent))
					{
						animatableContentById.Remove(theId.id);
					}
				}
				if (obj is DatasetAnimation)
				{
					if (datasetAnimationsById.ContainsValue(obj as DatasetAnimation))
					{
						datasetAnimationsById.Remove(theId.id);
					}
				}
				if (obj is PlacemarkContent)
				{
					if (placemarkContentById.ContainsValue(obj as PlacemarkContent))
					{
						placemarkContentById.Remove(theId.id);
					}
				}
				if (obj is ContentList)
				{
					if (contentListsById.ContainsValue(obj as ContentList))
					{
						contentListsById.Remove(theId.id);
					}
				}
				if (obj is DocumentTimer)
				{
					if (timersById.ContainsValue(obj as DocumentTimer))
					{
						timersById.Remove(theId.id);
					}
				}
				if (obj is SpatialTrack)
				{
					if (spatialTracksById.ContainsValue(obj as SpatialTrack))
					{
						spatialTracksById.Remove(theId.id);
					}
				}
				if (obj is OrientationTrack)
				{
					if (orientationTracksById.ContainsValue(obj as OrientationTrack))
					{
						orientationTracksById.Remove(theId.id);
					}
				}
				if (obj is TimeTrack)
				{
					if (timeTracksById.ContainsValue(obj as TimeTrack))
					{
						timeTracksById.Remove(theId.id);
					}
				}
				if (obj is AnimationTrack)
				{
					if (animationTracksById.ContainsValue(obj as AnimationTrack))
					{
						animationTracksById.Remove(theId.id);
					}
				}
				if (obj is HierarchyDataSource)
				{
					if (hierarchyDataSourcesById.ContainsValue(obj as HierarchyDataSource))
					{
						hierarchyDataSourcesById.Remove(theId.id);
					}
				}
				if (obj is Script)
				{
					if (scriptsById.ContainsValue(obj as Script))
					{
						scriptsById.Remove(theId.id);
					}
				}
				if (obj is IEnumerable)
				{
					if (listDataSourceById.ContainsValue(obj as IEnumerable))
					{
						listDataSourceById.Remove(theId.id);
					}
				}
				if (obj is Explorer.Document.Interface.Style)
				{
					if (stylesById.ContainsValue(obj as Explorer.Document.Interface.Style))
					{
						stylesById.Remove(theId.id);
					}
				}
				if (obj is Explorer.Document.Interface.Element)
				{
					// The id is removed only when the table holds this very element.
					foreach (WeakDocumentComponent component in elementsById.Values)
					{
						if ((Component)component == obj)
						{
							elementsById.Remove(theId.id);
							break;
						}
					}
				}
				if (obj is DataPatch)
				{
					if (dataPatchesById.ContainsValue(obj as DataPatch))
					{
						dataPatchesById.Remove(theId.id);
					}
				}
			}

			// Runs for every object, identifiable or not, so anything in the weak lists is removed
			// and disposed even if no table held it.
			RemoveInterfaces(obj, true);
		}

		/// <summary>
		/// Removes the first weak entry that points at the object from each list it qualifies for
		/// and, when allowDispose is true, disposes it if not yet disposed. Returns true only when
		/// this call did the disposing.
		/// </summary>
		private bool RemoveInterfaces(object obj, bool allowDispose)
		{
			if (obj is IReadyable)
			{
				IReadyable readyableObj = obj as IReadyable;
				// As above, Remove is followed by break, so the list is never enumerated again
				// after it changes.
				foreach (WeakReference reference in readyableItems)
				{
					if (reference != null
						&& reference.Target == readyableObj)
					{
						readyableItems.Remove(reference);
						break;
					}
				}
			}
			if (obj is IUpdatable)
			{
				IUpdatable updatableObj = obj as IUpdatable;
				foreach (WeakReference reference in updatableItems)
				{
					if (reference != null
						&& reference.Target == updatableObj)
					{
						updatableItems.Remove(reference);
						break;
					}
				}
			}
			var weDeleted = false;
			if (obj is IDisposeStatus)
			{
				IDisposeStatus disposableObj = obj as IDisposeStatus;
				// The isDisposed test keeps an object that was already disposed from being
				// disposed twice; the list entry is still removed.
				if (!disposableObj.isDisposed
					&& allowDispose)
				{
					disposableObj.Dispose();
					weDeleted = true;
				}
				foreach (WeakReference reference in disposableItems)
				{
					if (reference != null
						&& reference.Target == disposableObj)
					{
						disposableItems.Remove(reference);
						break;
					}
				}
			}
			return weDeleted;
		}

		[ExposedFunction]
		public Script GetScriptById(string id)
		{
			if (scriptsById.ContainsKey(id))
			{
				return (Script)scriptsById[id];
			}
			else
			{
				return null;
			}
		}

		[ExposedFunction]
		public DocumentObject GetDocumentObjectById(string id)
		{
			if (documentObjectsById.ContainsKey(id))
			{
				return (DocumentObject)documentObjectsById[id];
			}
			else
			{
				return null;
			}
		}

		[ExposedFunction]
		public ScriptSequence GetScriptSequenceById(string id)
		{
			if (scriptSequencesById.ContainsKey(id))
			{
				return (ScriptSequence)scriptSequencesById[id];
			}
			else
			{
				return null;
			}
		}

		[ExposedFunction]
		public EventListTrigger GetEventListTriggerById(string id)
		{
			if (eventListTriggersById.ContainsKey(id))
			{
				return (EventListTrigger)eventListTriggersById[id];
			}
			else
			{
				return null;
			}
		}

		[ExposedFunction]
		public Image GetImageById(string id)
		{
			if (imagesById.ContainsKey(id))
			{
				return (Image)imagesById[id];
			}
			else
			{
				return null;
			}
		}

		[ExposedFunction]
		public Video GetVideoById(string id)
		{
			if (videosById.ContainsKey(id))
			{
				return (Video)videosById[id];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Images are tried before videos, so when both tables hold the same id the image's texture
		/// is returned.
		/// </summary>
		[ExposedFunction]
		public Texture GetTextureById(string id)
		{
			if (imagesById.ContainsKey(id))
			{
				return ((Image)imagesById[id]).GetBaseTexture();
			}
			if (videosById.ContainsKey(id))
			{
				return ((Video)videosById[id]).GetBaseTexture();
			}

			return null;
		}

		[ExposedFunction]
		public Audio GetAudioById(string id)
		{
			if (audioById.ContainsKey(id))
			{
				return (Audio)audioById[id];
			}
			else
			{
				return null;
			}
		}

		[ExposedFunction]
		public ConstantTimeStepArray GetConstantTimeStepArrayById(string id)
		{
			if (constantTimeStepArraysById.ContainsKey(id))
			{
				return (ConstantTimeStepArray)constantTimeStepArraysById[id];
			}
			else
			{
				return null;
			}
		}

		[ExposedFunction]
		public Dataset GetDatasetById(string id)
		{
			if (datasetsById.ContainsKey(id))
			{
				return (Dataset)datasetsById[id];
			}
			else
			{
				return null;
			}
		}

		[ExposedFunction]
		public MeshDataset GetMeshDatasetById(string id)
		{
			if (meshDataSetsById.ContainsKey(id))
			{
				return (MeshDataset)meshDataSetsById[id];
			}
			else
			{
				return null;
			}
		}

		[ExposedFunction]
		public ValueDefinition GetValueDefinitionById(string id)
		{
			if (valueDefinitionsById.ContainsKey(id))
			{
				return (ValueDefinition)valueDefinitionsById[id];
			}
			else
			{
				return null;
			}
		}
		[ExposedFunction]
		public IAnimatableContent GetAnimatableContentById(string id)
		{
			if (animatableContentById.ContainsKey(id))
			{
				return (IAnimatableContent)animatableContentById[id];
			}
			else
			{
				return null;
			}
		}

		[ExposedFunction]
		public DatasetAnimation GetDatasetAnimationById(string id)
		{
			if (datasetAnimationsById.ContainsKey(id))
			{
				return (DatasetAnimation)datasetAnimationsById[id];
			}
			else
			{
				return null;
			}
		}

		[ExposedFunction]
		public DatasetAnimation GetDatasetVideoAnimationById(string id)
		{
			if (datasetAnimationsById.ContainsKey(id))
			{
				return (DatasetAnimation)datasetAnimationsById[id];
			}
			else
			{
				return null;
			}
		}

		[ExposedFunction]
		public PlacemarkContent GetPlacemarkContentById(string id)
		{
			if (placemarkContentById.ContainsKey(id))
			{
				return (PlacemarkContent)placemarkContentById[id];
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Every PlacemarkContent is asked, so an id found in several contents is enabled in each.
		/// The result stays false when no content reports success, and otherwise comes from the
		/// repeated call on a content that succeeded.
		/// </summary>
		[ExposedFunction]
		public bool EnablePlacemarkByIdFromDocument(string id)
		{
			bool retVal = false;
			foreach (PlacemarkContent pcont in placemarkContentById.Values)
			{
				if (pcont.EnablePlacemarkById(id))
				{
					retVal = pcont.EnablePlacemarkById(id);
				}
			}

			return retVal;
		}

		/// <summary>
		/// Works like EnablePlacemarkByIdFromDocument, with the colour passed to each
		/// PlacemarkContent.
		/// </summary>
		[ExposedFunction]
		public bool ChangePlacemarkColorByIdFromDocument(string id, Color col)
		{
			bool retVal = false;
			foreach (PlacemarkContent pcont in placemarkContentById.Values)
			{
				if (pcont.ChangePlacemarkColorById(id, col))
				{
					retVal = pcont.ChangePlacemarkColorById(id, col);
				}
			}

			return retVal;
		}

		[ExposedFunction]
		public DocumentTimer GetDocumentTimerById(string id)
		{
			if (timersById.ContainsKey(id))
			{
				return (DocumentTimer)timersById[id];
			}
			else
			{
				return null;
			}
		}

		[ExposedFunction]
		public SpatialTrack GetSpatialTrackById(string id)
		{
			if (spatialTracksById.ContainsKey(id))
			{
				return (SpatialTrack)spatialTracksById[id];
			}
			else
			{
				return null;
			}
		}

		[ExposedFunction]
		public OrientationTrack GetOrientationTrackById(string id)
		{
			if (orientationTracksById.ContainsKey(id))
			{
				return (OrientationTrack)orientationTracksById[id];
			}
			else
			{
				return null;
			}
		}

		[ExposedFunction]
		public TimeTrack GetTimeTrackById(string id)
		{
			if (timeTracksById.ContainsKey(id))
			{
				return (TimeTrack)timeTracksById[id];
			}
			else
			{
				return null;
			}
		}

		[ExposedFunction]
		public AnimationTrack GetAnimationTrackById(string id)
		{
			if (animationTracksById.ContainsKey(id))
			{
				return (AnimationTrack)animationTracksById[id];
			}
			else
			{
				return null;
			}
		}

		[ExposedFunction]
		public ContentList GetContentListById(string id)
		{
			if (contentListsById.ContainsKey(id))
			{
				return (ContentList)contentListsById[id];
			}
			else
			{
				return null;
			}
		}

		[ExposedFunction]
		public HierarchyDataSource GetHierarchyDataSourceById(string id)
		{
			if (hierarchyDataSourcesById.ContainsKey(id))
			{
				return (HierarchyDataSource)hierarchyDataSourcesById[id];
			}
			else
			{
				return null;
			}
		}

		[ExposedFunction]
		public IEnumerable GetListDataSourceById(string id)
		{
			if (listDataSourceById.ContainsKey(id))
			{
				return (IEnumerable)listDataSourceById[id];
			}
			else
			{
				return null;
			}
		}

		[ExposedFunction]
		public Explorer.Document.Interface.Style GetStyleById(string id)
		{
			if (stylesById.ContainsKey(id))
			{
				return (Explorer.Document.Interface.Style)stylesById[id];
			}
			else
			{
				return null;
			}
		}

		[ExposedFunction]
		public Explorer.Document.Interface.Element GetElementById(string id)
		{
			if (elementsById.ContainsKey(id))
			{
				return (Element)((WeakDocumentComponent)elementsById[id]);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// If the id is not found directly, every "event" in it is replaced by "image" and looked
		/// up again, so "event12" falls back to "image12". An id without "event" is looked up twice
		/// unchanged and gives null.
		/// </summary>
		[ExposedFunction]
		public DataPatch GetDataPatchById(string id)
		{
			if (dataPatchesById.ContainsKey(id))
			{
				return (DataPatch)dataPatchesById[id];
			}
			else
			{
				string imageId = id.Replace("event", "image");
				if (dataPatchesById.Contains(imageId))
				{
					return (DataPatch)dataPatchesById[imageId];
				}

				return null;
			}
		}

		/// <summary>
		/// Only sets the flag; Update returns it and the rest of the teardown is left to Dispose.
		/// </summary>
		[ExposedFunction]
		public void Close()
		{
			_isDone = true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Follows the dispose pattern: the managed cleanup runs only for disposing true, while the
		/// disposed flag is set in both cases, so a second call does nothing.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					Console.Log("Dispose called on: " + id, false);

					// The destroy script runs before anything is disposed or cleared, so it can
					// still look up the document's objects and identifiers.
					if (onDestroyScriptId != string.Empty)
					{
						Helper.ExecuteScript(onDestroyScriptId, this);
					}

					// Every live disposable not yet disposed is disposed, including root elements
					// and objects that are also in the tables, before the tables lose their
					// references.
					for (int i = 0; i < disposableItems.Count; i++)
					{
						if (disposableItems[i] != null
							&& disposableItems[i].IsAlive)
						{
							IDisposeStatus disposable = (IDisposeStatus)disposableItems[i].Target;
							if (disposable != null
								&& disposable.isDisposed == false)
							{
								disposable.Dispose();
							}
						}
					}

					scriptsById.Clear();
					documentObjectsById.Clear();
					scriptSequencesById.Clear();
					eventListTriggersById.Clear();
					imagesById.Clear();
					videosById.Clear();
					audioById.Clear();
					constantTimeStepArraysById.Clear();
					datasetsById.Clear();
					meshDataSetsById.Clear();
					valueDefinitionsById.Clear();
					animatableContentById.Clear();
					datasetAnimationsById.Clear();
					placemarkContentById.Clear();
					contentListsById.Clear();
					stylesById.Clear();
					elementsById.Clear();
					timersById.Clear();
					spatialTracksById.Clear();
					orientationTracksById.Clear();
					timeTracksById.Clear();
					animationTracksById.Clear();
					hierarchyDataSourcesById.Clear();
					listDataSourceById.Clear();
					updatableItems.Clear();
					readyableItems.Clear();
					rootElements.Clear();
					dataPatchesById.Clear();

					// Only bundles this document loaded are unloaded; the list is then cleared so
					// that a repeated path unloads nothing.
					foreach (string bundleName in assetBundleNames)
					{
						Application.Get().assetBundles.unloadAssetBundle(bundleName);
					}
					assetBundleNames.Clear();

					// After this, PutIdentifier and AddEnvironmentVariable throw and HasIdentifier
					// returns false.
					_identifierEnvironment = null;
					documentsToImport = null;

					Console.Log("Dispose called on: " + id + " (success)", false);
				}

				disposed = true;
			}
		}
		private bool disposed;
		public bool isDisposed
		{
			get { return disposed; }
		}

		/// <summary>
		/// Stores the value in this document's environment, so it hides any variable of the same
		/// name in the parent environment.
		/// </summary>
		[ExposedFunction]
		public void AddEnvironmentVariable(string name, object value)
		{
			if (_identifierEnvironment != null)
			{
				_identifierEnvironment.PutIdentifier(name, value);
			}
			else
			{
				throw new Exception("Unable to add environment variable '" + name + "'");
			}
		}

		/// <summary>
		/// Does nothing while an import or a bundle download is still pending; otherwise it sets
		/// readiness without asking the children.
		/// </summary>
		[ExposedFunction]
		public void ForceReady()
		{
			if (documentsToImport.Count == 0
				&& remainingBundleDownloads == 0)
			{
				_isReady = true;
			}
		}

		/// <summary>
		/// Requests only the import at the head of the queue, and only once; the next one is
		/// requested after a callback removes this one, so imports download in order.
		/// </summary>
		[ExposedFunction]
		public void PreReadyUpdate()
		{
			if (documentsToImport.Count > 0)
			{
				DocumentToImport docToImport = documentsToImport[0];
				if (docToImport.alreadyRequested == false)
				{
					DownloadManager.Get().AddDownload(
						DownloadQueueLocation.Immediate,
						DownloadPriority.Urgent,
						docToImport.url,
						null,
						DocumentToImportDownloadDone,
						DocumentToImportDownloadFailed,
						3, false, false);
					docToImport.alreadyRequested = true;
					// The changed local is written back so the alreadyRequested flag is kept even
					// if DocumentToImport is a value type and the local is a copy.
					documentsToImport[0] = docToImport;
				}
			}
		}

		/// <summary>
		/// The url goes through ProcessUrl so that entries compare equal with the lookups in
		/// IsDocumentOnImportList.
		/// </summary>
		[ExposedFunction]
		public void AddDocumentToImport(string url)
		{
			DocumentToImport documentToImport = new DocumentToImport(Application.Get().ProcessUrl(url));
			documentsToImport.Add(documentToImport);
		}

		[ExposedFunction]
		public bool IsDocumentOnImportList(string url)
		{
			url = Application.Get().ProcessUrl(url);
			for (int i = 0; i < documentsToImport.Count; i++)
			{
				if (documentsToImport[i].url == url)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The counter goes up after AddDownload is called; isFinishedDownloadingAssetBundles stays
		/// false until a callback brings it back down.
		/// </summary>
		[ExposedFunction]
		public void AddAssetBundle(string url)
		{
			DownloadManager.Get().AddDownload(
				DownloadQueueLocation.Immediate,
				DownloadPriority.Urgent,
				url,
				null,
				AssetBundleDownloadDone,
				AssetBundleDownloadFailed,
				3, false, false);
			remainingBundleDownloads++;
		}

		/// <summary>
		/// The bundle name is the last path segment up to its first dot, so a url ending
		/// "bundles/terrain.v2.unity3d" gives "terrain". A BlobDownload gives its actualUrl in
		/// place of the request url.
		/// </summary>
		private void AssetBundleDownloadDone(Download download, WWW webObject)
		{
			AssetBundle assetBundle = webObject.assetBundle;
			if (assetBundle != null)
			{
				string actualUrl = (download is BlobDownload)
					? (download as BlobDownload).actualUrl
					: download.url;
				var urlParts = actualUrl.Split('/');
				var bundleName = urlParts[urlParts.Length - 1].Split('.')[0];
				Application.Get().assetBundles.loadAssetBundle(bundleName, assetBundle);
				assetBundleNames.Add(bundleName);
			}
			// The count goes down for a null bundle too, as it does for a failure.
			remainingBundleDownloads--;
		}

		/// <summary>
		/// A failure counts as finished for the download total, so one bad bundle does not keep
		/// isFinishedDownloadingAssetBundles false.
		/// </summary>
		private void AssetBundleDownloadFailed(Download download)
		{
			failedBundleDownloads++;
			remainingBundleDownloads--;
			Console.Get().Write(
				"Failed to download an asset bundle for " + id + " from: " + download.url,
				false);
		}

		/// <summary>
		/// The fetched text is parsed into this document first, and only then is the head of the
		/// queue removed, so readiness cannot be reported before the parsed objects are registered.
		/// </summary>
		private void DocumentToImportDownloadDone(Download download, WWW webObject)
		{
			string text = webObject.text;
			Parser.Parse(this, text, DownloadManager.Get().GetURL(webObject));

			if (documentsToImport.Count > 0)
			{
				documentsToImport.RemoveAt(0);
			}
			else
			{
				Console.Log("Finished downloading a document to import, but there are " +
					"no expected documents to import.", true);
			}
		}

		/// <summary>
		/// Removing the head on failure lets the next import be requested and keeps one failed
		/// import from blocking readiness.
		/// </summary>
		private void DocumentToImportDownloadFailed(Download download)
		{
			if (documentsToImport.Count > 0)
			{
				documentsToImport.RemoveAt(0);
			}
			else
			{
				Console.Log("Finished downloading a document to import, but there are " +
					"no expected documents to import.", true);
			}
		}

		[ExposedMember]
		public string onUpdateScriptId = string.Empty;
		[ExposedMember]
		public string onDestroyScriptId = string.Empty;
		[ExposedMember]
		public string onObjectMouseOverScriptId = string.Empty;
		[ExposedMember]
		public string onObjectMouseEnterScriptId = string.Empty;
		[ExposedMember]
		public string onObjectMouseExitScriptId = string.Empty;
		[ExposedMember]
		public string onBackgroundLeftClickedScriptId = string.Empty;
		[ExposedMember]
		public string onBackgroundRightClickedScriptId = string.Empty;
		[ExposedMember]
		public string onBackgroundLeftClickedNotDraggedScriptId = string.Empty;
		[ExposedMember]
		public string onBackgroundRightClickedNotDraggedScriptId = string.Empty;
		[ExposedMember]
		public string onObjectLeftClickedScriptId = string.Empty;
		[ExposedMember]
		public string onObjectLeftClickedNotDraggedScriptId = string.Empty;
		[ExposedMember]
		public string onObjectRightClickedScriptId = string.Empty;
		[ExposedMember]
		public string onObjectRightClickedNotDraggedScriptId = string.Empty;
		[ExposedMember]
		public string onObjectClickedSecondTimeScriptId = string.Empty;
		[ExposedMember]
		public string onObjectDoubleClickedScriptId = string.Empty;

		/// <returns>True if the document is finished. False otherwise.</returns>
		public bool Update()
		{
			// An inactive document does no work and stays that way, because the only assignment in
			// this class sets _isActive to false.
			if (_isActive == false)
			{
				return _isDone;
			}

			P.F.Start("Active document update");
			try
			{
				// Queue the OnStart script
				if (onStartScriptAlreadyRun == false)
				{
					P.F.Start("OnStart");
					if (_onStartScriptId != string.Empty)
					{
						Helper.ExecuteScript(_onStartScriptId, this);
					}
					_onStartScriptAlreadyRun = true;
				}
				else
				{
					P.F.Start("Started");
				}

				// Queue the OnReady script
				if (isReady
					&& onReadyScriptAlreadyRun == false)
				{
					P.F.Next("OnReady");
					if (_onReadyScriptId != string.Empty)
					{
						Helper.ExecuteScript(_onReadyScriptId, this);
					}
					_onReadyScriptAlreadyRun = true;
				}

				// Queue the OnUpdate script
				if (onUpdateScriptId != string.Empty)
				{
					P.F.Next("OnUpdate");
					Helper.ExecuteScript(onUpdateScriptId, this);
				}

				P.F.Next("IUpdatable");
				// A for loop with Count read on each pass keeps going when an update adds new
				// items to the list.
				for (int i = 0; i < updatableItems.Count; i++)
				{
					if (updatableItems[i] != null
						&& updatableItems[i].IsAlive
						&& updatableItems[i].Target != null)
					{
						IUpdatable updater = (IUpdatable)updatableItems[i].Target;
						if (updater.isDisposed == false)
						{
							updater.TrappedUpdate();
						}
					}
				}

				P.F.Next("Interface");
				for (int i = 0; i < rootElements.Count; i++)
				{
					Element item = rootElements[i];
					item.TrappedUpdate();
				}
			}
			catch (Exception theEx)
			{
				Console.Get().Write(
					"Failed to update document " + id
						+ ", deactivating it: " + theEx.ToString(),
					false);
				_isActive = false;
			}
			finally
			{
				P.F.End();
			}

			P.F.End();
			return _isDone;
		}

		[ExposedMember]
		public bool hideDocument = false;

		/// <summary>
		/// Called for each GUI event. While a modal element id is set, events other than Repaint
		/// reach only alwaysShow elements and the modal one, so other elements are still drawn but
		/// get no input.
		/// </summary>
		public void Render()
		{
			if (hideDocument)
			{
				return;
			}

			bool showAll = (InterfaceManager.Get().isVisible
				&& (modalElementId == string.Empty || Event.current.type == EventType.Repaint)
				);

			for (int i = 0; i < rootElements.Count; i++)
			{
				Element item = rootElements[i];
				if (item.alwaysShow
					|| showAll
					|| modalElementId == item.id)
				{
					// Layout events reach only elements that use GUI layout, since the others need
					// no layout pass.
					if ((Event.current.type != EventType.Layout)
						|| item is IUsesGuiLayout)
					{
						item.Render();
					}
				}
			}
		}

		/// <summary>
		/// Uses the same visibility rules as Render, and also draws only items whose
		/// displayScreenIndex is -1 or 1.
		/// </summary>
		public void RenderSecondMonitor()
		{
			if (hideDocument)
			{
				return;
			}

			bool showAll = (InterfaceManager.Get().isVisible
				&& (modalElementId == string.Empty || Event.current.type == EventType.Repaint)
				);

			for (int i = 0; i < rootElements.Count; i++)
			{
				Element item = rootElements[i];
				if (item.alwaysShow
					|| showAll
					|| modalElementId == item.id)
				{
					if ((Event.current.type != EventType.Layout)
						|| item is IUsesGuiLayout)
					{
						if ((item.displayScreenIndex == -1) || (item.displayScreenIndex == 1))
						{
							item.Render();
						}
					}
				}
			}
		}

		[ExposedFunction]
		public void ParseAddition(string thisAddition)
		{
			// The fragment is wrapped in an XML declaration and an explorer root element so the
			// parser gets a complete document; the source label names the method it came from.
			thisAddition = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<explorer>\n" + thisAddition + "</explorer>\n";
			Parser.Parse(this, thisAddition, _id + "->ParseAddition()");
		}

		[ExposedFunction]
		public void ParseAdditionForStar(string thisAddition)
		{
			thisAddition = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<explorer>\n" + thisAddition + "</explorer>\n";
			Parser.Parse(this, thisAddition, _id + "->ParseAdditionForStar()");
		}

		[ExposedFunction]
		public void ParseAdditionForPlanet(string thisAddition)
		{
			thisAddition = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<explorer>\n" + thisAddition + "</explorer>\n";
			Parser.Parse(this, thisAddition, _id + "->ParseAdditionForPlanet()");
		}

		/// <summary>
		/// Each dataset and dataset animation is disposed and dropped from the weak lists through
		/// RemoveInterfaces, then both tables are emptied.
		/// </summary>
		[ExposedFunction]
		public void ClearDatasets()
		{
			Console.Log("clear datasets called", false);
			foreach (object obj in datasetsById.Values)
			{
				Dataset ds = obj as Dataset;
				RemoveInterfaces(ds, true);
			}
			datasetsById.Clear();

			foreach (object obj in datasetAnimationsById.Values)
			{
				DatasetAnimation ds = obj as DatasetAnimation;
				RemoveInterfaces(ds, true);
			}
			datasetAnimationsById.Clear();
		}

		/// <summary>
		/// Empty means no modal element; any other value limits non-repaint events to that element
		/// and alwaysShow ones in Render.
		/// </summary>
		[ExposedMember]
		public string modalElementId = string.Empty;

		/// <summary>
		/// Weak lists filled by AddToDocument; entries whose targets were collected stay in the
		/// lists but are skipped by every loop.
		/// </summary>
		private List<WeakReference> readyableItems;
		private List<WeakReference> updatableItems;
		private List<WeakReference> disposableItems;
		private List<Element> rootElements;
	}
}
