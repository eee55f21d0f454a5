/*
 * Turns incoming Command objects into SCATS request models for action lists, locks and trims,
 * incident plans and dwells. Apart from incident plans, each conversion first resolves the
 * command's associated asset through GetAsset. That asset must be a traffic light controller found
 * in the status map. The conversion then takes the site number from the asset's external id and
 * fills the request from the command parameters. Every refusal or exception is logged and becomes
 * a null result, so callers only need a null check. Sequence and session numbers come from byte
 * counters, advanced once per request that gets past the early checks.
 */
using System;
using System.Linq;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools
{
    public class CommandMessageParser : ICommandMessageParser
    {
        private readonly IStatusMap statusMap;
        private readonly IScatsAdapterConfig config;
        /// <summary>
        /// Byte counter stamped on each locks-and-trims request. It is advanced inside the object
        /// initializer, so a request that later fails during parameter parsing still uses up a
        /// number.
        /// </summary>
        private byte locksAndTrimsSequenceNumber = 0;
        /// <summary>
        /// Session counter for incident plan requests. It is advanced once the command is known to
        /// carry parameters, before those parameters are parsed.
        /// </summary>
        private byte incidentPlanSessionNumber = 0;

        public CommandMessageParser(IStatusMap statusMap, IScatsAdapterConfig config)
        {
            // Both dependencies are required; a null one throws at construction instead of failing
            // on the first command.
            this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
        }

        /// <summary>
        /// Returns a site action-list request. It returns null when the asset check fails, when the
        /// command is marked inactive, when the first requested action equals the list already
        /// requested for the site, or when any step throws.
        /// </summary>
        public ActionListRequest ToActionListRequest(Command command)
        {
            ushort? siteId = null;
            try
            {
                Asset siteAsset = this.GetAsset(command, AssetType.TrafficLightController);
                if (siteAsset == null)
                {
                    return null;
                }
                ActionListRequest actionListRequest = new ActionListRequest()
                {
                    RequestType = ActionListRequestType.Site
                };
                // siteId is stored in the outer variable before use so the catch block can name
                // the site once it is known. The parse throws when the external id, with "site-"
                // removed, is not a number.
                siteId = ScatsUtils.GetSiteIdFromExternalId(siteAsset.ExternalId);
                actionListRequest.SiteId = siteId.Value;
                if (command.Parameters == null)
                {
                    Logger.Warn($"Action List command for site \"{actionListRequest.SiteId}\" refused: no parameters");
                    return null;
                }

                // Only an exact "ACTIVE" key counts, and when its first value is false the command
                // is dropped without a log entry. A value that is not a boxed bool makes the cast
                // throw, and the catch turns that into null.
                var active = command.Parameters.Where(x => x.Key == "ACTIVE").Select(x => (bool)x.Value);
                if (active.Any() && !active.First())
                {
                    return null;
                }

                // Unlike ACTIVE, the ACTION key is matched case-insensitively. Each value is cast
                // to int, then narrowed to ushort, and added in parameter order.
                var actions = command.Parameters.Where(x => x.Key.ToUpper() == "ACTION").Select(x => (int)x.Value);
                foreach (var action in actions)
                {
                    actionListRequest.ActionListNumber.Add((ushort)action);
                }

                // Only the first action number is compared with the list recorded in the site's
                // status memory, so a repeated command is not sent twice. With no ACTION parameter
                // the index access throws and the catch returns null.
                if (ScatsAdapter.GetSiteStatusMemory(siteId.Value).RequestedActionList == actionListRequest.ActionListNumber[0])
                {
                    Logger.Info($"Action list command {string.Join (",", actions)} for site {actionListRequest.SiteId} already sent");
                    return null;
                }

                Logger.Info($"Action list command {string.Join (",", actions)} for site {actionListRequest.SiteId}");

                return actionListRequest;
            }
            catch (Exception e)
            {
                Logger.Warn($"Parse command to Action List request for{(siteId != null ? $" site \"{siteId}\"" : "")} failed: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Builds a locks-and-trims request whose section lock durations come from the command's
        /// stop time. Any section left with a zero duration is turned into a removal of that lock.
        /// </summary>
        public LocksAndTrimsRequest ToLocksAndTrimsRequest(Command command)
        {
            ushort? siteId = null;
            try
            {
                var siteAsset = this.GetAsset(command, AssetType.TrafficLightController);
                if (siteAsset == null)
                {
                    return null;
                }
                siteId = ScatsUtils.GetSiteIdFromExternalId(siteAsset.ExternalId);
                LocksAndTrimsRequest locksAndTrimsRequest = new LocksAndTrimsRequest()
                {
                    SiteId = siteId.Value,
                    UserId = this.config.UserId, 
                    Active = true,
                    SequenceNumber = this.locksAndTrimsSequenceNumber++
                };
                locksAndTrimsRequest.SetParameters(ParametersParser.Parse<CommandParameter.LocksAndTrimsType>(command));

                // If Active is false after SetParameters, duration stays 0 and every section
                // present below is turned into a removal.
                int duration = 0;
                if (locksAndTrimsRequest.Active)
                {
                    if (command.StopTime == null)
                    {
                        // No stop time means an open-ended lock, marked by the maximum ushort
                        // value 65535.
                        duration = ushort.MaxValue;
                    }
                    else
                    {
                        // Whole minutes until the stop time, truncated toward zero, plus one. A
                        // stop time 10.5 minutes ahead gives 10 + 1 = 11, and 30 seconds past
                        // gives 0 + 1 = 1. Five minutes past gives -4, which is clamped to 0
                        // below. A stop time more than 65535 minutes away is clamped to 65535 and
                        // so is treated like no stop time.
                        duration = (int)(command.StopTime.Value - DateTime.UtcNow).TotalMinutes + 1;
                        if (duration < 0)
                        {
                            duration = 0;
                        }

                        if (duration > ushort.MaxValue)
                        {
                            duration = ushort.MaxValue;
                        }
                    }
                }

                if (locksAndTrimsRequest.CycleLength != null)
                {
                    // The computed duration replaces the section's own duration, except when it is
                    // the open-ended 65535 and the parameters already gave a nonzero value, which
                    // is then kept. With no stop time and a parsed duration of 20, the section
                    // keeps 20; a stop time 11 minutes ahead writes 11.
                    if (duration != ushort.MaxValue || locksAndTrimsRequest.CycleLength.CycleLengthLockDuration == 0)
                    {
                        locksAndTrimsRequest.CycleLength.CycleLengthLockDuration = duration;
                    }

                    // A zero duration turns the cycle-length section into a release by zeroing its
                    // plan and its cycle length.
                    if (locksAndTrimsRequest.CycleLength.CycleLengthLockDuration == 0)
                    {
                        locksAndTrimsRequest.CycleLength.CycleLengthPlan = 0;
                        locksAndTrimsRequest.CycleLength.CycleLengthInSeconds = 0;
                    }
                }

                if (locksAndTrimsRequest.SubsystemPlan != null)
                {
                    // Same duration rule as the cycle-length section; a zero result makes this a
                    // subsystem plan lock removal.
                    if (duration != ushort.MaxValue || locksAndTrimsRequest.SubsystemPlan.SubsystemPlanLockDuration == 0)
                    {
                        locksAndTrimsRequest.SubsystemPlan.SubsystemPlanLockDuration = duration;
                    }

                    if (locksAndTrimsRequest.SubsystemPlan.SubsystemPlanLockDuration == 0)
                    {
                        locksAndTrimsRequest.SubsystemPlan.ActionType = SubsystemPlanActionType.RemoveSubsystemPlanLock;
                    }
                }

                if (locksAndTrimsRequest.LinkPlan != null)
                {
                    // Same duration rule; a zero result removes the link plan lock.
                    if (duration != ushort.MaxValue || locksAndTrimsRequest.LinkPlan.LinkPlanLockDuration == 0)
                    {
                        locksAndTrimsRequest.LinkPlan.LinkPlanLockDuration = duration;
                    }

                    if (locksAndTrimsRequest.LinkPlan.LinkPlanLockDuration == 0)
                    {
                        locksAndTrimsRequest.LinkPlan.ActionType = LinkPlanActionType.RemoveLinkPlanLock;
                    }
                }

                if (locksAndTrimsRequest.MarriageDivorce != null)
                {
                    // Same duration rule; a zero result selects REMOVE for the marriage/divorce
                    // section.
                    if (duration != ushort.MaxValue || locksAndTrimsRequest.MarriageDivorce.MarriageDivorceLockDuration == 0)
                    {
                        locksAndTrimsRequest.MarriageDivorce.MarriageDivorceLockDuration = duration;
                    }

                    if (locksAndTrimsRequest.MarriageDivorce.MarriageDivorceLockDuration == 0)
                    {
                        locksAndTrimsRequest.MarriageDivorce.MarriageDivorceSelection = MarriageDivorceSelectionType.REMOVE;
                    }
                }

                return locksAndTrimsRequest;
            }
            catch (Exception e)
            {
                // siteId is blank in this message if the failure came before the site number was
                // parsed.
                Logger.Warn($"Parse command to LocksAndTrimsRequest for site {siteId} failed: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Builds an incident plan request straight from the command parameters. No asset is looked
        /// up, so no site or asset-type check applies.
        /// </summary>
        public IncidentPlanRequest ToIncidentPlanRequest(Command command)
        {
            try
            {
                if (command.Parameters == null)
                {
                    Logger.Warn("Command refused: no parameter found");
                    return null;
                }

                IncidentPlanRequest incidentPlanRequest = new IncidentPlanRequest()
                {
                    UserId = config.UserId, 
                    Session = this.incidentPlanSessionNumber++
                };
                incidentPlanRequest.SetParameters(ParametersParser.Parse<CommandParameter.IncidentPlanType>(command));
                // Without a stop time, DurationInMinutes is not set here and keeps whatever
                // SetParameters or the default gave it. With one, the same rounding as for locks
                // and trims applies: truncated minutes plus one, clamped to 0..65535. For example,
                // 2.9 minutes ahead gives 3.
                if (command.StopTime != null)
                {
                    int duration = (int)(command.StopTime.Value - DateTime.UtcNow).TotalMinutes + 1;
                    if (duration < 0)
                    {
                        duration = 0;
                    }
                    else if (duration > ushort.MaxValue)
                    {
                        duration = ushort.MaxValue;
                    }
                    incidentPlanRequest.DurationInMinutes = (ushort)duration;
                }
                return incidentPlanRequest;
            }
            catch (Exception e)
            {
                Logger.Warn($"Parse command to {nameof(IncidentPlanRequest)} failed (session number {this.incidentPlanSessionNumber}): {e.Message}", e);
                return null;
            }
        }

        /// <summary>
        /// Static and public, so every CommandMessageParser instance shares this dwell sequence
        /// counter, and other code can read or reset it.
        /// </summary>
        public static byte dwellSequenceNumber = 0;

        public DwellRequest ToDwellRequest(Command command)
        {
            try
            {
                var siteAsset = this.GetAsset(command, AssetType.TrafficLightController);
                if (siteAsset == null)
                {
                    return null;
                }

                // Initializer assignments run in order, so a failed site id parse throws before
                // the sequence number is taken. The counter is therefore only advanced for
                // requests whose site resolved.
                DwellRequest dwellRequest = new DwellRequest()
                {
                    SiteId = ScatsUtils.GetSiteIdFromExternalId(siteAsset.ExternalId),
                    UserId = config.UserId,
                    SequenceNumber = dwellSequenceNumber++
                };
                dwellRequest.SetParameters(ParametersParser.Parse<CommandParameter.DwellType>(command));
                return dwellRequest;
            }
            catch (Exception e)
            {
                Logger.Warn($"Parse command to DwellRequest failed (session number {incidentPlanSessionNumber}): {e.Message}", e);
                return null;
            }
        }

        /// <summary>
        /// Resolves the command's target asset and checks its type; each failing check logs a
        /// warning and returns null.
        /// </summary>
        private Asset GetAsset(Command command, AssetType type)
        {
            if (command.AssociatedAsset == null)
            {
                Logger.Warn("Invalid command: asset not valid");
                return null;
            }
            // Because of this check, every caller of GetAsset also requires the command to carry
            // parameters, before its own checks run.
            if (command.Parameters == null)
            {
                Logger.Warn($"Invalid command for \"{command.AssociatedAsset}\": not parameters found");
                return null;
            }
            // The lookup uses the lowercased form of the command's asset id, whatever casing the
            // command used.
            Asset asset = this.statusMap.Asset.Get(command.AssociatedAsset.ToLower());
            if (asset == null)
            {
                Logger.Warn($"Invalid command: asset not found for uid={command.AssociatedAsset}");
                return null;
            }
            if (asset.Type != type)
            {
                Logger.Warn($"Invalid command: asset\"{command.AssociatedAsset}\" is not {type} its {asset.Type}");
                return null;
            }
            return asset;
        }
    }
}
