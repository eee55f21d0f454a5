/*
 * Builds the adapter's outgoing SCATS traffic: three database queries (regions, site list, action
 * lists), handlers that turn query rows into the region dictionary and new controller assets, and
 * the site status and signal feedback requests driven by commands. Each query method clears
 * queryResponse and queryFields and records queryType before it sends. Every request ends in
 * SendScatsRequest(ScatsRequest), which sends nothing until authenticated is set, serializes for
 * config.ScatsVersion and hands the bytes to the TCP client. State shared with other callers
 * (availableSites, sitesSentToAssetManager, currentSiteStatusRequest, listSitesFastPoll) is
 * touched only under its lock.
 */
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Query;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    public partial class ScatsAdapter : HostedServiceBase
    {
        private void QueryRegions()
        {
            queryResponse = null;
            queryFields = null;
            queryType = QueryType.Regions;
            Logger.Info("Query for regions");
            // Only RegNo and RegName are selected, in that order, matching the row[0] and row[1]
            // that ReadRegions reads.
            SendScatsRequest(new DatabaseQueryRequest("SELECT RegNo, RegName FROM RegData order by RegNo"));
        }

        private void QuerySiteList()
        {
            queryResponse = null;
            queryFields = null;
            queryType = QueryType.SiteList;
            Logger.Info("Query for site list");
            // Each region slot is joined to two description rows whose SiteKey divided by 1000
            // equals intno. Remainder 1 gives Descrip and remainder 11 gives Type, so keys 42001
            // and 42011 describe intno 42. Outer joins keep sites with no description, leaving
            // those columns null, and intno 0 is excluded. Column order matches row[0] to row[3]
            // in SendSitesToAssetManager.
            SendScatsRequest(new DatabaseQueryRequest("select intno, ssno, sd1.Descrip, sd2.Descrip as [Type] from (regslots as rs\r\nleft outer join SiteDescrips as sd1 on (int(sd1.SiteKey/1000)=rs.intno and sd1.siteKey mod 1000 = 1))\r\nleft outer join SiteDescrips as sd2 on (int(sd2.SiteKey/1000)=rs.intno and sd2.siteKey mod 1000 = 11)\r\nwhere intno<>0\r\norder by intno"));
        }

        private void QueryActionLists()
        {
            queryResponse = null;
            queryFields = null;
            queryType = QueryType.ActionList;
            Logger.Info("Query for action lists");
            // Rows come back as Region, ActionKey, Commands, sorted by region and then by key.
            SendScatsRequest(new DatabaseQueryRequest("SELECT Region, ActionKey, Commands FROM ActionList order by Region, ActionKey"));
        }

        /// <summary>
        /// Rows of the regions query: region number, region name.
        /// </summary>
        private void ReadRegions(string[] fields, List<string[]> rows)
        {
            // A new dictionary is filled and then assigned to dictRegions in one step, so the
            // field is replaced whole rather than edited in place. Rows whose first column is not
            // an integer are skipped, and a repeated region number keeps the last name read.
            var regions = new Dictionary<int, string>();
            foreach (var row in rows)
            {
                if (int.TryParse(row[0], out int regNo))
                {
                    regions[regNo] = row[1].Trim();
                }
            }
            dictRegions = regions;
            Logger.Info("Regions: " + string.Join(", ", regions.Select(x => x.Key + "=" + x.Value)));
        }

        /// <summary>
        /// Rows of the site list query: site, subsystem, description, type. Sites the status map
        /// does not know are sent to the asset manager, and their graphics are requested once it
        /// answers; known sites get the graphics request at once.
        /// </summary>
        private void SendSitesToAssetManager(string[] fields, List<string[]> rows)
        {
            // Collects only sites the status map does not yet know; they are sent together as one
            // add request after the loop.
            var newSites = new List<Asset>();
            foreach (var row in rows)
            {
                // Site numbers must parse as ushort (0 to 65535). A value such as "70000" or a
                // blank is logged and skipped, and is not recorded as available.
                if (!ushort.TryParse(row[0], out ushort siteId))
                {
                    Logger.Warn("Site list: invalid site " + row[0]);
                    continue;
                }

                // Every valid site, known or new, is recorded here; the dictionary maps each id to
                // itself, and a repeated id just overwrites its entry.
                lock (availableSitesLock)
                {
                    availableSites[siteId] = siteId;
                }

                string externalId = ScatsUtils.GetSiteExternalId(siteId);
                // The lookup key is external id, system uid and controller type. A hit means the
                // asset already exists, so graphics and controller details are requested at once
                // and the site is not added again.
                if (statusMap.Asset.Get(new AssetExternalKey(externalId, config.SystemUid, AssetType.TrafficLightController)) != null)
                {
                    SendSiteGraghicsRequest(siteId);
                    continue;
                }

                // Uid is left empty. Description falls back to "" when the outer join found no
                // description, DeviceType may be null for the same reason, and the subsystem
                // number travels as the SCATS_SUB_SYSTEM parameter.
                newSites.Add(new Asset
                {
                    Id = siteId,
                    ExternalId = externalId,
                    Uid = "",
                    Code = siteId.ToString(),
                    Description = row[2] ?? "",
                    SystemUid = config.SystemUid,
                    Category = AssetCategoryType.Topology,
                    Type = AssetType.TrafficLightController,
                    LastUpdate = Clock.Now,
                    DeviceType = row[3],
                    Parameters = new List<AssetParameter> { new AssetParameter("SCATS_SUB_SYSTEM", row[1]) }
                });
                // The map is created on first use and keyed by external id, so sending the same
                // site again overwrites its entry rather than adding a second one.
                lock (sitesSentToAssetManagerLock)
                {
                    if (sitesSentToAssetManager == null)
                    {
                        sitesSentToAssetManager = new Dictionary<string, int>();
                    }
                    sitesSentToAssetManager[externalId] = siteId;
                }
            }

            // Nothing is sent when every row was invalid or already known. Otherwise all new sites
            // go in a single add request with a fresh uid on the asset manager topic, and are then
            // logged.
            if (newSites.Any())
            {
                Logger.Info($"Add {newSites.Count} sites to the asset manager");
                messageBroker.Send(config.MessageBrokerTopicSendToAssetManager, new Request
                {
                    Uid = UidGenerator.New,
                    Type = RequestType.add,
                    Content = new AssetCollection(newSites)
                });
                LogAssets("ADD", newSites);
            }
        }

        /// <summary>
        /// Sends two requests per site, site graphics first and then extended controller details;
        /// SendScatsRequest drops both without error when not authenticated.
        /// </summary>
        private void SendSiteGraghicsRequest(int siteId)
        {
            Logger.Info($"Send Site Graphics Request for site {siteId}");
            SendScatsRequest(new SiteGraphicsRequest() { SiteId = siteId });
            SendScatsRequest(new ExtendedControllerDetailsRequest() { SiteId = siteId });
        }

        /// <summary>
        /// With no commands, sends the standing system-wide currentSiteStatusRequest, building it
        /// on first use. With commands, builds an AddSiteList request for just the named sites,
        /// sends it, and merges those sites into the standing request so it keeps the per-site
        /// options gathered so far. Any exception is logged and swallowed.
        /// </summary>
        private void SendStartSiteStatusRequest(List<Command> commands = null)
        {
            try
            {
                // Request subsystem data
                if (config.RequestSubsystemStatus)
                {
                    // The subsystem request goes out before the site status request and carries
                    // whatever dictRegions holds at the time.
                    var subRequest = new SubsystemStatusRequest();
                    // Also update region info
                    subRequest.SetRegions(dictRegions);

                    SendScatsRequest(subRequest);
                }

                // Request start of asset status monitoring
                lock (currentSiteStatusRequestLock)
                {
                    SiteStatusRequest siteStatusRequest = null;

                    // Built only once, on the first call, and reused afterwards. Its base options
                    // apply to all sites and ask for immediate sending. The diagnostic flag adds
                    // status, alarm and plan options, and the feedback flag adds signal group,
                    // phase and subsystem options.
                    if (currentSiteStatusRequest == null)
                    {
                        this.currentSiteStatusRequest = new SiteStatusRequest() { RequestType = SiteStatusRequestType.StartSendingSiteStatus, RequestSubType = SiteStatusRequestSubType.NoSiteIncludedInMessage };
                        this.currentSiteStatusRequest.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.DefaultRequestOptionsAppliesToAllSitesInSystem);
                        this.currentSiteStatusRequest.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.SendAllRequestedMessagesImmediately);

                        if (config.AutoSendControllerDiagnosticRequest)
                        {
                            this.currentSiteStatusRequest.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.SendSiteStatus);
                            this.currentSiteStatusRequest.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.SendAlarmDetailsWithSiteStatus);
                            this.currentSiteStatusRequest.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.SendPlanNumbers);
                        }

                        if (config.AutoSendSignalFeedbackRequest)
                        {
                            this.currentSiteStatusRequest.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.SendSignalGroupDataAndPhaseDemands);
                            this.currentSiteStatusRequest.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.SendPhaseData);
                            this.currentSiteStatusRequest.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.SendSubsystemData);
                        }
                    }

                    // A null command list resends the standing request unchanged.
                    if (commands == null)
                    {
                        siteStatusRequest = this.currentSiteStatusRequest;
                    }
                    else
                    {
                        // Keeps only status monitoring and signal feedback commands and groups
                        // them by associated asset. An asset named by both command types becomes
                        // one entry listing both types. With no matching command, the method
                        // returns without sending anything.
                        var byAsset = commands.Where(x => x.Type == CommandType.SiteStatusMonitoring || x.Type == CommandType.SiteSignalFeedback).GroupBy(c => c.AssociatedAsset, c => c.Type, (key, g) => new { SiteUid = key, CommandTypes = g.ToList() });
                        if (!byAsset.Any())
                        {
                            return;
                        }

                        siteStatusRequest = new SiteStatusRequest() { RequestType = SiteStatusRequestType.StartSendingSiteStatus, RequestSubType = SiteStatusRequestSubType.AddSiteList };

                        foreach (var asset in byAsset)
                        {
                            try
                            {
                                // A null uid, an asset missing from the status map (looked up in
                                // lower case) or an asset that is not a traffic light controller
                                // is logged and skipped. The per-asset catch keeps one failing
                                // asset from stopping the rest.
                                if (asset.SiteUid == null)
                                {
                                    Logger.Warn("Site status request cannot be sent: asset uid null");
                                    continue;
                                }

                                Asset traffAsset = statusMap.Asset.Get(asset.SiteUid.ToLower());
                                if (traffAsset == null)
                                {
                                    Logger.Warn($"Site status request cannot be sent: asset not found for uid={asset.SiteUid}");
                                    continue;
                                }

                                if (traffAsset.Type != AssetType.TrafficLightController)
                                {
                                    Logger.Warn($"Stop site signal feedback request cannot be sent: asset is not a traffic light controller for uid={asset.SiteUid} ({traffAsset.Type}");
                                    continue;
                                }

                                // The SCATS site id is recovered from the asset's external id.
                                var siteRequest = new SiteDataTypes() { SiteId = ScatsUtils.GetSiteIdFromExternalId(traffAsset.ExternalId) };
                                siteRequest.RequestDataOptions.Add(SiteStatusRequestDataOption.SendAllRequestedMessagesImmediately);

                                // An asset with both command types gets all six options plus
                                // immediate sending; with only one type it gets that type's three.
                                if (asset.CommandTypes.Contains(CommandType.SiteStatusMonitoring))
                                {
                                    siteRequest.RequestDataOptions.Add(SiteStatusRequestDataOption.SendSiteStatus);
                                    siteRequest.RequestDataOptions.Add(SiteStatusRequestDataOption.SendAlarmDetailsWithSiteStatus);
                                    siteRequest.RequestDataOptions.Add(SiteStatusRequestDataOption.SendPlanNumbers);
                                }

                                if (asset.CommandTypes.Contains(CommandType.SiteSignalFeedback))
                                {
                                    siteRequest.RequestDataOptions.Add(SiteStatusRequestDataOption.SendSignalGroupDataAndPhaseDemands);
                                    siteRequest.RequestDataOptions.Add(SiteStatusRequestDataOption.SendPhaseData);
                                    siteRequest.RequestDataOptions.Add(SiteStatusRequestDataOption.SendSubsystemData);
                                }

                                siteStatusRequest.Sites.Add(siteRequest);
                            }
                            catch (Exception e)
                            {
                                Logger.Warn($"Site status request cannot be sent for asset uid={asset.SiteUid}: {e.Message}", e);
                            }
                        }

                        // When every asset was skipped, the merge is bypassed, but the empty
                        // AddSiteList request is still sent below.
                        if (siteStatusRequest.Sites.Any())
                        {
                            // Indexes the standing request's sites by SiteId. Sites appended in
                            // the loop are added to this map too, so an id repeated within one
                            // call takes the merge branch instead of being added twice. Once the
                            // standing request carries sites, its subtype becomes AddSiteList.
                            var siteIdMap = currentSiteStatusRequest.Sites.ToDictionary(x => x.SiteId, x => x);
                            this.currentSiteStatusRequest.RequestSubType = SiteStatusRequestSubType.AddSiteList;

                            foreach (var site in siteStatusRequest.Sites)
                            {
                                if (!siteIdMap.ContainsKey(site.SiteId))
                                {
                                    this.currentSiteStatusRequest.Sites.Add(site);
                                    siteIdMap.Add(site.SiteId, site);
                                }
                                else
                                {
                                    // For a site already in the standing request, the new options
                                    // are merged into the stored entry and that entry is moved to
                                    // the end of the list. For example, a standing list [5, 9] and
                                    // a request for site 5 gives [9, 5], with 5 holding both
                                    // option sets.
                                    siteIdMap[site.SiteId].RequestDataOptions.AddOrUpdate(site.RequestDataOptions);
                                    var idx = this.currentSiteStatusRequest.Sites.FindIndex(x => x.SiteId == site.SiteId);
                                    this.currentSiteStatusRequest.Sites.RemoveAt(idx);
                                    this.currentSiteStatusRequest.Sites.Add(siteIdMap[site.SiteId]);
                                }
                            }
                        }
                    }

                    // Sending happens while the lock is still held, so the standing request cannot
                    // change during the send.
                    if (siteStatusRequest != null)
                    {
                        SendScatsRequest(siteStatusRequest);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Warn("Send start sites status request failed: " + e.Message);
            }
        }

        /// <summary>
        /// Changes only listSitesFastPoll and sends no SCATS message here. Stops are handled before
        /// starts, so a batch that both stops and starts site 12 leaves 12 in the list. Null uids,
        /// unknown assets and non-controller assets are logged and skipped.
        /// </summary>
        private void StartStopSignalFeedback(List<Command> commands)
        {
            try
            {
                // handle "StopSiteSignalFeedback" events
                var stopAssetUids = commands.Where(x => x.Type == CommandType.StopSiteSignalFeedback).Select(x => x.AssociatedAsset);

                foreach (string assetUid in stopAssetUids)
                {
                    if (assetUid == null)
                    {
                        Logger.Warn("Stop site signal feedback cannot be sent: asset uid null");
                        continue;
                    }
                    Asset asset = statusMap.Asset.Get(assetUid.ToLower());
                    if (asset == null)
                    {
                        Logger.Warn($"Stop site signal feedback request cannot be sent: asset not found for uid={assetUid}");
                        continue;
                    }

                    if (asset.Type != AssetType.TrafficLightController)
                    {
                        Logger.Warn($"Stop site signal feedback request cannot be sent: asset is not a traffic light controller for uid={assetUid} ({asset.Type})");
                        continue;
                    }

                    UInt16 siteId = ScatsUtils.GetSiteIdFromExternalId(asset.ExternalId);
                    // The list itself is the lock object. The Contains check makes a stop for a
                    // site not in the list do nothing.
                    lock (listSitesFastPoll)
                    {
                        if (listSitesFastPoll.Contains(siteId))
                        {
                            listSitesFastPoll.Remove(siteId);
                            Logger.Info("Stop signal feedback for site: " + siteId);
                        }
                    }
                }
                // handle "SiteSignalFeedback" events
                var startAssetUids = commands.Where(x => x.Type == CommandType.SiteSignalFeedback).Select(x => x.AssociatedAsset);

                foreach (string assetUid in startAssetUids)
                {
                    if (assetUid == null)
                    {
                        Logger.Warn("Start site signal feedback cannot be sent: asset uid null");
                        continue;
                    }
                    Asset asset = statusMap.Asset.Get(assetUid.ToLower());
                    if (asset == null)
                    {
                        Logger.Warn($"Start site signal feedback request cannot be sent: asset not found for uid={assetUid}");
                        continue;
                    }

                    if (asset.Type != AssetType.TrafficLightController)
                    {
                        Logger.Warn($"Start site signal feedback request cannot be sent: asset is not a traffic light controller for uid={assetUid} ({asset.Type})");
                        continue;
                    }
                    UInt16 siteId = ScatsUtils.GetSiteIdFromExternalId(asset.ExternalId);
                    lock (listSitesFastPoll)
                    {
                        // The check keeps each site in the list at most once, however many start
                        // commands arrive.
                        if (!listSitesFastPoll.Contains(siteId))
                        {
                            listSitesFastPoll.Add(siteId);
                            Logger.Info("Start signal feedback for site: " + siteId);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Start/stop site signal feedback request failed: " + e.Message);
            }
        }

        /// <summary>
        /// Filters commands to validTypes, converts each through parser, drops null results and
        /// sends the rest one by one. An exception anywhere in the chain is logged as a warning and
        /// swallowed.
        /// </summary>
        private void SendScatsRequest(List<Command> commands, CommandType[] validTypes, Func<Command, ScatsRequest> parser)
        {
            try
            {
                commands.Where(x => validTypes.Contains(x.Type)).Select(c => parser(c)).WhereNotNull().ForEachItem(r => SendScatsRequest(r));
            }
            catch (Exception e)
            {
                Logger.Warn("SendScatsRequest failed: " + e.Message, e);
            }
        }
        /// <summary>
        /// Returns false when not authenticated, for a null request, when the request produces no
        /// message, or on an exception. Otherwise it returns what tcpClient.SendAsync returns.
        /// </summary>
        private bool SendScatsRequest(ScatsRequest request)
        {
            if (!authenticated || request == null)
            {
                return false;
            }

            try
            {
                var message = request.GetRequestMessage(config.ScatsVersion);
                if (message == null)
                {
                    return false;
                }
                // BitConverter.ToString logs the payload as dash-separated hex pairs, such as
                // "01-0A-FF".
                Logger.Info($"Send {Enum.GetName(typeof(MessageType), request.MessageType)} on TCP - message length {message.Length} bytes: {BitConverter.ToString(message)}");
                return tcpClient.SendAsync(message);
            }
            catch (Exception e)
            {
                Logger.Warn("Send request " + Enum.GetName(typeof(MessageType), request.MessageType) + " failed", e);
                return false;
            }
        }
    }
}
