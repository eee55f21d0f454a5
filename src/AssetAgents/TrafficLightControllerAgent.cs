/*
 * Builds a new SignalGroup asset for each signal group in a site-graphics response that is neither
 * already in the status map nor already sent this cycle, and links each one to its site's
 * controller. GetAssets resolves the controller asset once, and CheckSignalGroup filters each
 * group and records it in the shared sendAssets map.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.AssetAgents
{
    using System;
    using System.Collections.Generic;

    using Libs.Abstractions.Extensions;
    using Config;
    using DataModel;
    using Libs.Abstractions;
    using Libs.DataModels;
    using Libs.Messaging;
    using Libs.StatusMap;
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser;
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

    /// <inheritdoc />
    /// <summary>
    /// Asset agent for TrafficLightController (Site)
    /// </summary>
    /// <inheritdoc />
    public class TrafficLightControllerAgent : AssetAgentBase
    {
        public TrafficLightControllerAgent(IMessageBroker messageBroker, IStatusMap statusMap, IScatsAdapterConfig config) : base(messageBroker, statusMap, config) { }

        protected override List<Asset> GetAssets(SiteGraphicsResponse response, Dictionary<string, int> sendAssets)
        {
            var assets = new List<Asset>();
            // A response without signal-group data, or with an empty list, yields no assets before
            // any status map lookup.
            if (!response.Data.ContainsKey(SiteGraphicsRecordType.SignalGroup))
            {
                return assets;
            }

            var recordSignalGroup = (SiteGraphicsSignalGroupRecord)response.Data[SiteGraphicsRecordType.SignalGroup];
            if (recordSignalGroup.SignalGroups.IsNullOrEmpty())
            {
                return assets;
            }

            var siteExternalId = ScatsUtils.GetSiteExternalId(response.SiteId);
            // The site must already exist. NotNull guards the lookup, with a lazily built message
            // naming the missing external id.
            var siteAsset = statusMap.Asset.Get(new AssetExternalKey(siteExternalId, config.SystemUid, AssetType.TrafficLightController))
                .NotNull(() => "Signal groups cannot be sent to AssetManager: site not found for ExternalId=" + siteExternalId);

            foreach (var signalGroup in recordSignalGroup.SignalGroups)
            {
                CheckSignalGroup(signalGroup, response, siteAsset, sendAssets, assets);
            }

            return assets;
        }

        private void CheckSignalGroup(SignalGroupDetails signalGroup, SiteGraphicsResponse siteGraphicsResponse,
            Asset siteAsset, Dictionary<string, int> sendAssets, List<Asset> assets)
        {
            // Only a Pedestrian direction maps to the pedestrian kind; every other direction is
            // treated as a vehicle group. The kind, site number and group number make up the
            // external id.
            var signalGroupExternalId = ScatsUtils.GetSignalGroupExternalId(
                signalGroup.Type == SignalGroupDirectionType.Pedestrian ? SignalGroupType.Pedestrian : SignalGroupType.Vehicle,
                siteGraphicsResponse.SiteId, signalGroup.SignalGroupNumber);

            if (sendAssets.ContainsKey(signalGroupExternalId) || statusMap.Asset.Get(new AssetExternalKey(signalGroupExternalId, config.SystemUid, AssetType.SignalGroup)) != null)
            {
                //we alredy know that SignalGroup and send it in this sycle
                return;
            }

            // No Id is set here, unlike detectors. Every new group carries a Visible parameter set
            // to true.
            var asset = new Asset
            {
                ExternalId = signalGroupExternalId,
                Uid = "",
                Code = "",
                Description = "",
                SystemUid = config.SystemUid,
                Category = AssetCategoryType.Internal,
                Type = AssetType.SignalGroup,
                LastUpdate = Clock.Now,
                Parameters = new List<AssetParameter>
                {
                    new AssetParameter("Visible",true),
                }
            };
            asset.AddAssociatedAsset(AssetType.TrafficLightController.ToString(), siteAsset.Uid);
            assets.Add(asset);
            // Recording the id makes later responses in the same cycle skip this group.
            sendAssets.Add(signalGroupExternalId, siteGraphicsResponse.SiteId);
        }
    }
}
