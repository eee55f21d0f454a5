/*
 * Turns the detector records of one SCATS site-graphics response into new asset messages for the
 * status map: one station (TrafficDetectorControl) per arm and position, and one TrafficDetector
 * per detector number. GetAssets resolves the site's controller asset, gathers the known detectors
 * already tied to it, and walks the records; CheckDetector matches or creates each detector and
 * queues association updates. For a detector that is already known but whose station is not yet in
 * the status map, FixStationSql rewrites the station link directly in the Omnia database. The SQL
 * connection is opened on first need and closed at the end of each GetAssets call.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.AssetAgents
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;

    using Libs.Abstractions.Extensions;
    using Config;
    using DataModel;
    using Libs.Abstractions;
    using Libs.Abstractions.Logging;
    using Libs.DataModels;
    using Libs.Messaging;
    using Libs.StatusMap;
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser;
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

    /// <inheritdoc />
    /// <summary>
    /// Asset agent for Traffic Detector (Station)
    /// </summary>
    /// <inheritdoc />
    public class TrafficDetectorAgent : AssetAgentBase
    {
        /// <summary>
        /// Opened lazily by FixStationSql and shared by all its calls within one GetAssets pass;
        /// GetAssets closes, disposes and nulls it before returning.
        /// </summary>
        private SqlConnection _dbOmnia;
        /// <summary>
        /// Collects the station and detector assets created during the current GetAssets call;
        /// CheckDetector appends to it too.
        /// </summary>
        protected List<Asset> _newAssets;
        public TrafficDetectorAgent(IMessageBroker messageBroker, IStatusMap statusMap, IScatsAdapterConfig config) : base(messageBroker, statusMap, config) { }

        protected override List<Asset> GetAssets(SiteGraphicsResponse response, Dictionary<string, int> sendAssets)
        {
            // Both lists are rebuilt on every call, so nothing carries over between responses.
            _newAssets = new List<Asset>();
            _updAssets = new List<Asset>();

            if (!response.Data.ContainsKey(SiteGraphicsRecordType.Detector))
            {
                return _newAssets;
            }

            var recordDetector = ((SiteGraphicsDetectorRecord)response.Data[SiteGraphicsRecordType.Detector]);
            if (recordDetector.Detectors.IsNullOrEmpty())
            {
                return _newAssets;
            }

            var siteExternalId = ScatsUtils.GetSiteExternalId(response.SiteId);

            // Detectors hang off the site, so without the site's controller asset nothing can be
            // associated and an empty list is returned.
            var siteAsset = statusMap.Asset.Get(new AssetExternalKey(siteExternalId, config.SystemUid, AssetType.TrafficLightController));
            if (siteAsset == null)
            {
                Logger.Warn("Detectors cannot be sent to AssetManager: site not found for ExternalId=" + siteExternalId);
                return _newAssets;
            }

            // Only detectors already associated with this site's controller Uid are candidates for
            // matching; CheckDetector removes each one it matches.
            _omniaAssets = statusMap.Asset.GetAll("" + AssetType.TrafficDetector)
                .Where(d => d.AssociatedAssets.ContainsKey(AssetType.TrafficLightController.ToString()) && d.AssociatedAssets[
                                                                                                                                 AssetType.TrafficLightController.ToString()].Contains(siteAsset.Uid))
                .ToList();

            // sentDets drops repeated DetectorNumbers within one response; sentAssets keeps one
            // station asset per arm-position external id.
            List<int> sentDets = new List<int>();
            List<string> sentAssets = new List<string>();
            foreach (var genericDetector in recordDetector.Detectors)
            {
                if (!sentDets.Contains(genericDetector.DetectorNumber))
                {
                    sentDets.Add(genericDetector.DetectorNumber);
                    // The station external id is site-arm-position, e.g. site 12, arm 3, position
                    // 4 gives "12-3-4".
                    string armexternalId = $"{response.SiteId}-{genericDetector.ArmNumber}-{genericDetector.DetectorPosition}";
                    var stationAsset = statusMap.Asset.Get(new AssetExternalKey(armexternalId, config.SystemUid, AssetType.TrafficDetectorControl));

                    // Same three numbers packed into one integer: 12*10000 + 3*100 + 4 = 120304.
                    // Arm and position above 99 would overlap the next field.
                    int stationId = response.SiteId * 10000 + genericDetector.ArmNumber * 100 + genericDetector.DetectorPosition;
                    // A station is created only when the status map lacks it. Several detectors
                    // can share one arm and position, and sentAssets keeps the station from being
                    // added twice.
                    if (stationAsset == null && !sentAssets.Contains(armexternalId))
                    {
                        sentAssets.Add(armexternalId);
                        Asset genericAsset = new Asset
                        {
                            Id = stationId,
                            ExternalId = armexternalId,
                            Uid = "",
                            Code = "",
                            Description = "",
                            SystemUid = config.SystemUid,
                            Category = AssetCategoryType.Internal,
                            Type = AssetType.TrafficDetectorControl,
                            LastUpdate = Clock.Now
                        };
                        _newAssets.Add(genericAsset);
                    }
                    // CheckDetector runs first on purpose, so its matching and creation side
                    // effects happen for every detector. The SQL fix runs only when it returns
                    // true (detector matched or already sent this cycle), the station is still
                    // unknown, and this is not the first alignment.
                    if (CheckDetector(genericDetector.DetectorNumber, stationAsset, siteAsset, sendAssets) && stationAsset == null && !ScatsAdapter.FirstAlign)
                    {
                        // DetectorNumber, not StationId because it is the old internal ProgressId in Omnia... missing field!!
                        FixStationSql(response.SiteId, genericDetector.DetectorNumber, stationId, armexternalId);
                    }
                }
            }
            // Releases the connection FixStationSql may have opened, so each response starts with
            // no open connection.
            if (_dbOmnia != null)
            {
                _dbOmnia.Close();
                _dbOmnia.Dispose();
                _dbOmnia = null;
            }
            return _newAssets;
        }

        /// <summary>
        /// Looks up the live detector row by controller id and progress id. When it exists and
        /// points to a different measurement station, it makes sure the station row exists and then
        /// repoints the detector at it. Any failure is logged, with the last SQL text, and
        /// swallowed, so the caller's loop continues.
        /// </summary>
        private void FixStationSql(int ContrID, int ProgrID, int stationId, string stationExtId)
        {
            string query = "";
            try
            {
                if (_dbOmnia == null)
                {
                    _dbOmnia = new SqlConnection(ScatsAdapter.sOmniaConn);
                    _dbOmnia.Open();
                }
                // Zero means "not found". A NULL MeasurementStationID reads as 0, so it always
                // counts as a change.
                int detectorId = 0, msId = 0, subsystem = 0;

                query = "select DetectorID, MeasurementStationID, SubSystemID from detectors " +
                    "where ControllerID = @contrId and progressID = @progrId and deleted = 0";
                using(var cmd = new SqlCommand(query, _dbOmnia))
                {
                    cmd.Parameters.AddWithValue("@contrId", ContrID);
                    cmd.Parameters.AddWithValue("@progrId", ProgrID);
                    using (var res = cmd.ExecuteReader())
                    {
                        if (res.Read())
                        {
                            detectorId = res.GetInt32(0);
                            msId = res.IsDBNull(1) ? 0 : res.GetInt32(1);
                            subsystem = res.GetInt32(2);
                        }
                    }
                    // Both statements reuse the same command, so @contrId and @progrId stay
                    // attached while new parameters are added.
                    if (detectorId != 0 && msId != stationId) //do only when we have an actual change
                    {
                        //create the measurement station if it does not exist
                        query = @"if not exists (select 1 from MeasurementStations where MeasurementStationID = @stationId)
							insert into MeasurementStations (MeasurementStationID, ExternalCode, ExternalID, SubSystemID, LastUpdate)
							values(@stationId, @stationExtId, @stationExtId, @subsystem, GetDate())";
                        // The insert is guarded by "if not exists", so running it again for the
                        // same stationId adds no second row.
                        cmd.CommandText = query;
                        cmd.Parameters.AddWithValue("@stationId", stationId);
                        cmd.Parameters.AddWithValue("@stationExtId", stationExtId);
                        cmd.Parameters.AddWithValue("@subsystem", subsystem);
                        cmd.ExecuteNonQuery();

                        //change detector assignment
                        query = "update Detectors set MeasurementStationID=@stationId, LastUpdate=GetDate() " +
                            "where DetectorID=@detectorId";
                        cmd.CommandText = query;
                        cmd.Parameters.AddWithValue("@detectorId", detectorId);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // The query variable holds whichever statement was current when the exception was
                // raised.
                Logger.Info(query);
                Logger.Error("Fixing Measurement Station: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the detector already exists, either matched among this site's known
        /// detectors or already sent this cycle. It returns false only when it has just built a new
        /// detector asset. As side effects it fixes a matched detector's station association or
        /// records a new detector in sendAssets.
        /// </summary>
        private bool CheckDetector(int detNumber, Asset stationAsset, Asset siteAsset, Dictionary<string, int> sendAssets)
        {
            bool known = false;
            bool fixAssoc = false;
            // External id built from the site asset's Id (not the SCATS site number) and the
            // detector number.
            string detNumStr = ScatsUtils.GetDetectorExternalId(siteAsset.Id, detNumber);

            foreach (var detector in _omniaAssets)
            {
                if (detector.ExternalId == detNumStr)
                {
                    //Check/Fix Associations!
                    known = true;
                    // Removing the match is safe only because the loop breaks right after. It also
                    // stops a later detector from matching this entry.
                    _omniaAssets.Remove(detector);
                    if (stationAsset != null)
                    {
                        if (detector.AssociatedAssets.ContainsKey(AssetType.TrafficDetectorControl.ToString()))
                        {
                            // Only the first associated station Uid is compared. On a mismatch the
                            // whole entry is removed, so it is replaced rather than extended.
                            if (detector.AssociatedAssets[AssetType.TrafficDetectorControl.ToString()].First() != stationAsset.Uid)
                            {
                                detector.AssociatedAssets.Remove(AssetType.TrafficDetectorControl.ToString());
                                fixAssoc = true;
                            }
                        }
                        else
                            fixAssoc = true;
                    }
                    // fixAssoc can only become true when stationAsset is non-null, so the Uid here
                    // is never read from a null station.
                    if (fixAssoc)
                    {
                        detector.AddAssociatedAsset(AssetType.TrafficDetectorControl.ToString(), stationAsset.Uid);
                        _updAssets.Add(detector);
                    }
                    break;
                }
            }
            if (!known)
            {
                //check if it was already sent in this cycle
                if (sendAssets.ContainsKey(detNumStr))
                {
                    known = true;
                }
                else
                {
                    // Id packs site and detector: site Id 5 and detector 7 give 5*100 + 7 = 507.
                    // The raw detector number is also kept as the ProgressId parameter.
                    Asset asset = new Asset
                    {
                        Id = siteAsset.Id * 100 + detNumber,
                        ExternalId = detNumStr,
                        Uid = "",
                        Code = "",
                        Description = "",
                        SystemUid = config.SystemUid,
                        Category = AssetCategoryType.Internal,
                        Type = AssetType.TrafficDetector,
                        LastUpdate = Clock.Now,
                        DeviceType = "counting",
                        Parameters = new List<AssetParameter>
                        {
                            new AssetParameter("ProgressId",detNumber)
                        }
                    };
                    asset.AddAssociatedAsset(AssetType.TrafficLightController.ToString(), siteAsset.Uid);
                    // A station created in this same pass has no Uid yet, so the detector is
                    // linked only to a station already in the status map.
                    if (stationAsset != null)
                    {
                        asset.AddAssociatedAsset(AssetType.TrafficDetectorControl.ToString(), stationAsset.Uid);
                    }
                    sendAssets.Add(detNumStr, siteAsset.Id);
                    _newAssets.Add(asset);
                }
            }
            return known;
        }
    }
}
