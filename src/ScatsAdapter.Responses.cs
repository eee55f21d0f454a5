/*
 * Decodes each response that arrives from the SCATS connection and acts on it. ProcessTcpMessage
 * picks a handler by message type. Each handler builds a response object and fills it with
 * MergeFrom from the raw bytes and config.ScatsVersion. It then logs the result, updates per-site
 * status memory, forwards data to agents or the message broker, or changes connection state.
 * Shared state includes the authenticated and authorized flags, scatsDateTime, the database query
 * buffers guarded by queryResponseLock, and the inaccessible-site dictionary guarded by
 * inaccesibleSitesLock. A successful licence validation starts the request tasks, and the first
 * date-time response starts the site status request task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Newtonsoft.Json;
using Braroro.Elvovia.TC.Libs.TcpClient;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Agents;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Query;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    /// <summary>
    /// Wrapper class for Scats Adapter protocol communications.
    /// Implements send methods with message objects, and process functions for received data.
    /// </summary>
    public partial class ScatsAdapter : HostedServiceBase
    {
        /// <summary>
        /// Maps a message type to the handler for its payload. Any type without a case falls back
        /// to LogResponse, which only writes the raw bytes at debug level.
        /// </summary>
        private Action<ResponseEventArgs> ProcessTcpMessage(MessageType type)
        {
            switch (type)
            {
                case MessageType.LicenceValidation:
                    return ProcessLicenceValidation;
                case MessageType.WatchDog:
                    return ProcessWatchDog;
                case MessageType.Error:
                    return ProcessError;
                case MessageType.DateTime:
                    return ProcessDateTime;
                case MessageType.DetectorCount:
                    return ProcessDetectorCount;
                case MessageType.SiteStatus:
                    return ProcessSiteStatus;
                case MessageType.DatabaseQuery:
                    return ProcessDatabaseQuery;
                case MessageType.File:
                    return ProcessFile;
                case MessageType.SiteGraphics:
                    return ProcessSiteGraphics;
                case MessageType.ExtendedControllerDetails:
                    return ProcessExtendedControllerDetails;
                case MessageType.Dwell:
                    return ProcessDwell;
                case MessageType.ActionList:
                    return ProcessActionList;
                case MessageType.LocksAndTrims:
                    return ProcessLocksAndTrims;
                case MessageType.IncidentPlan:
                    return ProcessIncidentPlan;
                case MessageType.UserLogOn:
                    return ProcessUserLogon;
                case MessageType.SubsystemStatus:
                    return ProcessSubsystemStatus;
                default:
                    return LogResponse;
            }
        }

        /// <summary>
        /// Parses an incident plan response and only logs its session number and response type; no
        /// adapter state changes.
        /// </summary>
        private void ProcessIncidentPlan(ResponseEventArgs e)
        {
            var incidentPlanResponse = new IncidentPlanResponse();
            incidentPlanResponse.MergeFrom(e.Data, config.ScatsVersion);

            Logger.Info("Incident plan response received: session number=\""
                        + incidentPlanResponse.Session + "\", response type=\""
                        + incidentPlanResponse.ResponseType + "\" ");
        }

        /// <summary>
        /// Parses a locks and trims response and only logs its sequence number and status.
        /// </summary>
        private void ProcessLocksAndTrims(ResponseEventArgs e)
        {
            var locksAndTrimsResponse = new LocksAndTrimsResponse();
            locksAndTrimsResponse.MergeFrom(e.Data, config.ScatsVersion);

            Logger.Info("Locks and trims response received: sequence number=\""
                        + locksAndTrimsResponse.SequenceNumber + "\", status=\""
                        + locksAndTrimsResponse.Status + "\" ");
        }

        /// <summary>
        /// Parses an action list response and logs whichever of site, region and action numbers are
        /// present. On success for a single site, it records the first action list number in that
        /// site's status memory.
        /// </summary>
        private void ProcessActionList(ResponseEventArgs e)
        {
            var actionListResponse = new ActionListResponse();
            actionListResponse.MergeFrom(e.Data, config.ScatsVersion);

            // Each optional part is appended only when it is non-null, so a response that carries
            // only a region logs the status and region with no site or actions text.
            Logger.Info("Action List response received: status=\""
                        + actionListResponse.Status + "\" " +
                        (actionListResponse.SiteId != null
                            ? ", site =\"" + actionListResponse.SiteId + "\""
                            : "")
                        + (actionListResponse.RegionName != null
                            ? ", region=\"" + actionListResponse.RegionName + "\""
                            : "")
                        + (actionListResponse.ActionListNumber != null
                            ? ", actions=[" + string.Join(
                                             ",", actionListResponse.ActionListNumber) + "]"
                            : ""));

            if (actionListResponse.Status == ActionListResponseStatus.Success)
            {
                // A successful response without a SiteId, such as one for a region, is only
                // logged. For example, site 12 with action numbers [5,7] sets RequestedActionList
                // of site 12 to 5, and the later numbers are ignored.
                if (actionListResponse.SiteId.HasValue && actionListResponse.ActionListNumber.Count > 0)
                {
                    GetSiteStatusMemory(actionListResponse.SiteId.Value).RequestedActionList =
                        actionListResponse.ActionListNumber[0];
                }
            }
        }

        /// <summary>
        /// Parses a dwell response and only logs its sequence number and status.
        /// </summary>
        private void ProcessDwell(ResponseEventArgs e)
        {
            var dwellResponse = new DwellResponse();
            dwellResponse.MergeFrom(e.Data, config.ScatsVersion);

            Logger.Info("Dwell response received: sequence number=\""
                        + dwellResponse.SequenceNumber + "\", status=\""
                        + dwellResponse.Status + "\" ");
        }

        private void ProcessSiteGraphics(ResponseEventArgs e)
        {
            // Parsing and forwarding run on the thread pool so the receive path is not held up.
            // The same response object is handed to the signal group, detector and phase agents
            // in turn.
            Task.Run(() =>
                        {
                            // e.Data is captured by the closure, so it is read on a pool thread
                            // after this method has already returned.
                            var siteGraphicsResponse = new SiteGraphicsResponse();
                            siteGraphicsResponse.MergeFrom(e.Data, config.ScatsVersion);

                            Logger.Info("Site Graphics response received for site \"" +
                                        siteGraphicsResponse.SiteId + "\"");
                            // Writes the whole payload as dash-separated hex bytes at debug level.
                            Logger.Debug(BitConverter.ToString(e.Data));

                            GetAgent(AssetType.SignalGroup).Send(siteGraphicsResponse);
                            GetAgent(AssetType.TrafficDetector).Send(siteGraphicsResponse);
                            GetAgent(AssetType.Phase).Send(siteGraphicsResponse);

                            // Runs only after all three agents have been handed the response.
                            LogScatsSites(siteGraphicsResponse);
                        });
        }
        
        /// <summary>
        /// Parses extended controller details but keeps only the controller type, which it stores
        /// in the site's status memory.
        /// </summary>
        private void ProcessExtendedControllerDetails(ResponseEventArgs e)
        {
            var extContrDetResponse = new ExtendedControllerDetailsResponse();
            extContrDetResponse.MergeFrom(e.Data, config.ScatsVersion);

            Logger.Debug("Extended Controller Details received for site \"" +
                         extContrDetResponse.SiteId + "\"");
            Logger.Debug(BitConverter.ToString(e.Data));
            
            // A missing details block or a default controller type leaves the stored type
            // untouched, so an incomplete response does not overwrite a type that is already
            // known.
            if (extContrDetResponse.ControllerDetails != null && 
                extContrDetResponse.ControllerDetails.ControllerType != default(ControllerType))
            {   // trim the unnecessary/redundant info, only extract the controller type
                GetSiteStatusMemory(extContrDetResponse.SiteId).ControllerType =
                    extContrDetResponse.ControllerDetails.ControllerType;
            }
        }

        /// <summary>
        /// Assembles a database query result that arrives over several messages. Column headings
        /// come first, then one message per record, and the last record is flagged IsLastRecord.
        /// The finished rows are then handed to the consumer chosen by queryType. The lock keeps
        /// queryFields, queryResponse and queryType consistent while they are read and reset.
        /// </summary>
        private void ProcessDatabaseQuery(ResponseEventArgs e)
        {
            lock (queryResponseLock)
            {
                var databaseQueryResponse = new DatabaseQueryResponse();
                databaseQueryResponse.MergeFrom(e.Data, config.ScatsVersion);

                Logger.Debug($"Database query response received: ResponseType={databaseQueryResponse.ResponseType}, " +
                             $"Session={databaseQueryResponse.Session}, Sequence={databaseQueryResponse.Sequence}");
                Logger.Debug(BitConverter.ToString(e.Data));

                if (databaseQueryResponse.ResponseType == QueryResponseType.ColumnHeadings)
                {
                    // A new headings message replaces any earlier set; the names are copied
                    // element by element into a fresh array.
                    queryFields = new string[databaseQueryResponse.Result.Length];
                    for (int i = 0; i < databaseQueryResponse.Result.Length; ++i)
                    {
                        queryFields[i] = databaseQueryResponse.Result[i];
                    }
                }
                else if (databaseQueryResponse.ResponseType == QueryResponseType.Record)
                {
                    // The row list is created on the first record and set back to null when a
                    // result completes.
                    if (queryResponse == null)
                    {
                        queryResponse = new List<string[]>();
                    }

                    queryResponse.Add(databaseQueryResponse.Result);

                    // response complete?
                    if (databaseQueryResponse.IsLastRecord)
                    {
                        Logger.Info(
                            $"{queryType.ToSpacedString()} received: {queryResponse.Count} items");

                        // queryType selects the consumer; any other value, including NoQuery,
                        // drops the rows after the count is logged. For example, a Regions result
                        // of 3 records logs "3 items" and passes the headings and the 3 rows to
                        // ReadRegions.
                        switch (queryType)
                        {
                            case QueryType.Regions:
                                ReadRegions(queryFields, queryResponse);
                                break;
                            case QueryType.SiteList:
                                SendSitesToAssetManager(queryFields, queryResponse);
                                break;
                            case QueryType.ActionList:
                                AlignActionLists(queryFields, queryResponse);
                                break;
                        }

                        // Clearing all three fields prepares for the next query, so a record that
                        // arrives afterwards starts a new list.
                        queryResponse = null;
                        queryFields = null;
                        queryType = QueryType.NoQuery;
                    }
                }
                else
                {
                    // Every response type other than headings or record is treated as an error and
                    // logged with its SQL error message; rows already buffered are kept.
                    Logger.Warn(
                        $"{queryType.ToSpacedString()} response error: " +
                        $"ResponseType={databaseQueryResponse.ResponseType}, " +
                        $"Session={databaseQueryResponse.Session}, " +
                        $"Sequence={databaseQueryResponse.Sequence}, " +
                        $"SqlErrorMessage=\"" + databaseQueryResponse.SqlErrorMessage +
                        "\"");
                }
            }
        }

        /// <summary>
        /// A nonzero ErrorCode is logged as a Windows error. Otherwise, when the response carries a
        /// follow-up request in reply, that request is sent back to SCATS to continue the file
        /// exchange.
        /// </summary>
        private void ProcessFile(ResponseEventArgs e)
        {
            var fileResponse = new FileResponse();
            fileResponse.MergeFrom(e.Data, config.ScatsVersion);
            if (fileResponse.ErrorCode != 0)
            {
                Logger.Warn("File response, Windows error " + fileResponse.ErrorCode);
            }
            else
            {
                if (fileResponse.reply != null)
                {
                    SendScatsRequest(fileResponse.reply);
                }
            }
        }

        private void ProcessSiteStatus(ResponseEventArgs e)
        {
            // The three site status forms are told apart by their bytes and tested in this order:
            // acknowledge, data, then phase change. Anything else throws ValidationException.
            if (SiteStatusAcknowledgeResponse.IsSiteStatusAcknowledge(e.Data))
            {
                Logger.Debug("Site status acknowledge response received");
                var siteStatusAckowledgeResponse = new SiteStatusAcknowledgeResponse();
                siteStatusAckowledgeResponse.MergeFrom(e.Data, config.ScatsVersion);
                lock (inaccesibleSitesLock)
                {
                    // replace dictionary
                    inaccesibleSites = siteStatusAckowledgeResponse.InaccesibleSites.ToDictionary(x => x, x => x);

                    // Unknown sites are only logged and are not stored anywhere.
                    if (siteStatusAckowledgeResponse.UnknownSites.Any())
                    {
                        Logger.Warn("Site status acknowledge response - unknown sites: " +
                                    string.Join(",", siteStatusAckowledgeResponse.UnknownSites));
                    }

                    if (inaccesibleSites != null && inaccesibleSites.Any())
                    {
                        Logger.Warn("Site status acknowledge response - inaccessible sites: " +
                                    string.Join(",", inaccesibleSites));
                    }
                }
            }
            else if (SiteStatusDataResponse.IsSiteStatusData(e.Data))
            {
                Logger.Info("Site status data response received");
                Logger.Debug(BitConverter.ToString(e.Data));

                // Unlike the other responses, the data response also receives the whole config
                // through its constructor.
                var siteStatusDataResponse = new SiteStatusDataResponse(config);
                siteStatusDataResponse.MergeFrom(e.Data, config.ScatsVersion);

                // The receive time is captured once, so alarms, diagnostics and signal feedback
                // all carry the time the bytes arrived rather than the time they were processed.
                var receiveDate = e.Received;
                
                // Alarms and diagnostics are built and sent on a pool thread, while signal group
                // measurements are built and published on the current thread.
                Task.Factory.StartNew(() =>
                {
                    var alarmCollection = GetAlarmCollection(siteStatusDataResponse, receiveDate);
                    var diagnosticStatusCollection = GetDiagnosticStatusCollection(siteStatusDataResponse, receiveDate);
                    // Nothing is sent unless there are diagnostics. Diagnostics go out together
                    // with the alarm collection, and the alarms are then sent again on their own
                    // if there are any.
                    if (diagnosticStatusCollection.Any())
                    {
                        siteStatusCommunicator.Send(diagnosticStatusCollection, alarmCollection);
                        if (alarmCollection.Any())
                        {
                            siteStatusCommunicator.Send(alarmCollection);
                        }
                    }
                });

                var measurements = GetSignalGroupsStatusMeasurements(siteStatusDataResponse, receiveDate);

                // Signal group feedback is published to the configured topic only when at least
                // one measurement was built.
                if (measurements.Any())
                {
                    Logger.Info(
                        $"Send collected signal groups status: {e} - {config.MessageBrokerTopicSendSignalFeedback}");
                    // The null-coalescing keeps Logger.Debug from receiving null if serialization
                    // yields nothing.
                    Logger.Debug(JsonConvert.SerializeObject(measurements) ?? "");
                    messageBroker.Send(config.MessageBrokerTopicSendSignalFeedback, measurements);
                }
                
            }
            else if (SiteStatusPhaseChangeResponse.IsSiteStatusPhaseChange(e.Data))
            {
                Logger.Info("Site status phase changed");
                // A phase change is parsed but not forwarded or stored.
                var siteStatusPhaseChangedResponse = new SiteStatusPhaseChangeResponse();
                siteStatusPhaseChangedResponse.MergeFrom(e.Data, config.ScatsVersion);
            }
            else
            {
                // Reached when none of the three recognisers accepts the payload.
                throw new ValidationException(string.Format("Is not a valid site status response: {0}", e.Data));
            }
        }

        private void ProcessSubsystemStatus(ResponseEventArgs e)
        {
            // This response is built directly from the bytes, without MergeFrom or the SCATS
            // version.
            var subsystemStatusResponse = new SubsystemStatusResponse(e.Data);
            // Only the Data subtype is acted on; other subtypes are parsed and dropped.
            if (subsystemStatusResponse.subtype == SubsystemStatusResponse.SubType.Data)
            {
                var subsystem = subsystemStatusResponse.subsystem;
                var subPlan = subsystemStatusResponse.ActiveSubsystemPlan;
                // The active plan is copied to every site mapped to the subsystem. For example, if
                // subsystem 4 maps to sites 101 and 102 and plan 3 is active, both sites'
                // SubsystemPlan becomes 3.
                if (dictSubsystems != null && dictSubsystems.ContainsKey(subsystem))
                {
                    foreach (var site in dictSubsystems[subsystem])
                    {
                        GetSiteStatusMemory(site).SubsystemPlan = subPlan;
                    }
                }
                else if (dictSubsystems == null)
                {
                    // A null map means subsystems were never loaded; this case and an unknown
                    // subsystem are both only logged, with no state change.
                    Logger.Warn("Subsystems not loaded from status map");
                }
                else
                {
                    Logger.Warn($"Subsystem {subsystem} not found in status map");
                }
            }
        }

        /// <summary>
        /// Converts detector counts into measurements. It always logs the count and the measurement
        /// time, but sends to the detector count topic only when the measurements are not empty.
        /// </summary>
        private void ProcessDetectorCount(ResponseEventArgs e)
        {
            var detectorCountResponse = new DetectorCountResponse();
            detectorCountResponse.MergeFrom(e.Data, config.ScatsVersion);

            var measurements = GetDetectorCountsMeasurements(detectorCountResponse);

            Logger.Info($"Send {measurements.Items.Count} detector counts: " +
                        $"measurement time {detectorCountResponse.DateTime.ToString("HH:mm:ss")}," +
                        $" {e} -> topic {config.MessageBrokerTopicSendDetectorCount}");
            if (measurements.Any())
            {
                messageBroker.Send(config.MessageBrokerTopicSendDetectorCount, measurements);
            }
        }

        private void ProcessDateTime(ResponseEventArgs e)
        {
            var dateTimeResponse = new DateTimeResponse();
            dateTimeResponse.MergeFrom(e.Data, config.ScatsVersion);

            // firstTime must be computed before scatsDateTime is assigned below, otherwise it
            // would never be true.
            bool firstTime = !scatsDateTime.HasValue;

            scatsDateTime = dateTimeResponse.DateTimeUtc;

            // Only the first date-time response ever received starts the site status request task;
            // later ones just update the stored SCATS clock.
            if (firstTime)
            {
                StartSendSiteStatusRequestTask();
            }
        }

        private void ProcessError(ResponseEventArgs e)
        {
            var errorResponse = new ErrorResponse();
            errorResponse.MergeFrom(e.Data, config.ScatsVersion);
            // An error is logged only when the rejected request type is a defined MessageType;
            // errors for other type values are parsed and dropped silently.
            if (Enum.IsDefined(typeof(MessageType), errorResponse.InvalidRequestMessageType))
            {
                Logger.Warn(
                    $"Scats error response: Request=\"{errorResponse.InvalidRequestMessageType}\" ErrorCode={errorResponse.ErrorCode}");
            }
        }

        /// <summary>
        /// The watchdog response is parsed and discarded; there is no reply and no state change
        /// here.
        /// </summary>
        private void ProcessWatchDog(ResponseEventArgs e)
        {
            var wdResponse = new WatchDogResponse();
            wdResponse.MergeFrom(e.Data, config.ScatsVersion);
        }

        private void ProcessLicenceValidation(ResponseEventArgs e)
        {
            var validationResponse = new LicenceValidationResponse();
            validationResponse.MergeFrom(e.Data, config.ScatsVersion);

            var responseStatus = validationResponse.ValidationStatus;

            // Both Success and AlreadyConnected count as authenticated.
            if (responseStatus == ValidationStatus.Success
                || responseStatus == ValidationStatus.AlreadyConnected)
            {
                Logger.Info($"Scats validation response: {responseStatus}");
                // Cancelling the token stops the repeated sending of validation requests.
                sendValidationToken.Cancel();
                authenticated = true;
                // authorized is reset, so it stays false until a later user logon response
                // succeeds.
                authorized = false;
                StartRequestTasks();
            }
            else
            {
                // A failed validation clears authenticated and logs both the status name and its
                // numeric code.
                authenticated = false;
                Logger.Warn(
                    $"Scats validation failed: StatusDesc=\"{responseStatus}\", StatusCode= {(int) responseStatus}");
            }
        }

        private void ProcessUserLogon(ResponseEventArgs e)
        {
            var userLogOnResponse = new UserLogOnResponse();
            userLogOnResponse.MergeFrom(e.Data, config.ScatsVersion);
            Logger.Info($"UserLogonResponse {userLogOnResponse.Status}");
            // Only SuccessfulLogon sets authorized; any other status clears it, even if a previous
            // logon had succeeded.
            authorized = userLogOnResponse.Status == UserLogOnresponseStatus.SuccessfulLogon;
        }

        /// <summary>
        /// Fallback for unmapped message types; it only writes the payload as hex at debug level.
        /// </summary>
        private static void LogResponse(ResponseEventArgs e)
        {
            Logger.Debug(BitConverter.ToString(e.Data));
        }
    }
}
