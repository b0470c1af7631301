/*
 * Runs a document script for each item of a list data source whose time the simulation clock has
 * just crossed, in either direction. Activate stamps each item with an eventTime attribute and
 * turns triggering on. Update then runs the update script and collects the items whose eventTime
 * lies between the clock's last two times. It sorts them and runs the event script once per item.
 * Update and GetNextEvent both read eventTime, so Activate must run before them. Triggering
 * switches itself off when every item fires in one update, unless alwaysTriggerEvents is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using XmlElement = Common.Xml.XmlElement;
using UnityEngine;
using Common.Xml;
using EcmaScript;
using Common.Time;
using Explorer.Document.Data;

namespace Explorer.Document.Content {
    public class EventListTrigger : Content {

        [ExposedMember]
        public DocumentListDataSource dataSource {
            get { return dataSourceDescription; }
        }

        [ExposedMember]
        public bool doTriggerEvents {
            get { return _doTriggerEvents; }
        }

        public DocumentListDataSource dataSourceDescription;

        [ExposedMember]
        public string onUpdateScriptId = "";
        [ExposedMember]
        public string onEventScriptId = "";

        /// <summary>
        /// Set by Activate, cleared by Deactivate or by Update once all events have fired.
        /// </summary>
        private bool _doTriggerEvents = false;
        [ExposedMember]
        public bool alwaysTriggerEvents = false;

        /// <summary>
        /// Added only to times parsed from timeStamp; a numeric time attribute is used as it is.
        /// </summary>
        [ExposedMember]
        public double timeOffset = 0.0;

        public EventListTrigger(string id, Document parentDocument)
			: base(id, parentDocument)
		{
            // Rebuilt on every Update; keys are negated distances between the current time and
            // each event's time.
            eventsToFire = new SortedList<double, DynamicObject>();
        }

        public static EventListTrigger Parse(XmlElement rootElem, Document document) {
            string id = XmlParser.ParseStringAttribute("id", rootElem, "");

            if (id != "") {
                EventListTrigger obj = new EventListTrigger(id, document);
                obj.Parse(rootElem);

                return obj;
            }

            return null;
        }

        public void Parse(XmlElement rootElem) {
            if (rootElem != null) {
                // Without a data element, dataSourceDescription stays null.
                if (rootElem.HasElem("data")) {
                    XmlElement datasourceElement = rootElem.GetFirstElem("data");
                    dataSourceDescription = DocumentListDataSource.Parse(datasourceElement, this.parentDocument);
                }

                alwaysTriggerEvents = XmlParser.ParseBoolAttribute("alwaysTriggerEvents", rootElem, alwaysTriggerEvents);

                onUpdateScriptId = Parser.ParseEvent("onUpdate", rootElem, parentDocument, onUpdateScriptId);
                onEventScriptId = Parser.ParseEvent("onEvent", rootElem, parentDocument, onEventScriptId);
            }
        }

        protected override void Dispose(bool disposing) {
            if (!disposed && disposing) {
                if (dataSourceDescription != null) {
                    dataSourceDescription.Dispose();
                }

                eventsToFire = null;
            }

            base.Dispose(disposing);
        }

        [ExposedFunction]
        public void Activate() {

            // parse the time if there
            IEnumerable dataSource = dataSourceDescription.GetDataSource();
            if (dataSource != null) {
                foreach (object obj in dataSource) {
                    DynamicObject dynamicObject = obj as DynamicObject;
                    double eventTime = double.NaN;
                    if (dynamicObject.HasAttribute("timeStamp")) {
                        // timeStamp is a UTC string converted to J2000 seconds; with timeOffset 10
                        // the stored time is 10 seconds later.
                        eventTime = TimeUtil.UtcToJ2000((string)dynamicObject.GetAttribute("timeStamp")) + timeOffset;
                    }
                    // Checked after timeStamp, so when both attributes exist the numeric time
                    // wins.
                    if (dynamicObject.HasAttribute("time")) {
                        eventTime = double.Parse((string)dynamicObject.GetAttribute("time"), System.Globalization.CultureInfo.InvariantCulture);
                    }

                    // Items with neither attribute get no eventTime.
                    if (!double.IsNaN(eventTime)) {
                        dynamicObject.PutAttribute("eventTime", eventTime);
                    }
                }
            }

            _doTriggerEvents = true;
        }

        [ExposedFunction]
        public void Deactivate() {
            _doTriggerEvents = false;
        }

        [ExposedFunction]
        public DynamicObject GetNextEvent() {
            // Returns the first item in source order whose time is later than now, which is not
            // necessarily the earliest one; null when there is none or no data.
            double time = TimeManager.Get().time;
            IEnumerable dataSource = dataSourceDescription.GetDataSource();
            if (dataSource != null) {
                foreach (object obj in dataSource) {
                    DynamicObject dynamicObject = obj as DynamicObject;
                    double eventTime = (double)dynamicObject.GetAttribute("eventTime");

                    if (eventTime > time) {
                        return dynamicObject;
                    }
                }
            }
            return null;
        }

        public override void Update() {
            if (_doTriggerEvents) {
                if (onUpdateScriptId != "") {
                    // The update script runs on every update while active, before any events fire,
                    // and sees this object as eventListTrigger.
                    Helper.ExecuteScriptWithVariable(onUpdateScriptId, this.parentDocument, "eventListTrigger", this);
                }

                double currentTime = TimeManager.Get().time;
                IEnumerable dataSource = dataSourceDescription.GetDataSource();
                if (dataSource != null) {
                    // Stays true only when every item's time falls inside this update's interval.
                    bool allEventsHaveFired = true;
                    // Bare minimum we need to store some sorting key.  On the left is (Time - CurrentTime), on the right is the associated dynamicObject.  Thus our data points are sorted from how far in the past they are. 
                    eventsToFire.Clear(); // reset ourselves
                    foreach (object obj in dataSource) {
                        DynamicObject dynamicObject = obj as DynamicObject;
                        double eventTime = (double)dynamicObject.GetAttribute("eventTime");

                        if (StraddlingEvent(eventTime)) {
                            // Example: at current time 100, events at 99.7 and 99.9 get keys -0.3
                            // and -0.1; the ascending sort puts -0.3 first, so the event farthest
                            // from now fires first.
                            double key = -System.Math.Abs((currentTime - eventTime));  // In case two events straddle the same time, then the two events have the same timestamp as a key, and throw an error when trying to Add them.  Negative for sorting purposes
                            int i = 5;
                            while (i-- > 1) { // Retry adding the event with a nudged key.  If every attempt fails, throw an error.
                                try {
                                    eventsToFire.Add(key, dynamicObject);
                                    i = -1;
                                }
                                catch (ArgumentException) {
                                    // Each 0.001 nudge moves a clashing key slightly toward now;
                                    // the loop makes four attempts in all before i reaches 0.
                                    key = key + 0.001; // slight nudge, and retry
                                }
                            }
                            if (i == 0) { // every retry failed.  
                                throw new ArgumentException("element already exists in " + this.id);
                            }
                            
                        }
                        else {
                            allEventsHaveFired = false;
                        }
                    }
                    // Now that we've sorted our events, we need to fire them in reverse order
                    foreach (DynamicObject dynamicObject in eventsToFire.Values) {
                        Helper.ExecuteScriptWithVariable(
                            onEventScriptId,
                            this.parentDocument,
                            "event",
                            dynamicObject
                            );
                    }

                    if (allEventsHaveFired && !alwaysTriggerEvents) {
                        _doTriggerEvents = false;
                    }
                }
            }
        }
        SortedList<double, DynamicObject> eventsToFire;
        /// <summary>
        /// True when eventTime lies in the span the clock crossed in its last step, forward as
        /// (previous, time] or backward as [time, previous); with previous 10 and time 12, an event
        /// at 12 fires and one at 10 does not.
        /// </summary>
        private bool StraddlingEvent(double eventTime) {
            double previousTime = TimeManager.Get().lastLastTime;
            double time = TimeManager.Get().lastTime;

            if ((eventTime > previousTime && eventTime <= time) ||
                (eventTime < previousTime && eventTime >= time)) {
                return true;
            }
            return false;
        }
    }
}
