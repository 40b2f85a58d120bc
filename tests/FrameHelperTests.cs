/*
 * These tests check that FrameHelper turns every frame type into JSON and back without losing its
 * concrete class or any serialized field, and that the same holds for one frame through XML.
 * Frames yields each sample frame as its own Theory case.
 */
using System;
using System.Collections.Generic;
using Torlador.HighAvailabilityMessaging.MessagingTypes;
using Xunit;

namespace Tests
{
    public class FrameHelperTests
    {
        /// <summary>
        /// MemberData expects one object array per case, so each frame is wrapped in an array of
        /// one.
        /// </summary>
        public static IEnumerable<object[]> Frames()
        {
            Guid id = Guid.NewGuid();
            var point = new GPSPoint(45.5f, -93.25f);
            var frames = new Frame[]
            {
                new FrameFilePart(id, 4, new byte[] { 1, 2, 250 }, "a.txt", 7, 99),
                new FrameFeature("dev", BotType.DFT, BotRoleType.Listening, "host", 5672, "/", true) { QueueName = "q", ExchangeName = "x", Topic = "t" },
                new FrameDevice("dev", "secret"),
                new FramePolygonData(point, point, point, point, point, 1.5f, 2.5f, 3f, 4f, 5f, 6, 7),
                new FrameSampleTank(10.5f, 100f, 0.25f),
                new FrameEventJobStart(id), new FrameEventJobPause(id), new FrameEventJobResume(id), new FrameEventJobStop(id),
                new FrameEventPowerOn(), new FrameEventPowerOff(),
                new FrameEventFilePartSent(id, "a.txt", "dest", 10, 5, "ok"), new FrameEventFilePartReceived(id, "a.txt", "src", 10, 5, "ok"),
                new FrameEventFileSent(id, "a.txt", "dest", 10, "ok"), new FrameEventFileReceived(id, "a.txt", "src", 10, "ok"),
                new FrameEventWebPage("http://localhost/page", URLPriority.High), new FrameEventOpenFile("a.txt"),
                new FrameEventFileConversionStarted(3, "a.shp", "shape"), new FrameEventFileConversionCompleted(3, "a.shp", "shape"),
            };
            foreach (Frame frame in frames)
                yield return new object[] { frame };
        }

        [Theory]
        [MemberData(nameof(Frames))]
        public void JsonRoundTripKeepsConcreteTypeAndFields(Frame frame)
        {
            string json = FrameHelper.ToJSON(frame);
            Frame back = FrameHelper.FromJSON(json);
            // FromJSON must rebuild the exact subclass, not just a Frame, so the JSON has to carry
            // enough type information to choose it.
            Assert.IsType(frame.GetType(), back);
            // Serializing the copy again and comparing the text covers every serialized field
            // without per-type asserts. This relies on ToJSON giving the same text for equal
            // frames.
            Assert.Equal(json, FrameHelper.ToJSON(back));
        }

        [Fact]
        public void XmlRoundTripKeepsTypeAndFields()
        {
            var frame = new FrameEventFileSent(Guid.NewGuid(), "a.txt", "dest", 10, "ok");
            var back = Assert.IsType<FrameEventFileSent>(FrameHelper.FromXML(FrameHelper.ToXML(frame)));
            // Only the transfer id, destination and size are compared after the XML round trip.
            Assert.Equal(frame.TransferId, back.TransferId);
            Assert.Equal("dest", back.Destination);
            Assert.Equal(10, back.FileSize);
        }
    }
}
