/*
 * Background loops and helpers of the adapter that keep the SCATS link alive and keep the Omnia
 * side aligned with it. A reconnect loop keeps calling ConnectAsync. StartRequestTasks then
 * launches the watchdog, asset alignment, date-time and signal feedback loops, each driven by a
 * token from its holder's GetNew. When the watchdog sees no TCP response within its timeout, it
 * stops the request loops, reports NoInfo for every known site and starts the licence validation
 * loop. Asset alignment rebuilds the subsystem map and can query regions, sites and action lists.
 * It also fetches each region's system file and writes its cycle lengths into PL_controllerPlans.
 * The log helpers append comma-separated lines to files under logPath.
 */
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Messaging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.AssetAgents;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;
using System.Data.SqlClient;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Libs.TcpClient.NetCoreServer;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Query;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    public partial class ScatsAdapter : HostedServiceBase
    {
        /// <summary>
        /// Appends a site's signal group, phase and detector tables to ScatsSites.log as separate
        /// comma-separated sections. A section, header included, is written only when its record
        /// type is present, has the expected record class and holds entries. Any exception, such as
        /// a file access error, is logged and swallowed, so the caller carries on.
        /// </summary>
        private void LogScatsSites(SiteGraphicsResponse siteGraphicsResponse)
        {
            try
            {
                // The true argument opens the file in append mode, so sections for successive
                // sites build up in one file instead of replacing each other.
                using (StreamWriter outputFile = new StreamWriter(logPath + "ScatsSites.log", true))
                {
                    if (siteGraphicsResponse.Data.ContainsKey(SiteGraphicsRecordType.SignalGroup))
                    {
                        // The as cast gives null when another record class is stored under this
                        // key, and the next check treats that like an empty section.
                        var sg = siteGraphicsResponse.Data[SiteGraphicsRecordType.SignalGroup] as SiteGraphicsSignalGroupRecord;
                        if (sg != null && !sg.SignalGroups.IsNullOrEmpty())
                        {
                            outputFile.WriteLine("Site, Signal group, Type, Display, Arm in, Arm out");
                            foreach (var sgrec in sg.SignalGroups)
                            {
                                outputFile.WriteLine(
                                    "{0}, {1}, {2}, {3}, {4}, {5}",
                                    siteGraphicsResponse.SiteId,
                                    sgrec.SignalGroupNumber,
                                    sgrec.Type,
                                    sgrec.DisplayInBox,
                                    sgrec.EntryArmNumber,
                                    sgrec.ExitArmNumber
                                );
                            }
                        }
                    }

                    if (siteGraphicsResponse.Data.ContainsKey(SiteGraphicsRecordType.Phase))
                    {
                        var ph = siteGraphicsResponse.Data[SiteGraphicsRecordType.Phase] as SiteGraphicsPhaseRecord;
                        if (ph != null && !ph.Phases.IsNullOrEmpty())
                        {
                            // The header ends in "Signals..." because each phase row has one
                            // trailing column per associated signal group, so rows differ in
                            // width.
                            outputFile.WriteLine("Site, Phase, Type, Progressive, Signals...");
                            foreach (var phrec in ph.Phases)
                            {
                                // Write instead of WriteLine keeps the row open so the associated
                                // signal groups can be appended. The WriteLine after them ends the
                                // row even when there are none. For example, phase A with groups 1
                                // and 3 gives a row ending in "A, type, progressive, 1, 3".
                                outputFile.Write(
                                    "{0}, {1}, {2}, {3}", siteGraphicsResponse.SiteId, phrec.PhaseName, phrec.PhaseType,
                                    phrec.PhaseProgressive
                                );
                                if (!phrec.SignalGroupsAccociated.IsNullOrEmpty())
                                {
                                    foreach (var sg in phrec.SignalGroupsAccociated)
                                    {
                                        outputFile.Write(", {0}", sg);
                                    }
                                }
                                outputFile.WriteLine();
                            }
                        }
                    }

                    if (siteGraphicsResponse.Data.ContainsKey(SiteGraphicsRecordType.Detector))
                    {
                        var det = siteGraphicsResponse.Data[SiteGraphicsRecordType.Detector] as SiteGraphicsDetectorRecord;
                        if (det != null && !det.Detectors.IsNullOrEmpty())
                        {
                            outputFile.WriteLine("Site, Detector, Arm, Lane, Position");
                            foreach (var detrec in det.Detectors)
                            {
                                outputFile.WriteLine(
                                    "{0}, {1}, {2}, {3}, {4}",
                                    siteGraphicsResponse.SiteId,
                                    detrec.DetectorNumber,
                                    detrec.ArmNumber,
                                    detrec.LaneNumber,
                                    detrec.DetectorPosition
                                );
                            }
                        }
                    }

                    outputFile.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error logging sites to file: " + ex.Message);
            }
        }

        /// <summary>
        /// Appends one line per asset with the action the agents took, so every alignment can be
        /// followed in the assets log.
        /// </summary>
        public static void LogAssets(string action, List<Asset> assets)
        {
            try
            {
                // The static lock stops concurrent calls from opening Assets.log at the same time
                // or interleaving their lines.
                lock (lockLogAssets)
                {
                    using (StreamWriter outputFile = new StreamWriter(logPath + "Assets.log", true))
                    {
                        foreach (var asset in assets)
                        {
                            // Columns are the Clock.Now timestamp, the action text, then each
                            // asset's type, external id, internal id and description. An empty
                            // list opens the file but writes nothing.
                            outputFile.WriteLine(
                                "{0}, {1}, {2}, {3}, {4}, {5}",
                                Clock.Now, action, asset.Type, asset.ExternalId, asset.Id, asset.Description
                            );
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error logging assets to file: " + ex.Message);
            }
        }

        private IAssetAgent GetAgent(AssetType assetType)
        {
            // Resolves the agent keyed by the enum's name, for example "TrafficLightController"
            // for AssetType.TrafficLightController, so registration keys must match enum names
            // exactly.
            return dependencyResolver.Resolve<IAssetAgent>(assetType.ToString());
        }

        /// <summary>
        /// Marks every known site's controller as communication NoInfo with state None, so Omnia
        /// stops showing the last status received before SCATS went silent. Each site id is mapped
        /// to its controller asset through the external id. A site whose asset lookup throws is
        /// logged and skipped without stopping the others.
        /// </summary>
        private void SendControllersNoInfoToOmnia()
        {
            // The emptiness check runs outside the lock and only avoids logging and sending when
            // no site is known. The enumeration below runs under the lock.
            if (!availableSites.Any())
            {
                return;
            }

            Logger.Info("Send diagnostic status \"NoInfo\" for all sites");

            var diagnosticStatusCollection = new DiagnosticStatusCollection
            {
                Items = new List<DiagnosticStatus>()
            };

            // The lock is held across the whole loop and the send, so availableSites cannot change
            // while it is being enumerated.
            lock (availableSitesLock)
            {
                foreach (ushort scatsSiteId in availableSites.Keys)
                {
                    try
                    {
                        string externalId = ScatsUtils.GetSiteExternalId(scatsSiteId);
                        Asset asset = statusMap.Asset.Get(new AssetExternalKey(
                            externalId,
                            config.SystemUid,
                            AssetType.TrafficLightController)
                        );
                        diagnosticStatusCollection.Items.Add(new DiagnosticStatus
                        {
                            AssociatedAsset = asset.Uid,
                            StatusTime = Clock.Now,
                            Parameters = new List<Parameter>
                            {
                                new Parameter(((int) ReportStatusType.CommStatus).ToString(), (int) CommunicationStatus.NoInfo),
                                new Parameter(((int) ReportStatusType.State).ToString(), (int) Status.None)
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(string.Format("Diagnostic status for site \"{0}\" cannot be sent: {1}", scatsSiteId, ex.Message), ex);
                    }
                }

                // Sends only when at least one site produced a status, so a run where every lookup
                // failed sends nothing.
                if (diagnosticStatusCollection.Any())
                {
                    siteStatusCommunicator.Send(diagnosticStatusCollection, null);
                }
            }
        }

        /// <summary>
        /// Starts a background loop that calls ConnectAsync every ReconnectInterval seconds. Only
        /// cancellation of tcpReconnectToken ends it, since nothing in the loop checks whether a
        /// connection already exists.
        /// </summary>
        private void StartTcpConnectTask()
        {
                var token = this.tcpReconnectToken.GetNew();

                Task.Factory.StartNew(() =>
                {
                    while (!token.Token.IsCancellationRequested)
                    {
                        try
                        {
                            // The cast to the concrete NetCoreServer client only serves to read
                            // server and port for the log. If tcpClient is another implementation
                            // the cast throws, and that is handled like a failed connect.
                            var client = (Braroro.Elvovia.TC.Libs.TcpClient.NetCoreServer.TcpClient)this.tcpClient;
                            Logger.Info($"Tcp connecting {client.config.Server}:{client.config.Port}...");
                            this.tcpClient.ConnectAsync();
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn("Tcp connect failed: " + ex?.ToString());
                        }
                        // The sleep sits outside the try, so a throwing attempt still waits a full
                        // interval, given in seconds, before the next one.
                        Thread.Sleep(this.config.ReconnectInterval * 1000);
                    }

                    token.Dispose();
                });
        }

        /// <summary>
        /// taskStarted prevents duplicate loops when this is called again before StopRequestTasks
        /// clears the flag. The final request asks SCATS to start detector count collection once
        /// per start.
        /// </summary>
        private void StartRequestTasks()
        {
            if (this.taskStarted)
            {
                return;
            }

            this.taskStarted = true;

            this.StartCheckScatsIsActiveTask();
            this.StartAssetAlignmentRequestTask();
            this.StartDateTimeRequestTask();
            this.StartSignalFeedbackTask();
            this.SendScatsRequest(new DetectorCountRequest(DetectorCountRequestType.StartCollection));
        }

        private void StopRequestTasks()
        {
            // Clearing taskStarted lets StartRequestTasks run again, and the last SCATS date time
            // is forgotten. The date-time, site status, watchdog and alignment loops end at their
            // next token check, which comes after their current sleep.
            this.taskStarted = false;
            this.scatsDateTime = null;
            this.dateTimeToken.Cancel();
            this.sendingSiteStatusToken.Cancel();
            this.checkScatsIsActiveToken.Cancel();
            this.sendAnagraphicsToken.Cancel();
        }

        /// <summary>
        /// Asks SCATS for its date time every DateTimeRequestInterval seconds. A false return from
        /// SendScatsRequest is only logged, and the loop goes on.
        /// </summary>
        private void StartDateTimeRequestTask()
        {
            var token = this.dateTimeToken.GetNew();

            Task.Factory.StartNew(() =>
            {
                while (!token.Token.IsCancellationRequested)
                {
                    if (!SendScatsRequest(new DateTimeRequest()))
                    {
                        Logger.Warn("Date time request failed");
                    }
                    Thread.Sleep(config.DateTimeRequestInterval * 1000);
                }

                token.Dispose();
            });
        }

        /// <summary>
        /// Sends a site status request for the fast-poll sites once per SignalFeedbackPeriod
        /// seconds. It schedules against a running target tick instead of sleeping a fixed time
        /// after each send, so the time spent sending does not stretch the period.
        /// </summary>
        private void StartSignalFeedbackTask()
        {
            var token = signalFeedbackToken.GetNew();

            Task.Factory.StartNew(() =>
            {
                int tick0 = Environment.TickCount;

                // The request and its data options are built once, outside the loop. Only the site
                // list is rebuilt each round.
                var request = new SiteStatusRequest
                {
                    RequestType = SiteStatusRequestType.StartSendingSiteStatus,
                    RequestSubType = SiteStatusRequestSubType.AddSiteList,
                };

                request.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.SendAllRequestedMessagesImmediately);
                request.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.SendSiteStatus);
                request.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.SendAlarmDetailsWithSiteStatus);
                request.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.SendPlanNumbers);
                request.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.SendSignalGroupDataAndPhaseDemands);
                request.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.SendPhaseData);
                request.DefaultRequestDataOptions.Add(SiteStatusRequestDataOption.SendSubsystemData);

                while (!token.Token.IsCancellationRequested)
                {
                    try
                    {
                        // With an empty fast-poll list nothing is sent, but the timing below still
                        // runs, so the period is kept.
                        if (listSitesFastPoll.Count > 0)
                        {
                            request.Sites.Clear();
                            foreach (ushort id in listSitesFastPoll)
                            {
                                request.Sites.Add(new SiteDataTypes() { SiteId = id });
                            }
                            SendScatsRequest(request);
                        }

                        int tick1 = Environment.TickCount;
                        tick0 += 1000 * config.SignalFeedbackPeriod;
                        // With a 2 s period and tick0 at 10000, the target becomes 12000, and a
                        // send ending at 10300 sleeps 1700 ms. If the round overran (delay <= 0),
                        // or delay exceeds a period because the tick counter jumped, the target is
                        // reset to now, so later rounds do not fire back to back to catch up.
                        int delay = tick0 - tick1;
                        if (delay > 0 && delay <= 1000 * config.SignalFeedbackPeriod)
                        {
                            Thread.Sleep(delay);                          
                        }
                        else
                        {
                            tick0 = tick1;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception skips this round's sleep, so the next round starts at once.
                        Logger.Error("StartSignalFeedbackTask failure: " + ex.Message);
                    }
                }

                token.Dispose();
            });
        }

        /// <summary>
        /// Watchdog that checks every WatchDogTimeoutInSeconds plus 500 ms whether the last TCP
        /// response is older than the timeout. With a 30 s timeout, a last response 31 s ago
        /// triggers it. lastTcpResponseTime must have a value before this loop starts, because
        /// .Value is read without a check.
        /// </summary>
        private void StartCheckScatsIsActiveTask()
        {
            var token = this.checkScatsIsActiveToken.GetNew();

            Task.Factory.StartNew(() =>
            {
                while (!token.IsCancellationRequested)
                {
                    if (Clock.Now.Subtract(lastTcpResponseTime.Value).TotalSeconds > this.config.WatchDogTimeoutInSeconds)
                    {
                        Logger.Warn($"WatchDogTimeoutInSeconds {config.WatchDogTimeoutInSeconds}s expired: SCATS no longer responds");
                        // Order matters here: authentication is cleared and the request loops are
                        // stopped before NoInfo is reported, and only then does validation restart
                        // the session.
                        authenticated = false;
                        this.StopRequestTasks();
                        this.SendControllersNoInfoToOmnia();
                        this.StartSendValidationRequestTask();
                        // StopRequestTasks has already cancelled this loop's own token. The break
                        // just leaves at once instead of sleeping through one more check.
                        break;
                    }
                    Thread.Sleep(config.WatchDogTimeoutInSeconds * 1000 + 500);
                }

                token.Dispose();
            });
        }

        /// <summary>
        /// Resends the licence validation request every ReconnectInterval seconds until
        /// sendValidationToken is cancelled. Each round clears authenticated and resets the parser
        /// buffer, so partial data from the old session cannot mix with the new reply.
        /// </summary>
        private void StartSendValidationRequestTask()
        {
            var token = this.sendValidationToken.GetNew();

            Task.Run(() =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        authenticated = false;
                        tcpMessageParser.ResetBuffer();

                        var request = new LicenceValidationRequest(config.LicenceUsername, config.LicenceKey);
                        // The message encoding depends on the configured ScatsVersion.
                        var message = request.GetRequestMessage(config.ScatsVersion);
                        Logger.Info($"Send scats validation request");
                        tcpClient.SendAsync(message);
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn("Validation request failed", ex);
                    }
                    Thread.Sleep(config.ReconnectInterval * 1000);
                }

                token.Dispose();
            });
        }

        private void SendUserLogonRequest()
        {
            try
            {
                // config.Password holds the form that _security.Decrypt accepts. Decryption and
                // send failures are only logged, and the caller gets no result.
                var decryptPassword = _security.Decrypt(config.Password);
                var request = new UserLogOnRequest(config.UserId, decryptPassword, config.LicenceUsername);
                var message = request.GetRequestMessage(config.ScatsVersion);
                Logger.Info($"Send User Logon Request");
                tcpClient.SendAsync(message);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Every ResendControllerStatusInterval seconds, sends a user logon while not authorized,
        /// then the start site status request. SendAsync does not wait for a reply, so both
        /// requests go out in the same round.
        /// </summary>
        private void StartSendSiteStatusRequestTask()
        {
            var token = this.sendingSiteStatusToken.GetNew();

            Task.Factory.StartNew(() =>
            {
                while (!token.IsCancellationRequested)
                {
                    if (!authorized)
                    {
                        this.SendUserLogonRequest();
                    }

                    this.SendStartSiteStatusRequest(null);
                    Thread.Sleep(this.config.ResendControllerStatusInterval * 1000);
                }

                token.Dispose();
            });
        }

        /// <summary>
        /// For each region name, requests the SCATS system file named after it, for example
        /// "NORTH_sys.lx", and waits for FileResponse.IsReading to clear before parsing the file. A
        /// failure in one region is logged, and the next region is still tried. ReadSysLx has no
        /// catch of its own, so its exceptions also land here.
        /// </summary>
        private void AlignCyclePlans()
        {
            foreach (string regionName in dictRegions.Values)
            {
                try
                {
                    FileRequest request = new FileRequest();
                    request.FileName = regionName + "_sys.lx";
                    request.FileType = FileType.System;
                    SendScatsRequest(request);

                    // Polls once a second for up to 60 s. If the flag is still set after that, the
                    // timeout is logged and parsing of this region is skipped.
                    int maxwait = 60;
                    while (FileResponse.IsReading)
                    {
                        if (maxwait == 0)
                        {
                            Logger.Warn("Timeout reading file " + request.FileName);
                            break;
                        }
                        Thread.Sleep(1000);
                        maxwait--;
                    }

                    if (!FileResponse.IsReading)
                    {
                        ReadSysLx(request.FileName);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message);
                }
            }
        }

        /// <summary>
        /// Parses a system file line by line: INT sets the current site, S# puts that site in a
        /// subsystem, SS selects a subsystem, and FCL lists its cycle lengths. For example, INT
        /// 101, S# 5, INT 102, S# 5, SS 5, FCL 80,100,120 gives sites 101 and 102 three plans each.
        /// Each matched key ends that line's handling with continue.
        /// </summary>
        private void ReadSysLx(string filename)
        {
            try
            {
                using (StreamReader inputFile = new StreamReader(logPath + filename))
                {
                    Dictionary<int, List<int>> dictSubs = new Dictionary<int, List<int>>();

                    string line;
                    int iSite = 0;
                    int iSubs = 0;
                    string sPlans = "";
                    int iLine = 0;
                    while ((line = inputFile.ReadLine()) != null)
                    {
                        iLine++;
                        if (ScatsUtils.ReadParamInt(line, "INT", ref iSite))
                            continue;
                        if (ScatsUtils.ReadParamInt(line, "S#", ref iSubs))
                        {
                            // An S# line with no preceding INT, or with subsystem 0, is only
                            // warned about. Neither value is reset then.
                            if (iSubs > 0 && iSite > 0)
                            {
                                if (!dictSubs.ContainsKey(iSubs))
                                    dictSubs.Add(iSubs, new List<int>());
                                dictSubs[iSubs].Add(iSite);
                                iSite = 0;
                                iSubs = 0;
                            }
                            else
                            {
                                Logger.Warn($"File {filename} at line {iLine} contains invalid subystem {iSubs} site {iSite}");
                            }
                            continue;
                        }
                        if (ScatsUtils.ReadParamInt(line, "SS", ref iSubs))
                            continue;
                        if (ScatsUtils.ReadParamText(line, "FCL", ref sPlans))
                        {
                            string[] sLengths = sPlans.Split(',');
                            // Cycle lengths are applied only when a subsystem is selected and
                            // already has sites, so its S# lines must come before its FCL line.
                            if (sLengths.Length > 0 && iSubs > 0 && dictSubs.ContainsKey(iSubs))
                            {
                                int[] iLengths = new int[sLengths.Length];
                                for (int i = 0; i < sLengths.Length; i++)
                                    int.TryParse(sLengths[i], out iLengths[i]);
                                // The connection is opened on the first valid FCL line only, so a
                                // file without one never touches the database. FillContrCodes then
                                // runs once per opened connection.
                                if (dbOmnia == null)
                                {
                                    // open sql
                                    dbOmnia = new SqlConnection(sOmniaConn);
                                    dbOmnia.Open();
                                    FillContrCodes();
                                }
                                foreach (int iSiteNr in dictSubs[iSubs])
                                {
                                    int idContr;
                                    // A site number with no entry in ContrCodes is used directly
                                    // as the controller id.
                                    if (!ContrCodes.TryGetValue(iSiteNr, out idContr))
                                        idContr = iSiteNr;
                                    SaveCyclePlans(idContr, iLengths);
                                }
                                continue;
                            }
                            else
                                Logger.Warn($"File {filename} at line {iLine} contains invalid subystem {iSubs} cycle lengths ({sPlans})");
                        }
                    }
                    inputFile.Close();
                }
            }
            finally
            {
                // The finally block closes and clears the connection whether parsing finishes or
                // throws, so the next file opens a fresh one and reloads ContrCodes.
                if(dbOmnia != null)
                {
                    // close sql
                    dbOmnia.Close();
                    dbOmnia.Dispose();
                    dbOmnia = null;
                }
            }
        }

        /// <summary>
        /// Writes one PL_controllerPlans row per cycle length, for plans numbered from 1. For
        /// example, lengths [80, 100] for controller 7 give "Plan  1 -  80 s" and "Plan  2 - 100
        /// s". Each plan is upserted by controller, progress id and type, and a failed plan is
        /// logged before the next one is tried.
        /// </summary>
        private void SaveCyclePlans(int idContr, int[] planLengths)
        {
            for (int i = 0; i < planLengths.Length; i++)
            {
                int idPlan = i + 1;
                int idLength = planLengths[i];
                int idType = 10010;  // TypeFixed
                // PadLeft aligns the numbers: 1 becomes " 1" and 80 becomes " 80".
                string sName = "Plan " + idPlan.ToString().PadLeft(2) + " - " + idLength.ToString().PadLeft(3) + " s";
                string sComment = string.Format("Cycle plan {0}", idPlan);
                // The offset is added after the name and comment are built, so text stays 1-based
                // while the stored ProgressID is 21, 22 and so on.
                idPlan += 20;

                // send cycle plan
                string sqlInsert = @"
if exists (select ControllerPlanID from PL_controllerPlans
	where ControllerID = @idContr and ProgressID = @idPlan and ControllerPlanTypeID = @idType)

update PL_controllerPlans set Name = @name, Description = @description, CycleLength = @cycleLength,
	Deleted = 0, LastUpdate = getdate(), Username = 'ScatsAdapter'
	where ControllerID = @idContr and ProgressID = @idPlan and ControllerPlanTypeID = @idType

else
	insert into PL_controllerPlans(ControllerPlanID, ControllerID, ProgressID, 
		ControllerPlanTypeID, Name, Description,
		CycleLength, CreationTime, Username)
		select isnull(max(ControllerPlanID),0)+1, @idContr, @idPlan,
		@idType, @name, @description,
		@cycleLength, getdate(), 'ScatsAdapter' from PL_controllerPlans
";

                try
                {
                    // An existing row is updated and has Deleted set back to 0. Otherwise a row is
                    // inserted with the table's highest ControllerPlanID plus 1, or 1 if the table
                    // is empty.
                    using (SqlCommand command = new SqlCommand(sqlInsert, dbOmnia))
                    {
                        command.Parameters.AddWithValue("@idContr", idContr);
                        command.Parameters.AddWithValue("@idPlan", idPlan);
                        command.Parameters.AddWithValue("@idType", idType);
                        command.Parameters.AddWithValue("@name", sName);
                        command.Parameters.AddWithValue("@description", sComment);
                        command.Parameters.AddWithValue("@cycleLength", idLength);
                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    // The log shows the 1-based plan number, not the stored ProgressID.
                    Logger.Error($"ControllerID {idContr} Cycle plan {i + 1} db exception: {e.Message}");
                }
            }
        }


        /// <summary>
        /// Polls once a second until queryType is back to NoQuery. It returns true at once if no
        /// query is pending. It returns false after maxwait checks that found a query pending, or
        /// on cancellation. With maxwait 2 it gives up after two sleeps, about 2 s.
        /// </summary>
        private bool WaitForQueryResults(int maxwait, CancellationTokenSource token)
        {
            while (queryType != QueryType.NoQuery)
            {
                if (maxwait-- == 0 || token.Token.IsCancellationRequested)
                    return false;
                Thread.Sleep(1000);
            }
            return true;
        }

        /// <summary>
        /// Load controllers part of the subsystem
        /// </summary>
        private void LoadSubsystems()
        {
            try
            {
                // Only the asset's SystemUid is lowercased, so config.SystemUid must already be
                // lowercase to match.
                var controllers = statusMap.Asset
                    .GetAll(AssetType.TrafficLightController.ToString())
                    .Where(x => x.SystemUid.ToLower() == config.SystemUid).ToList();
                var dictSubs = new Dictionary<int, List<int>>();
                foreach (var controller in controllers)
                {
                    int iSite = 0;
                    // A controller is skipped when its code or its SCATS_SUB_SYSTEM parameter is
                    // not an integer, or when either value is 0.
                    if (int.TryParse(controller.Code, out iSite))
                    {
                        int iSubs = 0;
                        if (int.TryParse((string)controller.GetParameter("SCATS_SUB_SYSTEM"), out iSubs))
                        {
                            if (iSite != 0 && iSubs != 0)
                            {
                                if (dictSubs.ContainsKey(iSubs))
                                    dictSubs[iSubs].Add(iSite);
                                else
                                    dictSubs.Add(iSubs, new List<int> { iSite });
                            }
                        }
                    }
                }
                // The map is replaced as a whole only after a full pass. If anything throws, the
                // previous dictSubsystems is kept.
                this.dictSubsystems = dictSubs;
            }
            catch (Exception ex)
            {
                Logger.Warn("from status map: " + ex.Message);
            }
        }

        /// <summary>
        /// The alignment loop rebuilds subsystems every pass. It optionally queries regions, then
        /// sites, and aligns cycle plans and action lists. It then sleeps until the next interval
        /// boundary shifted by ResendControllersAnagraphicOffset.
        /// </summary>
        private void StartAssetAlignmentRequestTask()
        {
            var token = this.sendAnagraphicsToken.GetNew();

            Task.Factory.StartNew(() =>
            {
                while (!token.IsCancellationRequested)
                {
                    // load single systems map (always)
                    LoadSubsystems();

                    if (config.EnableAssetAlignment)
                    {
                        // Load Regions and area
                        QueryRegions();
                        // Each wait allows up to 300 s. Its result is ignored, so the next query
                        // is issued even if the previous one is still pending.
                        WaitForQueryResults(300, token);

                        // Load extra info for each controller
                        if (!token.IsCancellationRequested)
                        {
                            QuerySiteList();
                            WaitForQueryResults(300, token);
                        }
                    }


                    // Align cycle plans
                    if (config.AlignActionLists && !token.IsCancellationRequested)
                    {
                        // Cycle plan alignment depends only on AlignActionLists, not on
                        // EnableAssetAlignment.
                        AlignCyclePlans();

                        if (!token.IsCancellationRequested)
                        {
                            QueryActionLists();
                        }
                        WaitForQueryResults(300, token);
                    }

                    // An interval of 0 or less is replaced with one hour and written back to
                    // config, which also keeps the modulo below from dividing by zero.
                    if (config.ResendControllersAnagraphicInterval <= 0)
                        config.ResendControllersAnagraphicInterval = 60 * 60;

                    DateTime now = DateTime.Now;
                    // Seconds since year 1 minus the offset, taken modulo the interval, give the
                    // time since the last boundary. With interval 3600 and offset 600, at 09:05
                    // this is 3300, so the next alignment is at 09:10.
                    int offset = (int)((now.Ticks / TimeSpan.TicksPerSecond - config.ResendControllersAnagraphicOffset) %
                                       config.ResendControllersAnagraphicInterval);
                    tNextAlign = now.AddSeconds(config.ResendControllersAnagraphicInterval - offset);
                    DateTime tPrevAlign = tNextAlign.AddSeconds(-config.ResendControllersAnagraphicInterval);
                    // Waits in one-second steps until tNextAlign is reached or the token is
                    // cancelled. The tPrevAlign bound also ends the wait if the clock is set back
                    // before the current window.
                    while (tPrevAlign < DateTime.Now && DateTime.Now < tNextAlign && !token.IsCancellationRequested)
                    {
                        Thread.Sleep(1000);
                    }

                    // FirstAlign is cleared after every completed pass, so it stays true only
                    // until the first pass ends.
                    FirstAlign = false;
                }

                token.Dispose();
            });
        }
    }
}
