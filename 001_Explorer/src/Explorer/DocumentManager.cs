/*
 * Tracks every document the explorer has loaded and moves each one through two stages: AddDocument
 * puts it in a queue, Update promotes it to the active set once its imports and asset-bundle
 * downloads are done, and Update later disposes and drops it when the document's own Update asks
 * to close. Ids are held twice, in a Hashtable for lookup and in a sorted array that
 * GetDocumentById binary-searches first. Rendering, enumeration and every input handler touch only
 * active documents. The input handlers skip any document whose modalElementId is not empty, so
 * while it shows a modal element its event scripts do not run.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using EcmaScript;
using Explorer.Document;

namespace Explorer {
    public class DocumentManager : IEnumerable {
        private static DocumentManager instance = null;

        /// <summary>
        /// Array.BinarySearch gives reliable answers only on a sorted array, so ids must go in
        /// through SortedAdd and out by index; a plain append would make GetDocumentById and
        /// RemoveDocument miss ids that are present.
        /// </summary>
        private string[]            documentsList;          // sorted by key
        private Hashtable           documentsById;          // key is document.id

        /// <summary>
        /// AddDocument refuses a document that is already in this array or in _activeDocuments, so
        /// a document is queued at most once through that path.
        /// </summary>
        private Document.Document[] _queuedDocuments;       // to be launched (not ready c.f. launched, and isn't running yet)
        private Document.Document[] _activeDocuments;       // currently displayed/running

        private DocumentDescription _launcher;


        /// <summary>
        /// Private, so the only instance comes from Get; both lists start as zero-length arrays
        /// rather than null, so every Length-bounded loop simply runs zero times before any
        /// document is added.
        /// </summary>
        private DocumentManager() {
            documentsList   = ArrayUtil<string>.Create(0);   // empty
            documentsById   = new Hashtable();

            _queuedDocuments = ArrayUtil<Document.Document>.Create(0);    // empty array
            _activeDocuments = ArrayUtil<Document.Document>.Create(0);    // empty array

            _launcher = new DocumentDescription(string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// Creates the shared instance on the first call and returns that same object on every
        /// later call.
        /// </summary>
        public static DocumentManager Get() {
            if (instance == null) {
                instance = new DocumentManager();
            }

            return instance;
        }

        [ExposedFunction]
        public Document.Document GetDocumentById(string id) {
            // An id that was never registered, or was cleared by RemoveDocument, is rejected here
            // and the method returns null without touching the Hashtable.
            if (Array.BinarySearch<string>(documentsList, id) >= 0) {
                return (Document.Document)documentsById[id];
            }

            return null;
        }


        public Document.Document[] queuedDocuments {
            get {
                return _queuedDocuments;
            }
        }

        public Document.Document[] activeDocuments {
            get {
                return _activeDocuments;
            }
        }


        /// <summary>
        /// Enumerates only active documents; queued documents are not visited by foreach over the
        /// manager.
        /// </summary>
        public IEnumerator GetEnumerator() {
            return _activeDocuments.GetEnumerator();
        }


        /// <summary>
        /// Returns true only when the document is newly queued; a null argument or a document
        /// already queued or active returns false.
        /// </summary>
        public bool AddDocument(Document.Document document) {
            if (document == null) {
                return false;
            }

            // The indexer assignment overwrites an existing entry with the same id instead of
            // throwing as Hashtable.Add would, so the latest document registered under an id wins
            // the lookup.
            documentsById[document.id] = document;
            ArrayUtil<string>.SortedAdd(ref documentsList, document.id);

            // Registration above happens before these checks, so a document that is already queued
            // or active still has its id re-mapped even though the call returns false.
            if (ArrayUtil<Document.Document>.Contains(_queuedDocuments, document)) {
                return false;
            }

            if (ArrayUtil<Document.Document>.Contains(_activeDocuments, document)) {
                return false;
            }

            ArrayUtil<Document.Document>.Add(ref _queuedDocuments, document);
            return true;
        }
        /// <summary>
        /// Clears every id that maps to this exact instance, then takes it out of whichever list
        /// holds it; the return value reports only the list removal, so ids can be cleared while
        /// the method still returns false.
        /// </summary>
        public bool RemoveDocument(Document.Document document)
        {
            // Keys are gathered first because removing entries from a Hashtable while enumerating
            // it makes the enumerator throw InvalidOperationException.
            List<string> toRemove = new List<string>();
            foreach (DictionaryEntry entry in documentsById)
            {
                // entry.Value is typed object, so == compares references: another document with
                // equal contents is not matched.
                if (entry.Value == document)
                {
                    toRemove.Add((string)entry.Key);
                }
            }
            foreach (var id in toRemove)
            {
                // A negative result means the id is not in the sorted array; the Hashtable entry
                // is still removed below.
                var index = Array.BinarySearch(documentsList, id);
                if (index >= 0)
                {
                    ArrayUtil<string>.RemoveAt(ref documentsList, index);
                }
                documentsById.Remove(id);
            }

            if (ArrayUtil<Document.Document>.Contains(_queuedDocuments, document))
            {
                ArrayUtil<Document.Document>.Remove(ref _queuedDocuments, document);
                return true;
            }

            if (ArrayUtil<Document.Document>.Contains(_activeDocuments, document))
            {
                ArrayUtil<Document.Document>.Remove(ref _activeDocuments, document);
                return true;
            }

            return false;
        }


        /// <summary>
        /// The queued stage runs before the active stage, so a document promoted during this call
        /// already receives its first Update in the same call.
        /// </summary>
        public void Update() {
            // update queued documents
            for (int i=0; i<_queuedDocuments.Length; ++i) {
                Document.Document document = _queuedDocuments[i];

                // PreReadyUpdate runs on every call for as long as the document stays queued,
                // including the call in which it is promoted.
                document.PreReadyUpdate();
                if (document.isFinishedImportingDocuments && document.isFinishedDownloadingAssetBundles) {
                    // Example: imports and downloads done, isReady false and openOnlyWhenReady
                    // true leaves the document queued; with openOnlyWhenReady false the same
                    // document is promoted right away.
                    if (document.isReady || !document.openOnlyWhenReady) {
                        // move to active documents
                        ArrayUtil<Document.Document>.Add(ref _activeDocuments, document);
                        ArrayUtil<Document.Document>.Remove(ref _queuedDocuments, document);
                        // After the removal the next queued document sits at index i, so i steps
                        // back to avoid skipping it.
                        --i;
                    }
                }
            }

            // update active documents
            for (int i=0; i<_activeDocuments.Length; ++i) {
                Document.Document document = _activeDocuments[i];
                // A true result means the document closes: it is disposed before removal. Only
                // RemoveDocument clears its id entries.
                bool shouldClose = document.Update();
                if (shouldClose) {
                    document.Dispose();

                    ArrayUtil<Document.Document>.Remove(ref _activeDocuments, document);
                    // Same index step-back as the queued loop, for the same reason.
                    --i;
                }
            }
        }
        /// <summary>
        /// Draws each active document in array order, then resets the shared GUI colour once after
        /// all of them.
        /// </summary>
        public void Render() {
            for (int i=0; i<_activeDocuments.Length; ++i) {
                Document.Document document = _activeDocuments[i];
                document.Render();
            }

            // safety: some code retains an old color value instead of the user's preference
            UnityEngine.GUI.color = UnityEngine.Color.white;
        }
        /// <summary>
        /// Same pass and colour reset as Render, calling each document's second-monitor drawing
        /// instead.
        /// </summary>
        public void RenderSecondMonitor() {
            for (int i=0; i<_activeDocuments.Length; ++i) {
                Document.Document document = _activeDocuments[i];
                document.RenderSecondMonitor();
            }

            // safety: some code retains an old color value instead of the user's preference
            UnityEngine.GUI.color = UnityEngine.Color.white;
        }


        /// <summary>
        /// Built from three empty strings in the constructor; nothing in this class replaces it.
        /// </summary>
        [ExposedMember]
        public DocumentDescription launcher {
            get {
                return _launcher;
            }
        }


        /// <summary>
        /// The mouse handlers hand the object under the pointer to each eligible document's
        /// matching script as a variable named "mouseOverObject".
        /// </summary>
        public void OnObjectMouseOver(Objects.SystemObject mouseOverObject) {
            for (int i=0; i<_activeDocuments.Length; ++i) {
                Document.Document document = _activeDocuments[i];
                if (document.modalElementId == string.Empty) {
                    Helper.ExecuteScriptWithVariable(document.onObjectMouseOverScriptId, _activeDocuments[i], "mouseOverObject", mouseOverObject);
                }
            }
        }
        public void OnObjectMouseEnter(Objects.SystemObject mouseOverObject) {
            for (int i=0; i<_activeDocuments.Length; ++i) {
                Document.Document document = _activeDocuments[i];
                if (document.modalElementId == string.Empty) {
                    Helper.ExecuteScriptWithVariable(document.onObjectMouseEnterScriptId, _activeDocuments[i], "mouseOverObject", mouseOverObject);
                }
            }
        }
        public void OnObjectMouseExit(Objects.SystemObject mouseOverObject) {
            for (int i=0; i<_activeDocuments.Length; ++i) {
                Document.Document document = _activeDocuments[i];
                if (document.modalElementId == string.Empty) {
                    Helper.ExecuteScriptWithVariable(document.onObjectMouseExitScriptId, _activeDocuments[i], "mouseOverObject", mouseOverObject);
                }
            }
        }


        /// <summary>
        /// The background handlers run the matching script with no local variables, passing null as
        /// the script argument.
        /// </summary>
        public void OnBackgroundLeftClicked(){
            for (int i=0; i<_activeDocuments.Length; ++i) {
                Document.Document document = _activeDocuments[i];
                if (document.modalElementId == string.Empty) {
                    Helper.ExecuteScript(document.onBackgroundLeftClickedScriptId, _activeDocuments[i], null);
                }
            }
        }
        public void OnBackgroundRightClicked(){
            for (int i=0; i<_activeDocuments.Length; ++i) {
                Document.Document document = _activeDocuments[i];
                if (document.modalElementId == string.Empty) {
                    Helper.ExecuteScript(document.onBackgroundRightClickedScriptId, _activeDocuments[i], null);
                }
            }
        }
        public void OnBackgroundLeftClickedNotDragged(){
            for (int i=0; i<_activeDocuments.Length; ++i) {
                Document.Document document = _activeDocuments[i];
                if (document.modalElementId == string.Empty) {
                    Helper.ExecuteScript(document.onBackgroundLeftClickedNotDraggedScriptId, _activeDocuments[i], null);
                }
            }
        }
        public void OnBackgroundRightClickedNotDragged(){
            for (int i=0; i<_activeDocuments.Length; ++i) {
                Document.Document document = _activeDocuments[i];
                if (document.modalElementId == string.Empty) {
                    Helper.ExecuteScript(document.onBackgroundRightClickedNotDraggedScriptId, _activeDocuments[i], null);
                }
            }
        }


        /// <summary>
        /// Both locals, "camera" and "clickedObject", are added before execution, and the Script
        /// returned by the first AddLocalVariable call is the one passed to ExecuteScript.
        /// </summary>
        public void OnObjectLeftClicked(Objects.SystemObject clickedObject, Camera.Camera explorerCamera) {
            for (int i=0; i<_activeDocuments.Length; ++i) {
                Document.Document document = _activeDocuments[i];
                if (document.modalElementId == string.Empty) {
                    EcmaScript.Script script = Helper.AddLocalVariable(document.onObjectLeftClickedScriptId, _activeDocuments[i], "camera", explorerCamera);
                    Helper.AddLocalVariable(document.onObjectLeftClickedScriptId, _activeDocuments[i], "clickedObject", clickedObject);
                    Helper.ExecuteScript(document.onObjectLeftClickedScriptId, _activeDocuments[i], script);
                }
            }
        }
        /// <summary>
        /// Same two-variable pattern as OnObjectLeftClicked, using the not-dragged left-click
        /// script id.
        /// </summary>
        public void OnObjectLeftClickedNotDragged(Objects.SystemObject clickedObject, Camera.Camera explorerCamera) {
            for (int i=0; i<_activeDocuments.Length; ++i) {
                Document.Document document = _activeDocuments[i];
                if (document.modalElementId == string.Empty) {
                    EcmaScript.Script script = Helper.AddLocalVariable(document.onObjectLeftClickedNotDraggedScriptId, _activeDocuments[i], "camera", explorerCamera);
                    Helper.AddLocalVariable(document.onObjectLeftClickedNotDraggedScriptId, _activeDocuments[i], "clickedObject", clickedObject);
                    Helper.ExecuteScript(document.onObjectLeftClickedNotDraggedScriptId, _activeDocuments[i], script);
                }
            }
        }
        /// <summary>
        /// Same pattern, using the right-click script id.
        /// </summary>
        public void OnObjectRightClicked(Objects.SystemObject clickedObject, Camera.Camera explorerCamera) {
            for (int i=0; i<_activeDocuments.Length; ++i) {
                Document.Document document = _activeDocuments[i];
                if (document.modalElementId == string.Empty) {
                    EcmaScript.Script script = Helper.AddLocalVariable(document.onObjectRightClickedScriptId, _activeDocuments[i], "camera", explorerCamera);
                    Helper.AddLocalVariable(document.onObjectRightClickedScriptId, _activeDocuments[i], "clickedObject", clickedObject);
                    Helper.ExecuteScript(document.onObjectRightClickedScriptId, _activeDocuments[i], script);
                }
            }
        }
        /// <summary>
        /// Same pattern, using the not-dragged right-click script id.
        /// </summary>
        public void OnObjectRightClickedNotDragged(Objects.SystemObject clickedObject, Camera.Camera explorerCamera) {
            for (int i=0; i<_activeDocuments.Length; ++i) {
                Document.Document document = _activeDocuments[i];
                if (document.modalElementId == string.Empty) {
                    EcmaScript.Script script = Helper.AddLocalVariable(document.onObjectRightClickedNotDraggedScriptId, _activeDocuments[i], "camera", explorerCamera);
                    Helper.AddLocalVariable(document.onObjectRightClickedNotDraggedScriptId, _activeDocuments[i], "clickedObject", clickedObject);
                    Helper.ExecuteScript(document.onObjectRightClickedNotDraggedScriptId, _activeDocuments[i], script);
                }
            }
        }

        /// <summary>
        /// Same pattern, using the clicked-second-time script id.
        /// </summary>
        public void OnObjectClickedSecondTime(Objects.SystemObject clickedObject, Camera.Camera explorerCamera) {
            for (int i=0; i<_activeDocuments.Length; ++i) {
                Document.Document document = _activeDocuments[i];
                if (document.modalElementId == string.Empty) {
                    EcmaScript.Script script= Helper.AddLocalVariable(document.onObjectClickedSecondTimeScriptId, _activeDocuments[i], "camera", explorerCamera);
                    Helper.AddLocalVariable(document.onObjectClickedSecondTimeScriptId, _activeDocuments[i], "clickedObject", clickedObject);
                    Helper.ExecuteScript(document.onObjectClickedSecondTimeScriptId, _activeDocuments[i], script);
                }
            }
        }
        /// <summary>
        /// Same pattern, using the double-click script id.
        /// </summary>
        public void OnObjectDoubleClicked(Objects.SystemObject clickedObject, Camera.Camera explorerCamera) {
            for (int i=0; i<_activeDocuments.Length; ++i) {
                Document.Document document = _activeDocuments[i];
                if (document.modalElementId == string.Empty) {
                    EcmaScript.Script script = Helper.AddLocalVariable(document.onObjectDoubleClickedScriptId, _activeDocuments[i], "camera", explorerCamera);
                    Helper.AddLocalVariable(document.onObjectDoubleClickedScriptId, _activeDocuments[i], "clickedObject", clickedObject);
                    Helper.ExecuteScript(document.onObjectDoubleClickedScriptId, _activeDocuments[i], script);
                }
            }
        }
    }
}
