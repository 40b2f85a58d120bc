/*
 * Records one upload: the offsets delivered so far and the destination. The properties return the
 * stored list itself, so callers add offsets to it directly. The parameterless constructor starts
 * with an empty list and a null destination.
 */
using System;
using System.Collections.Generic;

using log4net;

namespace Torlador.HighAvailabilityMessaging.Bots.FileTransfer
{
    [Serializable]
    public class ActiveUpload
    {
        private List<long> deliveredOffsets;

        private String destination;

        public ActiveUpload()
        {
            deliveredOffsets = new List<long>();
            destination = null;
        }

        /// <summary>
        /// The given list is kept as the backing list, so changes made through DeliveredOffsets
        /// show up in that same list object.
        /// </summary>
        public ActiveUpload(List<long> offsets, string destination)
        {
            this.deliveredOffsets = offsets;
            this.destination = destination;
        }

        public List<long> DeliveredOffsets
        {
            get { return deliveredOffsets; }
        }

        public String Destination
        {
            get { return destination; }
        }
    }
}
