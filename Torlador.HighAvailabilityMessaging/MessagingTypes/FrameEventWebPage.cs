/*
 * Event frame carrying a URL and its priority, selected in FrameHelper.FromJSON by
 * EventType.WebPage.
 */
using System;
using System.Xml.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
    [XmlRoot("TorladorMessage", Namespace = "http://schemas.messaging.example/TorladorMessage/2010", IsNullable = false)]
    [Serializable]
    public class FrameEventWebPage : FrameEvent
    {
        public FrameEventWebPage()
        {
            EventType = EventType.WebPage;
            // The parameterless path, used when deserializing, starts from an Unknown priority and
            // an empty URL, so an unset page prints as blank rather than null.
            priority = URLPriority.Unknown;
            url = "";
        }

        public FrameEventWebPage(string url, URLPriority priority)
        {
            EventType = EventType.WebPage;
            // Writes the field directly while the URL goes through its property; both setters only
            // store the value, so the effect is the same.
            this.priority = priority;
            URL = url;
        }

        URLPriority priority;
        string url;

        public URLPriority Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        public string URL
        {
            get { return url; }
            set { url = value; }
        }

        public override string ToString()
        {
            // Names the FrameType (always Event here) and the priority enum value, e.g.
            // "Frame.Type: Event, Priority: Unknown, URL: ".
            return string.Format("Frame.Type: {0}, Priority: {1}, URL: {2}", Enum.GetName(typeof(FrameType), Type), Priority, URL);
        }
    }
}
