using System;
using System.Collections.Generic;

using log4net;

namespace Torlador.HighAvailabilityMessaging.Bots.FileTransfer
{
    [Serializable]
    public class ActiveUpload
    {
        private List<int> deliveredOffsets;

        private String destination;

        public ActiveUpload()
        {
            deliveredOffsets = new List<int>();
            destination = null;
        }

        public ActiveUpload(List<int> offsets, string destination)
        {
            this.deliveredOffsets = offsets;
            this.destination = destination;
        }

        public List<int> DeliveredOffsets
        {
            get { return deliveredOffsets; }
        }

        public String Destination
        {
            get { return destination; }
        }
    }
}
