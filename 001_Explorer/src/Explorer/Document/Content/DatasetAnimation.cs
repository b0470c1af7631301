/*
 * Plays a sequence of document contents as animation frames, keeping one frame shown at a time: it
 * looks each frame's id up in the parent document, removes the current content and applies the
 * next. Frame ids are stored only as strings. Nothing is resolved until a frame is stepped to,
 * checked for readiness or measured for download progress. While playing, Update advances the
 * frame on a timer. GoToNextFrame and GoToPreviousFrame refuse to move when the target frame is
 * not ready, and start its background download instead. Reset and ClearAllFrames stop playback and
 * return the index to the first frame.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using XmlElement = Common.Xml.XmlElement;
using UnityEngine;
using Common.Xml;
using EcmaScript;
using Common;
using Common.Time;

namespace Explorer.Document.Content {
    public class DatasetAnimation : Content, IDownloadProgress {
        /// <summary>
        /// Seconds between frames, or a count of updates when playFrameSynchronous is set; the
        /// setter keeps it at zero or above.
        /// </summary>
        private float _frameInterval = 0.5f;

        //When true, each update advances the animation timer by one frame
        //instead of by the elapsed time.
        [ExposedMember]
        public bool playFrameSynchronous = false;

        /// <summary>
        /// Index into animatableContentIds of the frame now shown; only a successful step, Reset or
        /// ClearAllFrames changes it.
        /// </summary>
        private int _currentFrameIndex = 0;

        [ExposedMember]
        public int currentFrameIndex {
            get { return _currentFrameIndex; }
        }

		[ExposedMember]
		public string currentFrameId
		{
			get
			{
				// The range check also covers the empty list, so with no frames this returns an
				// empty string.
				if (_currentFrameIndex >= 0 && _currentFrameIndex < animatableContentIds.Count)
				{
					return animatableContentIds[_currentFrameIndex];
				}
				else
				{
					return string.Empty;
				}
			}
		}
		

        [ExposedMember]
        public int numOfFrames {
            get { return animatableContentIds.Count; }
        }

        [ExposedMember]
        public bool allFramesAreReady {
            get {
                // An animation with no frames counts as ready, matching downloadProgress returning
                // 1 in the same case.
                if (animatableContentIds.Count == 0) {
                    return true;
                }

                foreach (string datasetRecordId in animatableContentIds) {
                    IAnimatableContent datasetRecord = parentDocument.GetAnimatableContentById(datasetRecordId);
                    if (!datasetRecord.isReady) {
                        return false;
                    }
                }

                return true;
            }
        }

        [ExposedMember]
        public string[] frameIds {
            get {
                return animatableContentIds.ToArray();
            }
        }

        [ExposedMember]
        public string firstFrameId {
            get {
                if (animatableContentIds.Count > 0) {
                    return animatableContentIds[0];
                } else {
                    return "";
                }
            }
        }

        [ExposedMember]
        public string lastFrameId {
            get {
                if (animatableContentIds.Count > 0) {
                    return animatableContentIds[animatableContentIds.Count - 1];
                } else {
                    return "";
                }
            }
        }

        [ExposedMember]
        public float frameInterval {
            get { return _frameInterval; }
            // Negative values clamp to 0, e.g. -0.2 becomes 0, which lets Update try to advance on
            // every call.
            set { _frameInterval = Mathf.Clamp(value, 0, float.PositiveInfinity); }
        }

        [ExposedMember]
        public bool isPlaying {
            get { return _isPlaying; }
        }

        private List<string> animatableContentIds;
        /// <summary>
        /// Accumulates elapsed time or update counts since the last successful frame change.
        /// </summary>
        private float animationTimer;
        private bool _isPlaying = false;

        public DatasetAnimation(string id, Document parentDocument) : base(id, parentDocument) {
            animatableContentIds = new List<string>();
        }

        public static DatasetAnimation Parse(XmlElement rootElem, Document document) {
            string id = XmlParser.ParseStringAttribute("id", rootElem, "");

            if (id != "") {
                DatasetAnimation obj = new DatasetAnimation(id, document);

                // Both attribute names are read in turn, so when both are present frameInterval
                // wins; each value goes through the setter and is clamped.
                obj.frameInterval = XmlParser.ParseFloatAttribute("interval", rootElem, obj.frameInterval);
                obj.frameInterval = XmlParser.ParseFloatAttribute("frameInterval", rootElem, obj.frameInterval);
                obj.playFrameSynchronous = XmlParser.ParseBoolAttribute("playFrameSynchronous", rootElem, obj.playFrameSynchronous);

                // Each child element adds one frame in document order; a child without an id adds
                // an empty id.
                foreach (XmlElement childRoot in rootElem.ChildNodes) {
                    string animatableContentId = XmlParser.ParseStringAttribute("id", childRoot, "");
                    obj.AddFrame(animatableContentId);
                }

                return obj;
            }

            return null;
        }
        
        protected override void Dispose(bool disposing) {
            if (!disposed && disposing) {
                // Pausing stops Update from stepping frames once the object is being torn down.
                Pause();
            }

            base.Dispose(disposing);
        }

        [ExposedFunction]
        public void RemoveAllReferencedDatasetsFromDocument() {
            // Removes each referenced content from the document but leaves the frame id list as it
            // is.
            for (int i = 0; i < animatableContentIds.Count; ++i) {
                string datasetRecordId = animatableContentIds[i];
                IAnimatableContent datasetRecord = parentDocument.GetAnimatableContentById(datasetRecordId);
                
                if (datasetRecord != null) {
                    parentDocument.RemoveFromDocument(datasetRecord);
                }
            }
        }

        [ExposedFunction]
        public void AddFrame(string id) {
            animatableContentIds.Add(id);
        }

        [ExposedFunction]
        public void ClearAllFrames() {
			// Only the shown frame has been applied, so only it needs removing before the ids are
			// dropped.
			if (animatableContentIds.Count > 0)
			{
				IAnimatableContent currContent = parentDocument.GetAnimatableContentById(
					animatableContentIds[_currentFrameIndex]);

				if (currContent != null)
				{
					// Remove the current animatable content from the document.
					currContent.Remove();
				}
			}

			// Now clear out the animatable content.
            animatableContentIds.Clear();
            // Unity frees assets that nothing references any more, such as textures of the frames
            // just dropped.
            Resources.UnloadUnusedAssets();

            // With the list now empty, Reset skips its removal branch and only sets the index to 0
            // and stops playback.
            Reset();
        }

        public override void Update() {
            if (_isPlaying) {
                // With playFrameSynchronous each update adds 1, so any interval of 1 or less
                // advances on every update; otherwise the elapsed time from DeltaTimeManager.dt is
                // added.
                animationTimer += playFrameSynchronous ? 1.0f : DeltaTimeManager.dt;

                if (animationTimer >= _frameInterval) {
                    bool success = GoToNextFrame();

                    // The timer is not reset when the next frame is not ready, so the step is
                    // retried on every following update until it succeeds.
                    if (success) {
                        animationTimer = 0;
                    }
                }
            }
        }

        [ExposedFunction]
        public void Play() {
            _isPlaying = true;
        }

        [ExposedFunction]
        public void Pause() {
            _isPlaying = false;
        }

        [ExposedFunction]
        public void Reset() {
            // A shown frame other than the first is removed, since advancing from the first
            // frame removes only that one.
            if (_currentFrameIndex > 0 && _currentFrameIndex < animatableContentIds.Count) {
                IAnimatableContent currContent = parentDocument.GetAnimatableContentById(animatableContentIds[_currentFrameIndex]);
                if (currContent != null) {
                    currContent.Remove();
                }
            }
            _currentFrameIndex = 0;
            _isPlaying = false;
        }

        [ExposedFunction]
        public bool GoToNextFrame() {
            if (animatableContentIds.Count > 0) {
                // Wraps past the end: with 3 frames, index 2 goes to 0.
                int newFrameIndex = (_currentFrameIndex + 1) % animatableContentIds.Count;

                IAnimatableContent currContent = parentDocument.GetAnimatableContentById(animatableContentIds[_currentFrameIndex]);
                IAnimatableContent newContent = parentDocument.GetAnimatableContentById(animatableContentIds[newFrameIndex]);


                // A target id the document cannot resolve leaves everything unchanged and returns
                // false.
                if (newContent != null) {
                    if (newContent.isReady) {
                        if (currContent != null) {
                            // The old frame is removed before the new one is applied, so only one
                            // frame is shown at a time.
                            currContent.Remove();
                        }
                        newContent.Apply();
                        _currentFrameIndex = newFrameIndex;

                        return true;
                    } else {
                        // Not ready: request its download and report failure, leaving the index in
                        // place so a later call can retry.
                        newContent.ForceBackgroundDownload();
                    }
                }
            }

            return false;
        }

        [ExposedFunction]
        public bool GoToPreviousFrame() {
            if (animatableContentIds.Count > 0) {
                // Adding the count keeps the value non-negative before the modulo: with 3 frames,
                // index 0 gives (0 - 1 + 3) % 3 = 2.
                int newFrameIndex = ((_currentFrameIndex - 1) + animatableContentIds.Count) % animatableContentIds.Count;

                IAnimatableContent currContent = parentDocument.GetAnimatableContentById(animatableContentIds[_currentFrameIndex]);
                IAnimatableContent newContent = parentDocument.GetAnimatableContentById(animatableContentIds[newFrameIndex]);

                if (newContent != null) {
                    if (newContent.isReady) {
                        if (currContent != null) {
                            currContent.Remove();
                        }
                        newContent.Apply();
                        _currentFrameIndex = newFrameIndex;

                        return true;
                    } else {
                        newContent.ForceBackgroundDownload();
                    }
                }
            }

            return false;
        }

        [ExposedFunction]
        public void ModifyTimeInterval(float timeIntervalChange) {
            // Same clamp as the frameInterval setter: 0.5 plus -1 gives 0.
            _frameInterval = Mathf.Clamp(_frameInterval + timeIntervalChange, 0, float.PositiveInfinity);
        }

        #region IDownloadProgress Implementation

        [ExposedMember]
        public bool isDownloadDone {
            // Done means every frame reports isReady.
            get { return allFramesAreReady; }
        }

        [ExposedMember]
        public float downloadProgress {
            get { 
                if (animatableContentIds.Count == 0) {
                    return 1.0f;
                }

                // Average of the frames' progress, each content cast to IDownloadProgress: frames
                // at 1, 1, 0.5 and 0 give 2.5 / 4 = 0.625.
                int numRecords = animatableContentIds.Count;
                float total = 0;
                foreach (string animatableContentId in animatableContentIds) {
                    IDownloadProgress animatableContent = (IDownloadProgress)parentDocument.GetAnimatableContentById(animatableContentId);
                    total += animatableContent.downloadProgress;
                }
                return total / numRecords;
            }
        }

        #endregion
    }
}
