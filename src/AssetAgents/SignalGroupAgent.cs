/*
 * Builds signal group assets from the signal group record of a site graphics response and links
 * them to the site's traffic light controller in the status map. GetAssets loads the controller's
 * existing signal groups into _omniaAssets, resets the per-kind counters, and passes each distinct
 * signal group number, in ascending order, to CheckSignalGroup. CheckSignalGroup gives each group
 * a running index per kind and removes a matching existing asset from _omniaAssets. Otherwise it
 * appends a new asset and records its external id in the caller's sendAssets.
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
	public class SignalGroupAgent : AssetAgentBase
	{
		/// <summary>
		/// Running counts of vehicle and pedestrian groups in the current GetAssets call; each
		/// count becomes the index inside an external id.
		/// </summary>
		private int _nVeh;
		private int _nPed;

		public SignalGroupAgent(IMessageBroker messageBroker, IStatusMap statusMap, IScatsAdapterConfig config)
			: base(messageBroker, statusMap, config)
		{
		}

		protected override List<Asset> GetAssets(SiteGraphicsResponse response, Dictionary<string, int> sendAssets)
		{
			var assets = new List<Asset>();
			if (!response.Data.ContainsKey(SiteGraphicsRecordType.SignalGroup))
				return assets;

			var sigGroupInfo = (SiteGraphicsSignalGroupRecord)response.Data[SiteGraphicsRecordType.SignalGroup];
			if (sigGroupInfo.SignalGroups.IsNullOrEmpty())
				return assets;

			var siteExternalId = ScatsUtils.GetSiteExternalId(response.SiteId);
			var siteAsset = statusMap.Asset.Get(new AssetExternalKey(siteExternalId, config.SystemUid, AssetType.TrafficLightController));
			if (siteAsset == null)
			{
				Logger.Warn($"Signal groups cannot be sent to AssetManager: site not found for ExternalId={siteExternalId}");
				return assets;
			}

			// obtain already configured assets for given site
			_omniaAssets = statusMap.Asset.GetAll("SignalGroup").Where(d => d.AssociatedAssets["TrafficLightController"].Contains(siteAsset.Uid)).ToList();

			// Reset per response so indices restart at 1 for each site instead of carrying over
			// from the previous one.
			_nVeh = _nPed = 0;

			// send new asset
			var previousSignalGroupNumber = 0;
			// Sorting places duplicate numbers next to each other, so comparing with the previous
			// number skips them, and it fixes the order that assigns indices; because the previous
			// number starts at 0, a group numbered 0 is skipped as well.
			foreach (var sg in sigGroupInfo.SignalGroups.OrderBy(x => x.SignalGroupNumber).ToList()) // it seems that there are duplicated entries with the same signal group number, so we skip them
			{
				if(sg.SignalGroupNumber != previousSignalGroupNumber)
				{
					CheckSignalGroup(sg, response, siteAsset, sendAssets, assets);
					previousSignalGroupNumber = sg.SignalGroupNumber;
				}
			}
			return assets;
		}

		private void CheckSignalGroup(SignalGroupDetails signalGroup, SiteGraphicsResponse siteGraphicsResponse, Asset siteAsset, Dictionary<string, int> sendAssets, List<Asset> assets)
		{
			int ind;

			// Only the pedestrian direction maps to Pedestrian; every other direction type counts
			// as a vehicle group.
			var deviceType = signalGroup.Type == SignalGroupDirectionType.Pedestrian
				? SignalGroupType.Pedestrian
				: SignalGroupType.Vehicle;

			// Example: groups 1 (vehicle), 2 (pedestrian), 3 (vehicle) get vehicle indices 1 and 2
			// and pedestrian index 1.
			if (signalGroup.Type == SignalGroupDirectionType.Pedestrian)
				ind = ++_nPed;
			else
				ind = ++_nVeh;

			var externalId = ScatsUtils.GetSignalGroupExternalId(deviceType, siteGraphicsResponse.SiteId, ind);

			Asset asset = null;
			foreach (var item in _omniaAssets)
			{
				// A match needs both the external id and the ProgressId parameter to agree, so an
				// asset at the same index but with a different group number is not reused.
				if (item.ExternalId == externalId && (int?)item.GetParameter("ProgressId") ==signalGroup.SignalGroupNumber)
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

			if (sendAssets.ContainsKey(externalId))
				return;
			
			asset = new Asset
			{
				Id = siteAsset.Id * 100 + signalGroup.SignalGroupNumber,
				ExternalId = externalId,
				Uid = "",
				Code = "",
				Description = "",
				SystemUid = config.SystemUid,
				Category = AssetCategoryType.Topology,
				Type = AssetType.SignalGroup,
				LastUpdate = Clock.Now,
				DeviceType = deviceType.ToString(),
				Parameters = new List<AssetParameter> { new AssetParameter("ProgressId", signalGroup.SignalGroupNumber) }
		};

			asset.AddAssociatedAsset("TrafficLightController", siteAsset.Uid);

			assets.Add(asset);
			// Recording the external id keeps later calls sharing this dictionary from emitting it
			// again.
			sendAssets.Add(externalId, siteGraphicsResponse.SiteId);
		}
	}
}
