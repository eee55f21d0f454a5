/*
 * Builds stage assets for the phases in a site graphics response and links them to the site's
 * traffic light controller found in the status map. GetAssets resolves the controller, loads the
 * stages already linked to it into _omniaAssets, then runs CheckPhase on each phase. CheckPhase
 * drops matched stages from that list and appends a new stage only when the phase is neither known
 * nor already recorded in the caller's sendAssets.
 */
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.AssetAgents
{
	internal class PhaseAgent : AssetAgentBase
	{

		public PhaseAgent(IMessageBroker messageBroker, IStatusMap statusMap, IScatsAdapterConfig config)
			: base(messageBroker, statusMap, config)
		{
		}

		protected override List<Asset> GetAssets(SiteGraphicsResponse response, Dictionary<string, int> sendAssets)
		{
			var assets = new List<Asset>();
			if (!response.Data.ContainsKey(SiteGraphicsRecordType.Phase))
				return assets;

			var phasesInfo = (SiteGraphicsPhaseRecord)response.Data[SiteGraphicsRecordType.Phase];
			if (phasesInfo.Phases.IsNullOrEmpty())
				return assets;

			var siteExternalId = ScatsUtils.GetSiteExternalId(response.SiteId);
			// Without the controller asset there is no Uid to link stages to, so an empty list is
			// returned.
			var siteAsset = statusMap.Asset.Get(new AssetExternalKey(siteExternalId, config.SystemUid, AssetType.TrafficLightController));
			if(siteAsset == null)
			{
				Logger.Warn($"Phases cannot be sent to AssetManager: site not found for ExternalId={siteExternalId}");
				return assets;
			}

			// Stages already linked to this controller; CheckPhase removes each one it matches, so
			// after the loop the list holds only stages whose phase was not reported.
			_omniaAssets = statusMap.Asset.GetAll("Stage").Where(d => d.AssociatedAssets["TrafficLightController"].Contains(siteAsset.Uid)).ToList();

			foreach (var phase in phasesInfo.Phases)
			{
				CheckPhase(phase, response, siteAsset, sendAssets, assets);
			}

			return assets;
		}

		private void CheckPhase(PhaseDetail phase, SiteGraphicsResponse response, Asset siteAsset, Dictionary<string, int> sendAssets, List<Asset> assets)
		{
			var externalId = ScatsUtils.GetPhaseExternalId(response.SiteId, phase.PhaseType);

			Asset asset = null;
			foreach (var item in _omniaAssets)
			{
				if (item.ExternalId == externalId)
				{
					asset = item;
					break;
				}
			}

			if (asset != null)
			{
				_omniaAssets.Remove(asset);
				return;
			}

			// A phase already emitted under this external id, by this response or an earlier one
			// sharing the dictionary, is not sent twice.
			if (sendAssets.ContainsKey(externalId))
				return;

			// The Id packs site and phase: a site Id of 12 with a phase type value of 3 gives
			// 1203.
			asset = new Asset
			{
				Id = siteAsset.Id * 100 + (int)phase.PhaseType,
				ExternalId = externalId,
				Uid = "",
				Code = phase.PhaseType.ToString(),
				Description = @"Phase " + phase.PhaseType.ToString(),
				SystemUid = config.SystemUid,
				Category = AssetCategoryType.Topology,
				Type = AssetType.Stage,
				LastUpdate = Clock.Now,
				Parameters = new List<AssetParameter>{new AssetParameter("ProgressId", (int)phase.PhaseType) }
			};

			asset.AddAssociatedAsset("TrafficLightController", siteAsset.Uid);

			assets.Add(asset);
			// Recording the external id stops later duplicates, and the ContainsKey check above
			// keeps Add from throwing on a repeated key.
			sendAssets.Add(externalId, response.SiteId);
		}
	}
}
