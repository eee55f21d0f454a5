/*
 * Turns parsed SCATS responses into platform messages. Detector counts become vehicle-volume
 * measurements, and site status packets become signal-group colour measurements, controller-state
 * measurements, diagnostic statuses and alarm start and end events. Each method builds a SCATS
 * external id, looks up the asset in statusMap under config.SystemUid, and skips any entry whose
 * asset or Uid is missing. State is shared across calls. Signal group status needs scatsDateTime
 * to be set first, and _signalGroupDataDictionary holds each site's last accepted packet time. The
 * object GetSiteStatusMemory returns carries cycle lengths and plan values between packets, and
 * activeSitesAlarms holds raised alarms until their flag clears.
 */
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Libs.TcpClient.NetCoreServer;
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    public partial class ScatsAdapter : HostedServiceBase
    {
        /// <summary>
        /// Builds one VehicleVolume measurement for each detector that reported CountReceived and
        /// maps to a known asset. A single bad detector is logged and skipped, so the rest of the
        /// batch is still returned.
        /// </summary>
        private MeasurementCollection GetDetectorCountsMeasurements(DetectorCountResponse response)
        {
            MeasurementCollection result = new MeasurementCollection()
            {
                Items = new List<Measurement>()
            };

            // Read once, so every measurement in this batch shares the same MeasurementTime. The
            // sample's own time comes from the response instead.
            DateTime now = Braroro.Elvovia.TC.Libs.Abstractions.Clock.Now;

            foreach (SiteDetectors site in response.Sites)
            {
                foreach (Detector detector in site.Detectors)
                {
                    try
                    {
                        // The detector's external id combines the site id and detector id, and it
                        // is looked up as a TrafficDetector asset of this system.
                        string detectorExternalId = ScatsUtils.GetDetectorExternalId(site.SiteId, detector.DetectorId);
                        Asset aDetector = statusMap.Asset.Get(new AssetExternalKey(detectorExternalId, config.SystemUid, AssetType.TrafficDetector));
                        // A detector the asset map does not know produces no measurement, only a
                        // debug line.
                        if (aDetector == null || aDetector.Uid == null)
                        {
                            Logger.Debug("Detector counts cannot be sent: asset not found for ExternalId="+detectorExternalId);
                            continue;
                        }

                        // Any other response type for a detector adds nothing to the result.
                        if (detector.ResponseType == DetectorResponceType.CountReceived)
                        {
                            Measurement vehicles = new Measurement
                            {
                                Type = MeasurementType.VehicleVolume,
                                DataType = MeasurementDataType.Numeric,
                                MeasurementTime = now,
                                AssociatedAsset = aDetector.Uid,
                                Samples = new List<Sample>()
                            };
                            // The period depends on the count type. MinuteCounts15 gives 15 * 60 =
                            // 900 s, and every other type gives 5 * 60 = 300 s. The response time
                            // is converted to UTC and passed to RoundToPeriod with that same
                            // period value.
                            Sample vehiclesSample = new Sample
                            {
                                Period = response.CountType == DetectorCountType.MinuteCounts15 ? 15 * 60 : 5 * 60,
                                SampleTime = response.DateTime.ToUniversalTime().RoundToPeriod(response.CountType == DetectorCountType.MinuteCounts15 ? 15 * 60 : 5 * 60),
                                Accuracy = 100,
                                Value = detector.Count,
                                Type = new SampleTypeInfo()
                                {
                                    Type = SampleType.Volume,
                                    Unit = SampleUnitType.Vehicle
                                },
                                Origin = new DataSource(DataSourceType.Protocol, "SCATS")
                            };
                            // Logs the response time as received, not the UTC rounded sample time.
                            Logger.Debug(string.Format("Site {0} det {1} at {2} count {3}", site.SiteId, detector.DetectorId, response.DateTime.ToString(), detector.Count));
                            vehicles.Samples.Add(vehiclesSample);
                            result.Items.Add(vehicles);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only this detector is lost. The loop moves on to the next detector of
                        // the same site.
                        Logger.Warn("Detector counts cannot be sent: " + ex.Message);
                        continue;
                    }
                }
            }

            // May be empty when no site had a matching detector with a received count.
            return result;
        }

        /// <summary>
        /// method to process SG bitmask data
        /// </summary>
        /// <param name="response">the SCATS UTC response object</param>
        /// <param name="receiveDate">the timestamp at which the TC received the response</param>
        /// <returns>collection of measurements</returns>
        private MeasurementCollection GetSignalGroupsStatusMeasurements(SiteStatusDataResponse response, DateTime receiveDate)
        {
            var result = new MeasurementCollection()
            {
                Items = new List<Measurement>()
            };
            // Without a SCATS date time the response timestamp cannot be resolved, so the whole
            // response yields an empty collection.
            if (!scatsDateTime.HasValue)
            {
                Logger.Debug("Signal groups status cannot be sent: SCATS date time not received");
                return result;
            }
            // One timestamp is derived from the response's TimeStamp relative to the stored SCATS
            // date time. It is used for every site in the response, as both MeasurementTime and
            // SampleTime.
            DateTime sgdTimestamp = ScatsUtils.GetResponseTimeFromResponseTimeStamp(response.TimeStamp, scatsDateTime.Value);

            // Besides filtering, the validity check stores this timestamp as the site's last
            // accepted one. A rejected site also loses its phase data in this packet.
            foreach (var sgd in response.SiteStatusDataList)
            {
                // skip data older than the last accepted data for this site
                if (CheckIfSignalGroupDataIsValid(sgd.SiteId, sgdTimestamp))
                {
                    // The controller asset is required for both the signal group part and the
                    // phase part, because it supplies the Uid and the Owner of every sample.
                    string siteExternalId = ScatsUtils.GetSiteExternalId(sgd.SiteId);
                    Asset aController = statusMap.Asset.Get(new AssetExternalKey(siteExternalId, config.SystemUid, AssetType.TrafficLightController));
                    if (aController == null || aController.Uid == null)
                    {
                        // Skips the whole site, including its phase and cycle data.
                        Logger.Debug("Signal groups status cannot be sent: asset not found for controller, ExternalId=" + siteExternalId);
                        continue;
                    }

                    // green &red signals are on separate bitmap - only process the green; corresponding index in the red bitmap is ignored
                    // also we need to treat veh and ped needs separately - there is no simple mapping from SG id
                    if (sgd.SignalGroupGreenBitmask != UInt32.MaxValue)
                    {
                        // Is -1 while bits still map to vehicle groups. Otherwise it holds the
                        // first bit index with no vehicle asset, and bits from there map to
                        // pedestrian groups numbered from 1. Example: a site with 3 vehicle groups
                        // maps bits 0-2 to vehicle groups 1-3. At iSg = 3 the vehicle lookup
                        // fails, so firstPed becomes 3 and pedestrian group 3 + 1 - 3 = 1 is
                        // looked up. Bit 4 then maps to pedestrian group 2.
                        int firstPed = -1;
                        // The green bitmask is 32 bits wide, so at most 32 groups are examined per
                        // site.
                        for (int iSg = 0; iSg < 32; iSg++)
                        {
                            try
                            {
                                string signalGroupExternalId;
                                Asset aSignalGroup = null;
                                if (firstPed == -1)
                                {
                                    // Signal group numbers are 1-based, while bit indexes start at
                                    // 0.
                                    signalGroupExternalId = ScatsUtils.GetSignalGroupExternalId(SignalGroupType.Vehicle, sgd.SiteId, iSg + 1);
                                    aSignalGroup = statusMap.Asset.Get(new AssetExternalKey(signalGroupExternalId, config.SystemUid, AssetType.SignalGroup));
                                    if (aSignalGroup == null)
                                    {
                                        // assume that no more vehicle signal groups exist in this site
                                        firstPed = iSg;
                                    }
                                }
                                if (firstPed != -1)
                                {
                                    // Runs in the same iteration that set firstPed, so the bit
                                    // where vehicle groups ran out is reused as the first
                                    // pedestrian group.
                                    signalGroupExternalId = ScatsUtils.GetSignalGroupExternalId(SignalGroupType.Pedestrian, sgd.SiteId, iSg + 1 - firstPed);
                                    aSignalGroup = statusMap.Asset.Get(new AssetExternalKey(signalGroupExternalId, config.SystemUid, AssetType.SignalGroup));
                                }
                                // no further signal group found: all groups of this site are processed
                                if (aSignalGroup?.Uid == null)
                                {
                                    // A LogSite of -1 logs every site, and any other value logs
                                    // only that site id.
                                    if (config.LogSite == -1 || config.LogSite == sgd.SiteId)
                                    {
                                        // Formats the bitmask in hexadecimal with at least four
                                        // digits.
                                        string greenBitmask = sgd.SignalGroupGreenBitmask.ToString("X4");
                                        Logger.Info(string.Format("Site {0} at {1} signal group bitmask {2} ", sgd.SiteId,
                                            sgdTimestamp.ToString("HH:mm:ss"), greenBitmask)
                                            + string.Format("found {0} veh and {1} peds.", firstPed, iSg - firstPed));
                                    }
                                    // Ends signal group processing for this site only. Its phase
                                    // data below is still handled.
                                    break;
                                }
                                SignalGroupColors sgColor;
                                // Reads the single bit at position iSg. A set bit means Green, and
                                // a clear bit is reported as Unknown rather than red.
                                sgColor = ScatsUtils.BitsToUshort(sgd.SignalGroupGreenBitmask, iSg, 1) == 1 ? SignalGroupColors.Green : SignalGroupColors.Unknown;

                                // Produces one measurement per signal group with one enumerated
                                // colour sample. The sample's Owner is the controller asset's Id
                                // as a string.
                                Measurement casSignalGroupStatus = new Measurement
                                {
                                    Type = MeasurementType.TrafficSignalControllerGroupState,
                                    DataType = MeasurementDataType.Numeric,
                                    MeasurementTime = sgdTimestamp,
                                    AssociatedAsset = aSignalGroup.Uid,
                                    Samples = new List<Sample>()
                                {
                                    new Sample
                                    {
                                        Period = 0,
                                        Origin = new DataSource()
                                        {
                                            Owner = aController.Id.ToString(),
                                            Type = DataSourceType.Protocol
                                        },
                                        SampleTime = sgdTimestamp,
                                        Accuracy = 100,
                                        Value = (int)sgColor,
                                        Type = new SampleTypeInfo()
                                        {
                                            Type = SampleType.SignalGroupColor,
                                            Unit = SampleUnitType.Enumerated
                                        }
                                    }
                                }
                                };
                                result.Items.Add(casSignalGroupStatus);
                            }
                            catch (Exception ex)
                            {
                                // Logs with the site id and the 1-based bit number, then continues
                                // with the next bit.
                                Logger.Warn(string.Format("Signal groups status {0}-{1}: ", siteExternalId, iSg + 1) + ex.Message);
                                continue;
                            }
                        }
                    }

                    // then again, send current from current SGD packet
                    if (sgd.PhaseData != null)
                    {
                        // A failure anywhere in the phase part drops only this site's phase output
                        // and logging.
                        try
                        {
                            // get last cycle lengths: zero values are replaced by the last stored ones
                            SiteStatusMemory status = GetSiteStatusMemory(sgd.SiteId);
                            // A zero cycle length is treated as "not reported". Example: packets
                            // carrying nominal lengths 90 and then 0 both report 90, because the
                            // first stores 90 in the site memory and the second reads it back.
                            if (sgd.NominalCycleLength == 0)
                            {
                                // use last valid nominal length
                                sgd.NominalCycleLength = status.NominalCycleLength;
                            }
                            else
                            {
                                // Writes through to the site memory object, so the next packet
                                // with a zero length can fall back to this value.
                                status.NominalCycleLength = sgd.NominalCycleLength;
                            }

                            // Uses the same fallback rule as the nominal length, kept in a
                            // separate memory field.
                            if (sgd.RequiredCycleLength == 0)
                            {
                                // use last required length
                                sgd.RequiredCycleLength = status.RequiredCycleLength;
                            }
                            else
                            {
                                status.RequiredCycleLength = sgd.RequiredCycleLength;
                            }

                            // Controller state is emitted only near the start of a phase, when
                            // elapsed time is 0 or 1 s. Later packets of the same phase produce no
                            // controller-state measurement.
                            if (sgd.PhaseData.ElapsedPhaseTime <= 1)
                            {
                                // Samples start empty and are added only for the values present,
                                // so this measurement can end up with no samples at all.
                                Measurement tscControllerState = new Measurement
                                {
                                    Type = MeasurementType.TrafficSignalControllerState,
                                    DataType = MeasurementDataType.Numeric,
                                    MeasurementTime = sgdTimestamp,
                                    AssociatedAsset = aController.Uid,
                                    Samples = new List<Sample>()
                                };

                                // a phase
                                if (sgd.PhaseData.CurrentPhase != default(Phase))
                                {
                                    // The phase sample and the time-in-phase sample are added
                                    // together, and only when a phase other than the default is
                                    // reported.
                                    tscControllerState.Samples.Add(new Sample
                                    {
                                        Period = 0,
                                        Origin = new DataSource()
                                        {
                                            Owner = aController.Id.ToString(),
                                            Type = DataSourceType.Manual
                                        },
                                        SampleTime = sgdTimestamp,
                                        Accuracy = 100,
                                        Value = (int)sgd.PhaseData.CurrentPhase,
                                        Type = new SampleTypeInfo()
                                        {
                                            Type = SampleType.CurrentPhase,
                                            Unit = SampleUnitType.Vehicle
                                        }
                                    });

                                    // time in phase
                                    tscControllerState.Samples.Add(new Sample
                                    {
                                        Period = 0,
                                        Origin = new DataSource()
                                        {
                                            Owner = aController.Id.ToString(),
                                            Type = DataSourceType.Manual
                                        },
                                        SampleTime = sgdTimestamp,
                                        Accuracy = 100,
                                        Value = sgd.PhaseData.ElapsedPhaseTime-1,
                                        Type = new SampleTypeInfo()
                                        {
                                            Type = SampleType.TimeInPhase,
                                            Unit = SampleUnitType.Second
                                        }
                                    });
                                }
                                // nominal cycle length
                                if (sgd.NominalCycleLength != 0)
                                {
                                    // cycle length
                                    tscControllerState.Samples.Add(new Sample
                                    {
                                        Period = 0,
                                        Origin = new DataSource()
                                        {
                                            Owner = aController.Id.ToString(),
                                            Type = DataSourceType.Manual
                                        },
                                        SampleTime = sgdTimestamp,
                                        Accuracy = 100,
                                        Value = sgd.NominalCycleLength,
                                        Type = new SampleTypeInfo()
                                        {
                                            Type = SampleType.NominalCycleLength
                                        }
                                    });
                                }
                                // required cycle length
                                if (sgd.RequiredCycleLength != 0)
                                {
                                    // cycle length
                                    tscControllerState.Samples.Add(new Sample
                                    {
                                        Period = 0,
                                        Origin = new DataSource()
                                        {
                                            Owner = aController.Id.ToString(),
                                            Type = DataSourceType.Manual
                                        },
                                        SampleTime = sgdTimestamp,
                                        Accuracy = 100,
                                        Value = sgd.RequiredCycleLength,
                                        Type = new SampleTypeInfo()
                                        {
                                            Type = SampleType.RequiredCycleLength
                                        }
                                    });
                                }
                                // Added even when no sample was attached.
                                result.Items.Add(tscControllerState);
                            }

                            // Logs every packet that carries phase data, whatever its elapsed
                            // time. The cycle lengths shown are the values after the zero
                            // fallback.
                            if (config.LogSite == -1 || config.LogSite == sgd.SiteId)
                                Logger.Info("Source "+sgdTimestamp.ToString("HH:mm:ss")+ 
                                    " Recv "+receiveDate.ToString("HH:mm:ss")+
                                    " Site " + sgd.SiteId.ToString() + " phase " +
                                    sgd.PhaseData.CurrentPhase.ToString()
                                    + " since " + sgd.PhaseData.ElapsedPhaseTime.ToString()
                                    + " s, cycle nominal " + sgd.NominalCycleLength.ToString()
                                    + " required " + sgd.RequiredCycleLength.ToString()
                                    );
                        }
                        catch (Exception ex)
                        {
                            // Moves on to the next site; measurements already added for this
                            // site's signal groups stay in the result.
                            Logger.Warn("PhaseWorkingCounter for site \"" + sgd.SiteId.ToString() + "\" cannot be sent: " + ex.Message);
                            continue;
                        }
                    }
                }
            }

            // Holds signal group measurements and controller-state measurements for all accepted
            // sites in one flat list.
            return result;
        }
        /// <summary>
        /// One diagnostic status per site whose controller is known, with the keys that
        /// DiagnosticStatusParser reads; sections missing from the packet give no parameter.
        /// </summary>
        private DiagnosticStatusCollection GetDiagnosticStatusCollection(SiteStatusDataResponse response, DateTime receiveDate)
        {
            // Each site becomes one entry, and its parameter list grows only with the packet
            // sections that are present.
            var result = new DiagnosticStatusCollection
            {
                Items = new List<DiagnosticStatus>()
            };

            foreach (var ssd in response.SiteStatusDataList)
            {
                // Uses the same controller lookup as signal group status, but it does not depend
                // on the packet timestamp or on the per-site order check.
                string siteExternalId = ScatsUtils.GetSiteExternalId(ssd.SiteId);
                Asset aController = statusMap.Asset.Get(new AssetExternalKey(siteExternalId, config.SystemUid, AssetType.TrafficLightController));
                if (aController == null || aController.Uid == null)
                {
                    Logger.Debug("Diagnostic status cannot be sent: asset not found for controller, ExternalId=" + siteExternalId);
                    continue;
                }

                // SUBSYSTEM_PLAN comes from site memory, so it is sent even when this packet has
                // no status or plan sections.
                SiteStatusMemory memory = GetSiteStatusMemory(ssd.SiteId);
                var parameters = new List<Parameter>
                {
                    new Parameter("SUBSYSTEM_PLAN", memory.SubsystemPlan)
                };
                // A zero requested action list is not sent at all, rather than being sent as zero.
                if (memory.RequestedActionList != 0)
                {
                    // Well-known parameters use the enum's integer value as their key string,
                    // while the others use literal names.
                    parameters.Add(new Parameter(((int)WellKnownDiagnosticParameters.PlanProgressId).ToString(), memory.RequestedActionList));
                }

                if (ssd.SiteStatus != null)
                {
                    // An On lamp status maps to Online and FlashingYellow maps to Flash. Every
                    // other lamp status, including ones not listed, maps to Dark.
                    var status = ssd.SiteStatus.PlannedLampStatus == PlannedLampStatusType.On ? WellKnownTrafficLightControllerStatusType.Online
                        : ssd.SiteStatus.PlannedLampStatus == PlannedLampStatusType.FlashingYellow ? WellKnownTrafficLightControllerStatusType.Flash
                        : WellKnownTrafficLightControllerStatusType.Dark;
                    // A hurry call or police mode wins over the link mode and gives Manual.
                    // FlexiLink or MasterLink gives Linked, and any other stored link mode gives
                    // Isolated.
                    var mode = ssd.SiteStatus.HurryCallOrPoliceMode ? WellKnownTrafficLightControllerOperativeModeType.Manual
                        : ssd.SiteStatus.StoredLinkMode == StoredLinkMode.FlexiLink || ssd.SiteStatus.StoredLinkMode == StoredLinkMode.MasterLink ? WellKnownTrafficLightControllerOperativeModeType.Linked
                        : WellKnownTrafficLightControllerOperativeModeType.Isolated;
                    parameters.Add(new Parameter(((int)WellKnownDiagnosticParameters.Status).ToString(), (int)status));
                    parameters.Add(new Parameter(((int)WellKnownDiagnosticParameters.OperatingMode).ToString(), (int)mode));
                    // The lock flag and dwell are passed on as read from the packet, without
                    // conversion.
                    parameters.Add(new Parameter("LOCK", ssd.SiteStatus.CycleLength_LinkMode_LinkPlan_OffsetPlan_SplitPlan_SubsystemPlanLock));
                    parameters.Add(new Parameter("DWELL", ssd.SiteStatus.Dwell));
                }

                if (ssd.PlanNumbers != null)
                {
                    // Plan numbers are cast to int before being stored as parameter values.
                    parameters.Add(new Parameter(((int)WellKnownDiagnosticParameters.OffsetPlan).ToString(), (int)ssd.PlanNumbers.OffsetPlanNumber));
                    parameters.Add(new Parameter("SPLIT_PLAN_NUMBER", (int)ssd.PlanNumbers.SplitPlanNumber));
                }

                // Uses the receive time, not the packet timestamp that the signal group
                // measurements use.
                result.Items.Add(new DiagnosticStatus
                {
                    AssociatedAsset = aController.Uid,
                    StatusTime = receiveDate,
                    Parameters = parameters
                });
            }

            // Contains one entry per site with a known controller, whether or not its status
            // changed.
            return result;
        }

        /// <summary>
        /// Only the alarms that changed: one raised when its flag comes on, the same one ended when
        /// the flag goes off. The raised alarms are kept in activeSitesAlarms until then.
        /// </summary>
        private AlarmCollection GetAlarmCollection(SiteStatusDataResponse response, DateTime receiveDate)
        {
            // Only alarm transitions detected in this response are returned; unchanged flags add
            // nothing.
            var result = new AlarmCollection
            {
                Items = new List<Alarm>()
            };

            // Sites without a status, alarm details or a flag set are skipped, so their active
            // alarms stay open.
            foreach (var ssd in response.SiteStatusDataList.Where(x => x.SiteStatus?.AlarmDetails?.AlarmFlags != null))
            {
                string siteExternalId = ScatsUtils.GetSiteExternalId(ssd.SiteId);
                Asset aController = statusMap.Asset.Get(new AssetExternalKey(siteExternalId, config.SystemUid, AssetType.TrafficLightController));
                if (aController == null || aController.Uid == null)
                {
                    // An unknown controller is skipped without a log line, unlike the other
                    // methods.
                    continue;
                }

                // The check and the update of activeSitesAlarms happen under one lock, so a raise
                // or end is decided against a consistent view.
                lock (activeSitesAlarmsLock)
                {
                    foreach (var flag in ssd.SiteStatus.AlarmDetails.AlarmFlags)
                    {
                        // The key combines the site and the flag, so the same flag on two sites is
                        // tracked as two alarms.
                        string key = siteExternalId + "-" + flag.Key;
                        // A flag that stays on across packets raises its alarm only once.
                        if (flag.Value && !activeSitesAlarms.ContainsKey(key))
                        {
                            var alarm = new Alarm
                            {
                                ExternalId = siteExternalId,
                                Code = flag.Key.ToString(),
                                Description = flag.Key.GetDescription(),
                                AssociatedAsset = aController.Uid,
                                StartTime = receiveDate
                            };
                            // Keeps the alarm object so the later end event can reuse it.
                            activeSitesAlarms.Add(key, alarm);
                            result.Items.Add(alarm);
                        }
                        else if (!flag.Value && activeSitesAlarms.TryGetValue(key, out Alarm alarm))
                        {
                            // Sets the end time on the same Alarm instance that was sent at the
                            // start, and then sends it again.
                            alarm.EndTime = receiveDate;
                            // Once the key is removed, the next time the flag comes on starts a
                            // new alarm.
                            activeSitesAlarms.Remove(key);
                            result.Items.Add(alarm);
                        }
                    }
                }
            }

            // Holds the started and ended alarms together, told apart by whether EndTime is set.
            return result;
        }

        /// <summary>
        /// check correctness of SignalGroupData
        /// </summary>
        /// <param name="siteID"></param>
        /// <param name="sgdTime"></param>
        /// <returns></returns>
        private bool CheckIfSignalGroupDataIsValid(int siteID, DateTime sgdTime)
        {
            // Accepts a packet unless it is strictly older than the last accepted one for the
            // site. Example: with 10:00:05 stored, 10:00:04 is rejected, while 10:00:05 and later
            // are accepted and stored.
            if (_signalGroupDataDictionary.ContainsKey(siteID))
            {
                if (_signalGroupDataDictionary[siteID] > sgdTime)
                {
                    // The old data is only logged here; the caller skips the site.
                    Logger.Info($"discharged old sgd data for site {siteID} "
                        + $"just received {sgdTime.ToString("s")} "
                        + $"last accepted {_signalGroupDataDictionary[siteID].ToString("s")}");
                    return false;
                }
                else
                {
                    // Records the newer or equal time, so later packets are compared against it.
                    _signalGroupDataDictionary[siteID] = sgdTime;
                }
            }
            else
            {
                // The first packet for a site is always accepted and becomes its baseline.
                _signalGroupDataDictionary.TryAdd(siteID, sgdTime);
            }
            return true;
        }

        /// <summary>
        /// Send emergency notification, throws on SEND only
        /// </summary>
        /// <param name="en">Emergency notification message</param>
        private void NotifyEmergency(EmergencyNotification en)
        {
            // Publishes the notification on the configured emergency topic, and any exception from
            // Send reaches the caller.
            messageBroker.Send(config.MessageBrokerTopicSendEmergencyNotification, en);
        }

    }
}
