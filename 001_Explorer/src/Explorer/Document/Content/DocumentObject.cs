/*
 * Wraps a SystemObject built from XML so it lives as document content. It can replace an object
 * already registered under the same id in the application's library. When replacing, the old
 * object's parent and optionally its children move to the new object, which is then registered in
 * place of the old one. Disposal destroys the SystemObject unless the replacing element set
 * destroy to false.
 */
using System.Xml;
using XmlElement = Common.Xml.XmlElement;
using UnityEngine;
using Common.Xml;
using EcmaScript;
using Explorer.Objects;

namespace Explorer.Document.Content {
    public class DocumentObject : Content {
        [ExposedMember]
        public SystemObject systemObject {
            get { return _systemObject; }
        }

        [ExposedMember]
        public bool doDestroy {
            get { return _doDestroy; }
        }

        private SystemObject _systemObject;
        /// <summary>
        /// Only the replace path can clear this; in the other path the destroy attribute is read
        /// but not used.
        /// </summary>
        private bool _doDestroy = true;

		public DocumentObject(string id, Document parentDocument)
			: base(id, parentDocument)
		{
		}

        public static DocumentObject Parse(XmlElement rootElem, Document document) {
            string id = XmlParser.ParseStringAttribute("id", rootElem, "");

            if (id != "") {
                DocumentObject obj = new DocumentObject(id, document);
                obj.Parse(rootElem);
                return obj;
            }
            return null;
        }

        public void Parse(XmlElement rootElem) {
            if (rootElem != null) {
                string parent = XmlParser.ParseStringAttribute("parent", rootElem, null);
                Debug.Log("PARENT " + parent);
                bool replace = XmlParser.ParseBoolAttribute("replace", rootElem, false);
                bool keepChildren = XmlParser.ParseBoolAttribute("keepChildren", rootElem, true);
                bool doDestroy = XmlParser.ParseBoolAttribute("destroy", rootElem, true);

                // Replacement happens only when an object with this content's id is already in the
                // library; otherwise a new object is parsed and the library is left alone.
                if (replace && Application.Get().systemObjectLibrary.ContainsKey(this.id)) {
                    SystemObject oldSystemObject = Application.Get().systemObjectLibrary[this.id] as SystemObject;
                    SystemObject parentObject = oldSystemObject.parent;
                    // Children are detached before the old object is disposed so they survive and
                    // can be handed to the new one.
                    SystemObject[] children = keepChildren ? oldSystemObject.ClearChildren() : null;
                    oldSystemObject.Dispose();
                    _systemObject = SystemObject.Parse(rootElem, false);

                    if (keepChildren) {
                        _systemObject.SetChildren(children);
                    }

                    _systemObject.parent = parentObject;

                    // Registers the new object under the same id so later lookups find it instead
                    // of the disposed one.
                    Application.Get().SetObjectById(this.id, this._systemObject);

                    if (!doDestroy) {
                        _doDestroy = false;
                    }
                } else {
                    _systemObject = SystemObject.Parse(rootElem, false);
                }
                // An explicit parent attribute is applied last, overriding any parent carried over
                // from a replaced object, but only when that id exists in the library.
                if (parent != null && Application.Get().systemObjectLibrary.ContainsKey(parent)) {
                    _systemObject.parent = Application.Get().systemObjectLibrary[parent] as SystemObject;
                }
            }
        }

        protected override void Dispose(bool disposing) {
            if (!disposed && disposing) {
                // With _doDestroy false the SystemObject is left alive; the reference is dropped
                // either way.
                if (_systemObject != null && _doDestroy) {
                    _systemObject.Dispose();
                }
                _systemObject = null;
            }

            base.Dispose(disposing);
        }
    }
}
