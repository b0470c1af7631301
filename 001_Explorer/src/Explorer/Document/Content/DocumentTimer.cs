/*
 * Exposes a Timer as document content and runs a document script when the timer finishes. Both
 * constructors route the timer's finish callback to OnFinishScriptCall, and Update drives the
 * timer once per content update. WriteToXmlAsDocumentTimer writes a timer back out as a
 * documentTimer element.
 */
using System;
using System.Xml;
using XmlElement = Common.Xml.XmlElement;
using UnityEngine;
using Common.Xml;
using EcmaScript;
using Common.Time;

namespace Explorer.Document.Content {
    [Serializable]
    public class DocumentTimer : Content {
        [ExposedMember]
        public Timer timer {
            get { return _timer; }
        }

        [ExposedMember]
        public string onFinishScriptId = "";

        private Timer _timer;

        public DocumentTimer(string id, Document parentDocument)
			: base(id, parentDocument)
		{
            _timer = new Timer();
            // The callback is bound in each constructor, so finishing works whichever constructor
            // made the object.
            _timer.onTimerFinish = OnFinishScriptCall;
        }

        public DocumentTimer(string id, Document parentDocument, Timer timer)
			: base(id, parentDocument)
		{
            _timer = timer;
            _timer.onTimerFinish = OnFinishScriptCall;
        }

        public static DocumentTimer Parse(XmlElement rootElem, Document document) {
            string id = XmlParser.ParseStringAttribute("id", rootElem, "");
            Timer timer = Timer.Parse(rootElem);

            // Both an id and a parsable timer are required; otherwise null is returned.
            if (id != "" && timer != null) {
                DocumentTimer obj = new DocumentTimer(id, document, timer);

                obj.onFinishScriptId = Parser.ParseEvent("onFinish", rootElem, document, obj.onFinishScriptId);

                return obj;
            }

            return null;
        }

        public static void WriteToXmlAsDocumentTimer(
            System.IO.StringWriter writer,
            int depth,
            Timer timer,
            string id)
        {
            // One tab per depth level: depth 2 indents the element by two tabs.
            string padding = String.Empty.PadLeft(depth, '\t');
            writer.Write(padding);
            writer.Write("<documentTimer");

            writer.Write(" id=\"" + id + "\"");
            writer.Write(" startingTime=\"" + timer.startingTime + "\"");
            // Only id and the two times are written; onFinishScriptId is not, so an element read
            // back has no finish script.
            writer.Write(" endingTime=\"" + timer.endingTime + "\"");


            writer.Write("/>");
            writer.WriteLine();
        }

        public override void Update() {
            _timer.TrappedUpdate();
        }

        public void OnFinishScriptCall() {
            // An empty id means no script is bound, so finishing does nothing.
            if (onFinishScriptId != "") {
                Helper.ExecuteScript(onFinishScriptId, parentDocument, null);
            }
        }

        protected override void Dispose(bool disposing) {
            if (!disposed && disposing) {
                _timer = null;
            }

            base.Dispose(disposing);
        }
    }
}
