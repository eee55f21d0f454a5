// Stand-in for the in-house chassis: the status map, the platform assets held in memory
// (filled at start by MemoryEntityStarter<Asset>).
using System;
using System.Collections.Generic;
using System.Linq;
using Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.Libs.StatusMap
{
    public interface IStatusMap
    {
        AssetStore Asset { get; }
    }

    public class AssetStore
    {
        private readonly object sync = new object();
        private List<Asset> assets = new List<Asset>();

        internal AssetStore()
        {
        }

        public Asset Get(AssetExternalKey key)
        {
            lock (this.sync)
            {
                return this.assets.FirstOrDefault(a => a.Type == key.Type
                    && a.ExternalId == key.ExternalId
                    && string.Equals(a.SystemUid, key.SystemUid, StringComparison.OrdinalIgnoreCase));
            }
        }

        public Asset Get(string uid)
        {
            lock (this.sync)
            {
                return this.assets.FirstOrDefault(a => string.Equals(a.Uid, uid, StringComparison.OrdinalIgnoreCase));
            }
        }

        public IEnumerable<Asset> GetAll(string typeName)
        {
            lock (this.sync)
            {
                return this.assets.Where(a => a.Type.ToString() == typeName).ToList();
            }
        }

        internal void Load(IEnumerable<Asset> items)
        {
            lock (this.sync)
            {
                this.assets = items.Where(a => a != null).ToList();
            }
        }
    }

    internal sealed class InMemoryStatusMap : IStatusMap
    {
        public AssetStore Asset { get; } = new AssetStore();
    }
}
