// Stand-in for the in-house chassis: memory storage starters, run once at start by ServiceProgram.
// MemoryEntityStarter<Asset> loads the status map from the JSON array of assets in the file named by
// the setting StatusMap:AssetsFile (relative to the program's folder).
using System;
using System.Collections.Generic;
using System.IO;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace Braroro.Elvovia.TC.Libs.MemoryStorage
{
    public interface IMemoryEntityStarter
    {
        void Start();
    }

    public class MemoryEntityStarter<T> : IMemoryEntityStarter
    {
        private readonly IStatusMap statusMap;
        private readonly IConfiguration configuration;

        public MemoryEntityStarter(IStatusMap statusMap, IConfiguration configuration)
        {
            this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }

        public void Start()
        {
            if (typeof(T) != typeof(Asset))
            {
                Logger.Warn($"No memory storage for {typeof(T).Name}");
                return;
            }

            var file = this.configuration["StatusMap:AssetsFile"];
            if (string.IsNullOrEmpty(file))
            {
                Logger.Warn("StatusMap:AssetsFile is not set, the status map is empty");
                return;
            }

            var path = Path.Combine(AppContext.BaseDirectory, file);
            if (!File.Exists(path))
            {
                Logger.Warn($"Assets file {path} not found, the status map is empty");
                return;
            }

            try
            {
                var assets = JsonConvert.DeserializeObject<List<Asset>>(File.ReadAllText(path), ChassisJson.Settings) ?? new List<Asset>();
                this.statusMap.Asset.Load(assets);
                Logger.Info($"Status map: {assets.Count} assets loaded from {path}");
            }
            catch (Exception e) when (e is JsonException || e is IOException)
            {
                Logger.Error($"Assets file {path} not read, the status map is empty: {e.Message}");
            }
        }
    }
}
