/*
 * Turns one site graphics response into asset manager requests. A subclass's GetAssets decides
 * which assets to add, delete and update. It decides from the response and from the shared record
 * of assets already sent. It returns the additions and fills _omniaAssets with deletions and
 * _updAssets with updates. Send then posts delete, update and add requests, in that order, to the
 * single asset manager topic. Send and Remove take the same lock, so the record is never changed
 * by both at once, and a failed send takes the additions back out of the record.
 */
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.AssetAgents
{
    public abstract class AssetAgentBase : IAssetAgent
    {
        private readonly IMessageBroker messageBroker;
        protected readonly IScatsAdapterConfig config;
        protected readonly IStatusMap statusMap;
        /// <summary>
        /// Set by GetAssets to the assets to delete; Send nulls it before each call, so null or
        /// empty means no delete request.
        /// </summary>
        protected List<Asset> _omniaAssets;
        /// <summary>
        /// Set by GetAssets to the assets to update; null or empty means no update request.
        /// </summary>
        protected List<Asset> _updAssets;

        /// <summary>
        /// Returns the assets to add and may fill _omniaAssets and _updAssets; sendAssets is the
        /// shared record keyed by Asset.ExternalId, which the subclass reads and changes while Send
        /// holds the lock.
        /// </summary>
        protected abstract List<Asset> GetAssets(SiteGraphicsResponse response, Dictionary<string, int> sendAssets);

        /// <summary>
        /// Keyed by Asset.ExternalId; once Remove deletes an entry, GetAssets no longer finds that
        /// asset in the record.
        /// </summary>
        private readonly Dictionary<string, int> sendAssets = new Dictionary<string, int>();
        /// <summary>
        /// Serializes Send and Remove, so the record and the two asset lists are only touched by
        /// one of them at a time.
        /// </summary>
        private readonly object theLock = new object();

        protected AssetAgentBase(IMessageBroker messageBroker, IStatusMap statusMap, IScatsAdapterConfig config)
        {
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
        }

        public void Send(SiteGraphicsResponse response)
        {
            List<Asset> addAssets = null;
            try
            {
                lock (theLock)
                {
                    // An agent that returns early must not act on the previous response's assets.
                    _omniaAssets = null;
                    addAssets = GetAssets(response, sendAssets);

                    if (_omniaAssets != null && _omniaAssets.Any())
                    {
                        // With DeleteAnagraphic off, the deletions are only written to the asset
                        // log and no request leaves the adapter.
                        if (config.DeleteAnagraphic)
                        {
                            foreach (var a in _omniaAssets)
                            {
                                if (a.Description == null)
                                    a.Description = "";
                            }
                            // The count is reported under the type of the first asset only.
                            Logger.Info($"Delete {_omniaAssets.Count} {_omniaAssets[0].Type}s for site \"{response.SiteId}\"");
                            messageBroker.Send(config.MessageBrokerTopicSendToAssetManager, new Request
                            {
                                Uid = UidGenerator.New,
                                Type = RequestType.delete,
                                Content = new AssetCollection(_omniaAssets)
                            });
                            ScatsAdapter.LogAssets("DEL", _omniaAssets);
                        }
                        else
                        {
                            ScatsAdapter.LogAssets("would delete", _omniaAssets);
                        }
                    }

                    if (_updAssets != null && _updAssets.Any())
                    {
                        Logger.Info($"Update {_updAssets.Count} {_updAssets[0].Type}s for site \"{response.SiteId}\"");

                        var updReq = new Request
                        {
                            Uid = UidGenerator.New,
                            Type = RequestType.update,
                            Content = new AssetCollection(_updAssets)
                        };
                        messageBroker.Send(config.MessageBrokerTopicSendToAssetManager, updReq);
                        ScatsAdapter.LogAssets("UPD", _updAssets);
                    }

                    // A null return from GetAssets throws here and reaches the catch, where the
                    // null-conditional skips the cleanup.
                    if (addAssets.Any())
                    {
                        Logger.Info($"Add {addAssets.Count} {addAssets[0].Type}s for site \"{response.SiteId}\"");
                        messageBroker.Send(config.MessageBrokerTopicSendToAssetManager, new Request
                        {
                            Uid = UidGenerator.New,
                            Type = RequestType.add,
                            Content = new AssetCollection(addAssets)
                        });
                        ScatsAdapter.LogAssets("ADD", addAssets);
                    }
                }
            }
            catch (Exception ex)
            {
                // A broker failure stops any later requests in this call; requests already sent
                // are not rolled back. The assets to add are forgotten, so a later response adds
                // them again.
                Logger.Warn($"Send response of site \"{response.SiteId}\" failed:{ex.Message}", ex);
                // Runs after the lock is released; each Remove takes the lock again on its own.
                addAssets?.ForEach(a => Remove(a));
            }
        }

        /// <summary>
        /// Returns true only when the asset's ExternalId was in the record and has now been
        /// removed, and false when it was absent.
        /// </summary>
        public bool Remove(Asset asset)
        {
            lock (theLock)
            {
                if (sendAssets != null && sendAssets.ContainsKey(asset.ExternalId))
                {
                    return sendAssets.Remove(asset.ExternalId);
                }
            }

            return false;
        }
    }
}
