/*
 * Wraps a frame with send options: an optional destination, a reply-to name and an immediate flag.
 * Each constructor sets only its own subset of these, and the rest keep their defaults: null
 * strings and false.
 */
using System;

namespace Torlador.HighAvailabilityMessaging.MessagingTypes
{
    public class Message
    {
        private Frame frame;
        private String destination;
        private String replyTo;
        /// <summary>
        /// Set only by the two-argument bool constructor or the property; otherwise it stays false.
        /// </summary>
        private Boolean immediate;

        public Message(Frame frame)
        {
            this.frame = frame;
            // Explicit, though a new object's field is already null.
            this.destination = null;
        }

        public Message(Frame frame, String destination)
        {
            this.frame = frame;
            this.destination = destination;
        }

        public Message(Frame frame, String destination, String replyTo)
        {
            this.frame = frame;
            this.destination = destination;
            this.replyTo = replyTo;
        }

        /// <summary>
        /// This overload leaves destination and replyTo null.
        /// </summary>
        public Message(Frame frame, Boolean immediate)
        {
            this.frame = frame;
            this.immediate = immediate;
        }

        public Frame Frame
        {
            get { return frame; }
            set { frame = value; }
        }

        public String Destination
        {
            get { return destination; }
            set { destination = value; }
        }

        public String ReplyTo
        {
            get { return replyTo; }
            set { replyTo = value; }
        }

        public Boolean Immediate
        {
            get { return immediate; }
            set { immediate = value; }
        }

        public override string ToString()
        {
            // Embeds the frame's own ToString. ReplyTo and Immediate are not shown, and a null
            // destination prints as empty, e.g. "Frame: JobID: …, Destination: ".
            return string.Format("Frame: {0}, Destination: {1}", frame, destination);
        }

    }
}
