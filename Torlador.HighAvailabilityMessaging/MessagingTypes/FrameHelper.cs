/*
 * Converts frames to and from JSON (via JsonFx) and XML (via XmlSerializer). JSON text carries no
 * concrete class, so FromJSON parses the same string repeatedly: first as Frame to read Type,
 * then, for events and samples, as the middle class to read EventType or SampleType, and finally
 * as the concrete class. XML relies instead on the XmlInclude attributes, so one serializer built
 * for Frame handles every subclass listed there. ToJSON and ToXML are the matching writers; each
 * Type and EventType case in FromJSON needs a class whose constructor sets that same tag.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using JsonFx.Json;
using JsonFx.Json.Resolvers;
using JsonFx.Model;
using JsonFx.Serialization;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
    public static class FrameHelper
    {
        #region JSON Methods
        /// <summary>
        /// Worked case: text with Type Event and EventType JobStart is parsed as Frame (Type =
        /// Event), then as FrameEvent (EventType = JobStart), then returned as FrameEventJobStart,
        /// for three parses of one string.
        /// </summary>
        public static Frame FromJSON(string jsonFrame)
        {
            JsonReader reader = new JsonReader();

            //  need to peek into the frame so PolyMorphic Serialization works.
            Frame peekingFrame = reader.Read<Frame>(jsonFrame);
            // A Type with no case falls to the default branch and comes back as a plain Frame,
            // losing any subclass fields.
            switch (peekingFrame.Type)
            {
                case FrameType.FilePart:
                    {
                        return reader.Read<FrameFilePart>(jsonFrame);
                    }
				case FrameType.Feature:
				{
					return reader.Read<FrameFeature>(jsonFrame);
				}
				// This case has no break because every inner branch, including default, returns.
				case FrameType.Event:
                    {
                        FrameEvent deeperPeekingFrame = reader.Read<FrameEvent>(jsonFrame);
                        switch (deeperPeekingFrame.EventType)
                        {
                            case EventType.JobStart:
                                {
                                    return reader.Read<FrameEventJobStart>(jsonFrame);
                                }
                            case EventType.JobPause:
                                {
                                    return reader.Read<FrameEventJobPause>(jsonFrame);
                                }
                            case EventType.JobResume:
                                {
                                    return reader.Read<FrameEventJobResume>(jsonFrame);
                                }
                            case EventType.JobStop:
                                {
                                    return reader.Read<FrameEventJobStop>(jsonFrame);
                                }
							case EventType.PowerOn:
							{
								return reader.Read<FrameEventPowerOn>(jsonFrame);
							}
							case EventType.PowerOff:
							{
								return reader.Read<FrameEventPowerOff>(jsonFrame);
							}
							case EventType.FilePartSent:
							{
								return reader.Read<FrameEventFilePartSent>(jsonFrame);
							}
							case EventType.FilePartReceived:
							{
								return reader.Read<FrameEventFilePartReceived>(jsonFrame);
							}
							case EventType.FileReceived:
							{
								return reader.Read<FrameEventFileReceived>(jsonFrame);
							}
							case EventType.FileSent:
							{
								return reader.Read<FrameEventFileSent>(jsonFrame);
							}
							case EventType.OpenFile:
							{
								return reader.Read<FrameEventOpenFile>(jsonFrame);
							}
							case EventType.WebPage:
							{
								return reader.Read<FrameEventWebPage>(jsonFrame);
							}
							case EventType.FileConversionStarted:
							{
								return reader.Read<FrameEventFileConversionStarted>(jsonFrame);
							}
							case EventType.FileConversionCompleted:
							{
								return reader.Read<FrameEventFileConversionCompleted>(jsonFrame);
							}
							// An event kind with no case here is returned as a base FrameEvent,
							// keeping Type and EventType but dropping subclass fields.
							default:
                                {
                                    return reader.Read<FrameEvent>(jsonFrame);
                                }
                        }
                    }
				case FrameType.Device:
				{
					return reader.Read<FrameDevice>(jsonFrame);
				}
				case FrameType.PolygonData:
				{
					return reader.Read<FramePolygonData>(jsonFrame);
				}
				// Same two-step peek as for events, keyed on SampleType. Tank yields
				// FrameSampleTank, and any other value yields the base FrameSample.
				case FrameType.Sample:
					FrameSample deepPeekingFrame = reader.Read<FrameSample>(jsonFrame);
					switch (deepPeekingFrame.SampleType)
					{
						case SampleType.Tank:
							{
								return reader.Read<FrameSampleTank>(jsonFrame);
							}
						default:
							{
								return reader.Read<FrameSample>(jsonFrame);
							}
					}
				default:
                    {
                        return reader.Read<Frame>(jsonFrame);
                    }
            }
        }

        /// <summary>
        /// Writes the frame's runtime class, so the Type and EventType or SampleType values
        /// FromJSON needs end up in the text.
        /// </summary>
        public static string ToJSON(Frame frame)
        {
            // A fresh writer per call, using JsonFx's JsonResolverStrategy and an empty
            // data-filter array.
            JsonWriter writer = new JsonWriter(new DataWriterSettings(new JsonResolverStrategy(), new IDataFilter<ModelTokenType>[0]));
            return writer.Write(frame);
        }

        #endregion

        #region XML Methods
        /// <summary>
        /// A null frame gives an empty string instead of an exception. Passing that empty string to
        /// FromXML would fail.
        /// </summary>
        public static string ToXML(Frame frame)
        {
            if (frame == null)
            {
                return string.Empty;
            }

            // Built for the base type, so the frame's class must be made known through XmlInclude;
            // otherwise Serialize throws InvalidOperationException.
            XmlSerializer frameSerializer = new XmlSerializer(typeof(Frame));
            using (StringWriter writer = new StringWriter())
            {
                frameSerializer.Serialize(writer, frame);
                // StringWriter reports UTF-16, so the XML declaration in the result names utf-16
                // whatever encoding the text is sent in later.
                return writer.ToString();
            }
        }

        /// <summary>
        /// Reverses ToXML: the root element's xsi:type attribute tells XmlSerializer which subclass
        /// to build, so no peeking is needed.
        /// </summary>
        public static Frame FromXML(string xmlFrame)
        {
            XmlSerializer frameSerializer = new XmlSerializer(typeof(Frame));
            // A null argument makes StringReader throw ArgumentNullException before any parsing.
            StringReader reader = new StringReader(xmlFrame);
            XmlReaderSettings settings = new XmlReaderSettings();
            // Turning off DTD processing and clearing the resolver means a document with a DTD is
            // refused and no external entities or schemas are fetched.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            XmlReader xmlReader = XmlReader.Create(reader, settings);
            // Malformed or unexpected XML makes Deserialize throw InvalidOperationException rather
            // than return null.
            return (Frame)frameSerializer.Deserialize(xmlReader);
        }
        #endregion
    }
}
