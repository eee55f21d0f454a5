// Stand-in for the in-house chassis: platform data models, assets and asset-manager requests/responses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Braroro.Elvovia.Libs.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public enum AssetType
    {
        TrafficLightController,
        SignalGroup,
        Stage,
        Phase,
        TrafficDetector,
        TrafficDetectorControl,
        Intersection,
    }

    public enum AssetCategoryType
    {
        Internal,
        Topology,
    }

    public class Asset
    {
        public int Id { get; set; }

        public string ExternalId { get; set; }

        public string Uid { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public string SystemUid { get; set; }

        public string DeviceType { get; set; }

        public AssetCategoryType Category { get; set; }

        public AssetType Type { get; set; }

        public DateTime LastUpdate { get; set; }

        public List<AssetParameter> Parameters { get; set; } = new List<AssetParameter>();

        public Dictionary<string, List<string>> AssociatedAssets { get; set; } = new Dictionary<string, List<string>>();

        public void AddAssociatedAsset(string type, string uid)
        {
            if (this.AssociatedAssets == null)
            {
                this.AssociatedAssets = new Dictionary<string, List<string>>();
            }

            if (!this.AssociatedAssets.TryGetValue(type, out var uids))
            {
                this.AssociatedAssets[type] = uids = new List<string>();
            }

            if (!uids.Contains(uid))
            {
                uids.Add(uid);
            }
        }

        public object GetParameter(string key)
        {
            return this.Parameters?.FirstOrDefault(p => p.Key == key)?.Value;
        }
    }

    public class AssetParameter
    {
        public AssetParameter()
        {
        }

        public AssetParameter(string key, object value)
        {
            this.Key = key;
            this.Value = value;
        }

        public string Key { get; set; }

        public object Value { get; set; }
    }

    public class AssetExternalKey
    {
        public AssetExternalKey(string externalId, string systemUid, AssetType type)
        {
            this.ExternalId = externalId;
            this.SystemUid = systemUid;
            this.Type = type;
        }

        public string ExternalId { get; }

        public string SystemUid { get; }

        public AssetType Type { get; }
    }

    public class AssetCollection
    {
        public AssetCollection(IEnumerable<Asset> items)
        {
            this.Items = items?.ToList() ?? new List<Asset>();
        }

        public List<Asset> Items { get; set; }
    }

    public enum RequestType
    {
        add,
        update,
        delete,
    }

    public class Request
    {
        public string Uid { get; set; }

        public RequestType Type { get; set; }

        public object Content { get; set; }
    }

    public enum ResponseStatusType
    {
        Ok,
        Error,
    }

    public class Response
    {
        public object Content { get; set; }

        public ResponseStatusType Status { get; set; }

        // A Content received as a JSON object is an asset sent back by the asset manager.
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            if (this.Content is JObject content)
            {
                try
                {
                    this.Content = content.ToObject<Asset>(ChassisJson.Serializer);
                }
                catch (JsonException)
                {
                }
            }
        }
    }
}
