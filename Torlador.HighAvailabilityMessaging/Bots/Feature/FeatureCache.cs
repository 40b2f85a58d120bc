using Torlador.HighAvailabilityMessaging.MessagingTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Torlador.HighAvailabilityMessaging.Bots.Feature
{
    /// <summary>
    /// This class handles storing and loading all Torlador features from the temporary disk location for a 
    /// specific device.
    /// 
    /// Features are serialized to disk in a file named: 
    /// 
    /// [DeviceId].[BotType].[BotRoleType]
    /// </summary>
    public class FeatureCache
    {
        /// <summary>
        /// Creates a new <see cref="FeatureCache" />
        /// </summary>
        /// <param name="deviceId">The device ID this feature is associated with</param>
        /// <param name="tempPath">The temporary path on disk used to persist Torlador features.</param>
        public FeatureCache(string deviceId, string tempPath)
        {
            DeviceId = deviceId;
            TempPath = tempPath;
        }

        /// <summary>
        /// The device ID this cache is associated with.
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// The path on disk where Torlador features are stored.
        /// </summary>
        public string TempPath { get; set; }

        /// <summary>
        /// Serializes a specific <see cref="FrameFeature" /> to disk.
        /// </summary>
        /// <param name="feature">The feature to serialize.</param>
        public void DumpFeature(FrameFeature feature)
        {
            string fileName = string.Format("{0}.{1}.{2}", DeviceId, 
                Enum.GetName(typeof(BotType), feature.FeatureType), 
                Enum.GetName(typeof(BotRoleType), feature.FeatureRoleType));
            string fullpath = Path.Combine(TempPath, fileName);

            string json = FrameHelper.ToJSON(feature);
            File.WriteAllText(fullpath, json, Encoding.UTF8);
        }

        /// <summary>
        /// Loads all the Torlador features that are stored on disk for this device.
        /// 
        /// Note that some features may not be available on disk. The structure returned is a 
        /// dictionary of dictionary linking <see cref="BotType" /> to a dictionary of <see cref="BotRoleType" /> 
        /// to a <see cref="FrameFeature" />. If a combination does not exist on disk, the missing key will be 
        /// omitted from the resulting dictionary.
        /// </summary>
        /// <returns>A dictionary of dictionaries containing available features of device.</returns>
        public Dictionary<BotType, Dictionary<BotRoleType, FrameFeature>> LoadFeatures()
        {
            Dictionary<BotType, Dictionary<BotRoleType, FrameFeature>> features = new Dictionary<BotType, Dictionary<BotRoleType, FrameFeature>>();

            foreach (BotType botType in Enum.GetValues(typeof(BotType)))
            {
                foreach (BotRoleType roleType in Enum.GetValues(typeof(BotRoleType)))
                {
                    string fileName = string.Format("{0}.{1}.{2}", DeviceId,
                        Enum.GetName(typeof(BotType), botType),
                        Enum.GetName(typeof(BotRoleType), roleType));
                    string fullpath = Path.Combine(TempPath, fileName);

                    if (File.Exists(fullpath))
                    {
                        FrameFeature feature = null;
                        string json = File.ReadAllText(fullpath, Encoding.UTF8);
                        feature = FrameHelper.FromJSON(json) as FrameFeature;

                        if (!features.ContainsKey(botType))
                        {
                            features.Add(botType, new Dictionary<BotRoleType, FrameFeature>());
                        }

                        features[botType][roleType] = feature;
                    }
                }
            }

            return features;
        }
    }
}
