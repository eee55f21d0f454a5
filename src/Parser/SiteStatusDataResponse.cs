/*
 * Decodes a site status message into one SiteStatusData record per site. The timestamp word sits
 * at offset 3 and the site records start at offset 5. Parse reads records until the index reaches
 * the message data length. Each record is a site id word and a section-flags byte, followed by up
 * to six optional sections. Each Fill helper decodes one section and returns the index just past
 * it, so the sections must be read in flag-bit order. IsSiteStatusData is the static check that
 * accepts a buffer for this parser.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    using System;
    using System.Collections.Generic;

    using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Config;
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

    /// <summary>
    /// Parser for site status messages whose timestamp is a normal value, as opposed to the
    /// phase-change variant that shares the same message type.
    /// </summary>
    public class SiteStatusDataResponse : ScatsResponse
    {
        public SiteStatusDataResponse(IScatsAdapterConfig config)
        {
            this.config = config;
        }

        /// <summary>
        /// In the code shown, config is only used to read LogSite, which chooses the sites whose
        /// decoded records are logged at Info level.
        /// </summary>
        protected readonly IScatsAdapterConfig config;

        public override MessageType MessageType
        {
            get { return MessageType.SiteStatus; }
        }

        /// <summary>
        /// The word at offset 3. IsSiteStatusData only accepts values from 0 to 3599.
        /// </summary>
        public UInt16 TimeStamp { get; set; }

        public List<SiteStatusData> SiteStatusDataList { get; set; }

        /// <summary>
        /// Walks the records one after another using a single running index. A record's length
        /// depends on its flags byte, so no record can be found without decoding all the records
        /// before it.
        /// </summary>
        protected override void Parse(Byte[] response)
        {
            this.TimeStamp = ScatsUtils.WordBytesToUshort(response, 3);
            // End bound for the record loop. Parsing continues while the running index is below
            // this value.
            Int32 responseLength = ScatsUtils.GetMessageDataLength(response, 0);

            this.SiteStatusDataList = new List<SiteStatusData>();

            Int32 iResponse = 5;
            while (iResponse < responseLength)
            {
                SiteStatusData siteData = new SiteStatusData();

                // The out parameter moves iResponse past the two id bytes, and the flags byte is
                // read next. So a record's sections start three bytes after the record's start.
                siteData.SiteId = ScatsUtils.WordBytesToUshort(response, iResponse, out iResponse);
                Byte flags = response[iResponse++];

                Logger.Debug($"parsing site status data for {siteData.SiteId}, site status flags => {ScatsUtils.ByteToBitString(flags)}");

                // Bits 0 to 5 each mark one optional section. The checks run in ascending bit
                // order because the sections appear in the buffer in that order. For example,
                // flags 0x05 reads the status section and then the phase section, skipping the
                // plan numbers section in between.
                if (ScatsUtils.BitToBool(flags, 0))
                {
                    iResponse = FillStatusData(siteData, response, iResponse);
                }
                if (ScatsUtils.BitToBool(flags, 1))
                {
                    iResponse = FillPlanNumbersSpecialFacilitiesAndLocks(siteData, response, iResponse);
                }
                if (ScatsUtils.BitToBool(flags, 2))
                {
                    iResponse = FillPhaseInfos(siteData, response, iResponse);
                }
                if (ScatsUtils.BitToBool(flags, 3))
                {
                    iResponse = FillFlagsContent(siteData, response, iResponse);
                }
                if (ScatsUtils.BitToBool(flags, 4))
                {
                    iResponse = FillSignalGroupDataAndPhaseDemands(siteData, response, iResponse);
                }
                if (ScatsUtils.BitToBool(flags, 5))
                {
                    iResponse = FillSubsystemEtc(siteData, response, iResponse);
                }

                // A LogSite of -1 logs every site. Any other value logs only the site with that
                // id.
                if (this.config.LogSite == -1 || this.config.LogSite == siteData.SiteId)
                {
                    string phaseLog = "";
                    foreach (var ps in siteData.PhaseStatus)
                    {
                        if (ps.Value == true) { phaseLog += " " + ps.Key.ToString(); }
                    }

                    string alarmLog = "";
                    // SiteStatus exists only when flag bit 0 was set, and AlarmDetails only when
                    // the status word carried bit 0x0100. The null-conditional chain lets records
                    // without these sections still be logged.
                    if (siteData.SiteStatus?.AlarmDetails?.AlarmFlags != null)
                    {
                        foreach (var alarm in siteData.SiteStatus.AlarmDetails.AlarmFlags)
                        {
                            if (alarm.Value == true)
                            {
                                // The first active alarm adds the ", alarms: " prefix and each
                                // later one adds a comma separator, giving for example ", alarms:
                                // A, B".
                                if (alarmLog == "") { alarmLog = ", alarms: "; }
                                else { alarmLog += ", "; }

                                alarmLog += alarm.Key.ToString();
                            }
                        }
                    }

                    Logger.Info($"SiteStatus data for Site {siteData.SiteId}, " +
                        $"PlannedLampStatus {siteData.SiteStatus?.PlannedLampStatus}, flags {flags.ToString("X2")}, " +
                        $"cycle nom {siteData.NominalCycleLength} req {siteData.RequiredCycleLength}, " +
                        $"dwell {siteData.SiteStatus?.Dwell} - {phaseLog}{alarmLog}");
                }

                this.SiteStatusDataList.Add(siteData);
            }
        }

        /// <summary>
        /// Accepts a buffer only if ScatsUtils validates it as a SiteStatus message and its
        /// timestamp word at offset 3 is at most 3599. The phase-change marker 0xFFFE is therefore
        /// rejected here and handled by SiteStatusPhaseChangeResponse instead.
        /// </summary>
        public static Boolean IsSiteStatusData(Byte[] response)
        {
            try
            {
                if (!ScatsUtils.IsValidMessage(response, MessageType.SiteStatus))
                {
                    return false;
                }

                UInt16 timestamp = ScatsUtils.WordBytesToUshort(response, 3);

                if (timestamp < 0 || timestamp > 3599)
                {
                    return false;
                }
            }
            catch
            {
                // Any exception during validation, such as from a buffer too short to hold the
                // timestamp, is treated as "not this message".
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads six bytes: one subsystem-number byte, one congestion byte, then the nominal and
        /// required cycle-length words.
        /// </summary>
        private Int32 FillSubsystemEtc(SiteStatusData siteData, Byte[] response, Int32 iRes)
        {
            siteData.Subsystem = new SiteSubsystemInfos();

            siteData.Subsystem.SubsystemNumber = ScatsUtils.ByteToUshort(response, iRes, out iRes);

            UInt16 congestionByte = ScatsUtils.ByteToUshort(response, iRes, out iRes);
            // The low four bits of the congestion byte hold the index, and bit 4 holds the married
            // flag.
            siteData.Subsystem.CongestionIndex = (CongestionIndex)ScatsUtils.BitsToInt(congestionByte, 0, 4);
            siteData.Subsystem.Married = ScatsUtils.BitToBool(congestionByte, 4);

            siteData.NominalCycleLength = ScatsUtils.WordBytesToUshort(response, iRes, out iRes);
            siteData.RequiredCycleLength = ScatsUtils.WordBytesToUshort(response, iRes, out iRes);

            return iRes;
        }

        /// <summary>
        /// Reads a four-byte green bitmask for the signal groups, then a one-byte demand mask.
        /// </summary>
        private static Int32 FillSignalGroupDataAndPhaseDemands(SiteStatusData siteData, Byte[] response, Int32 iRes)
        {
            siteData.SignalGroupGreenBitmask = ScatsUtils.DoubleWordBytesToUint(response, iRes, out iRes);

            UInt32 flags = ScatsUtils.ByteToUshort(response, iRes, out iRes);
            for (Int32 j = 0; j < 24; j++)
            {
                if (ScatsUtils.BitToBool(flags, j))
                {
                    // Bit j maps to phase 7 - j. For example, bit 0 maps to phase 7 and bit 7 maps
                    // to phase 0.
                    siteData.PhaseDemands.Add((Phase)(7 - j));
                }
            }

            return iRes;
        }

        /// <summary>
        /// Reads a content byte whose bits 0 to 2 each announce an optional 16-bit flag word. After
        /// those words, a z-flags byte is always read.
        /// </summary>
        private static Int32 FillFlagsContent(SiteStatusData siteData, Byte[] response, Int32 iRes)
        {
            siteData.FlagsContent = new SiteFlagsContent();
            UInt16 flags = response[iRes];
            iRes++;
            if (ScatsUtils.BitToBool(flags, 0))
            {
                UInt16 flagsExtra = ScatsUtils.WordBytesToUshort(response, iRes, out iRes);
                for (Int32 i = 0; i < 16; i++)
                {
                    // Bit i is stored under key i + 1. For example, bit 0 becomes key 1 and bit 15
                    // becomes key 16.
                    siteData.FlagsContent.ExtraSpecialFacilityFlags.Add(i + 1, ScatsUtils.BitToBool(flagsExtra, i));
                }
            }
            if (ScatsUtils.BitToBool(flags, 1))
            {
                UInt16 miscFlags = ScatsUtils.WordBytesToUshort(response, iRes, out iRes);
                for (Int32 i = 0; i < 16; i++)
                {
                    siteData.FlagsContent.MiscellaneousStatusFlags.Add(i + 1, ScatsUtils.BitToBool(miscFlags, i));
                }
            }
            if (ScatsUtils.BitToBool(flags, 2))
            {
                UInt16 remoteFlags = ScatsUtils.WordBytesToUshort(response, iRes, out iRes);
                for (Int32 i = 0; i < 16; i++)
                {
                    siteData.FlagsContent.RemoteSpecialFacilityFlags.Add(i + 1, ScatsUtils.BitToBool(remoteFlags, i));
                }
            }

            // This byte is read whether or not any of the optional words were present. Each Zflag
            // enum value is used directly as the bit mask tested against it.
            UInt16 zflags = ScatsUtils.ByteToUshort(response, iRes, out iRes);
            foreach (Zflag zflag in Enum.GetValues(typeof(Zflag)))
            {
                siteData.FlagsContent.ZFlags.Add(zflag, ScatsUtils.BitmaskToBool(zflags, (UInt32)zflag));
            }

            return iRes;
        }

        /// <summary>
        /// Reads three words: the current phase data, the phase times, and the phase status
        /// bitmask.
        /// </summary>
        private Int32 FillPhaseInfos(SiteStatusData siteData, Byte[] response, Int32 iRes)
        {
            UInt16 phaseData = ScatsUtils.WordBytesToUshort(response, iRes, out iRes);
            siteData.PhaseData = new SitePhaseData();
            // Bits 0 to 9 hold the elapsed time, bits 10 to 12 the interval, and bits 13 to 15 the
            // phase. For example, 0x6005 gives elapsed time 5, interval 0 and phase 3.
            siteData.PhaseData.ElapsedPhaseTime = ScatsUtils.BitsToUshort(phaseData, 0, 10);
            siteData.PhaseData.CurrentPhaseInterval = (PhaseInterval)ScatsUtils.BitsToInt(phaseData, 10, 3);
            siteData.PhaseData.CurrentPhase = (Phase)ScatsUtils.BitsToInt(phaseData, 13, 3);

            UInt16 phaseTimes = ScatsUtils.WordBytesToUshort(response, iRes, out iRes);
            siteData.PhaseTimes = new SitePhaseTimes();
            // Bits 0 to 9 hold the remaining time and bits 13 to 15 the next phase. Bits 10 to 12
            // of this word are not read.
            siteData.PhaseTimes.RemainingPhaseTime = ScatsUtils.BitsToInt(phaseTimes, 0, 10);
            siteData.PhaseTimes.NextPhase = (Phase)ScatsUtils.BitsToInt(phaseTimes, 13, 3);

            UInt16 phases = ScatsUtils.WordBytesToUshort(response, iRes, out iRes);

            siteData.PhaseStatus = new Dictionary<PhaseStatus, Boolean>();

            // Each PhaseStatus enum value is used as a bit mask against the word, so the
            // dictionary gets one entry per enum member.
            foreach (PhaseStatus phase in Enum.GetValues(typeof(PhaseStatus)))
            {
                siteData.PhaseStatus.Add(phase, ScatsUtils.BitmaskToBool(phases, (UInt32)phase));
            }

            return iRes;
        }

        /// <summary>
        /// Decodes the status word. When that word has bit 0x0100 set, it also reads a 32-bit alarm
        /// word, plus a 32-bit detector alarm word if the DA alarm is active.
        /// </summary>
        private static Int32 FillStatusData(SiteStatusData siteData, Byte[] response, Int32 iRes)
        {
            siteData.SiteStatus = new SiteStatus();
            UInt16 status = ScatsUtils.WordBytesToUshort(response, iRes, out iRes);
            // Bits 0 to 7 are single flags. Bits 11 to 12 hold the planned lamp status, bit 13 the
            // congested flag, and bits 14 to 15 the stored link mode.
            siteData.SiteStatus.SiOrDaAlarm = ScatsUtils.BitmaskToBool(status, 0x0001);
            siteData.SiteStatus.FyOrBoAlarm = ScatsUtils.BitmaskToBool(status, 0x0002);
            siteData.SiteStatus.WarningAlarm = ScatsUtils.BitmaskToBool(status, 0x0004);
            siteData.SiteStatus.MajorAlarm = ScatsUtils.BitmaskToBool(status, 0x0008);
            siteData.SiteStatus.HurryCallOrPoliceMode = ScatsUtils.BitmaskToBool(status, 0x0010);
            siteData.SiteStatus.Fallback = ScatsUtils.BitmaskToBool(status, 0x0020);
            siteData.SiteStatus.CycleLength_LinkMode_LinkPlan_OffsetPlan_SplitPlan_SubsystemPlanLock = ScatsUtils.BitmaskToBool(status, 0x0040);
            siteData.SiteStatus.Dwell = ScatsUtils.BitmaskToBool(status, 0x0080);
            siteData.SiteStatus.PlannedLampStatus = (PlannedLampStatusType)ScatsUtils.BitsToUshort(status, 11, 2);
            siteData.SiteStatus.Congested = ScatsUtils.BitmaskToBool(status, 0x2000);
            siteData.SiteStatus.StoredLinkMode = (StoredLinkMode)ScatsUtils.BitsToUshort(status, 14, 2);

            // Bit 0x0100 does not describe the site itself. It only says whether the alarm word
            // follows, so a record without it is four bytes shorter.
            if (ScatsUtils.BitmaskToBool(status, 0x0100))
            {
                UInt32 alarmBits = ScatsUtils.DoubleWordBytesToUint(response, iRes, out iRes);
                Logger.Debug($"parsing site alarms for {siteData.SiteId}, site alarms flags => {ScatsUtils.IntegerToBitString(alarmBits)}");
                siteData.SiteStatus.AlarmDetails = new SiteAlarmDetails();
                Boolean hasAlarmForDetector = false;
                // Every AlarmType member gets an entry, true or false, with the enum value used as
                // its bit mask.
                foreach (AlarmType alarmType in (AlarmType[])Enum.GetValues(typeof(AlarmType)))
                {
                    Boolean alarm = ScatsUtils.BitmaskToBool(alarmBits, (UInt32)alarmType);
                    siteData.SiteStatus.AlarmDetails.AlarmFlags.Add(alarmType, alarm);
                    if (alarmType == AlarmType.DA && alarm)
                    {
                        hasAlarmForDetector = true;
                    }
                }

                // The detector word is present only when the DA alarm bit is set. Reading it in
                // any other case would throw off every later offset in the record.
                if (hasAlarmForDetector)
                {
                    UInt32 detectorAlarmBits = ScatsUtils.DoubleWordBytesToUint(response, iRes, out iRes);
                    Logger.Debug($"parsing detector alarms for {siteData.SiteId}, detector alarms flags => {ScatsUtils.IntegerToBitString(detectorAlarmBits)}");
                    siteData.SiteStatus.AlarmDetails.DetectorAlarmsDetails = new DetectorAlarms();
                    Int32 j = 0;
                    // Bits 0 to 23 are vehicle detectors numbered 1 to 24. j is declared outside
                    // the loop so the push-button loop below can continue from bit 24.
                    for (; j < 24; j++)
                    {
                        Int32 detectorBitmask = 1 << j;
                        if (ScatsUtils.BitmaskToBool(detectorAlarmBits, (UInt32)detectorBitmask))
                        {
                            UInt16 detectorNumber = (UInt16)(j + 1);
                            siteData.SiteStatus.AlarmDetails.DetectorAlarmsDetails.AlarmsForVehicleDetectors.Add(detectorNumber);
                        }
                    }

                    // Bits 24 to 31 are push buttons numbered 1 to 8. For example, bit 25 sets
                    // push button 2.
                    for (Int32 i = 0; i < 8; i++)
                    {
                        Int32 pushButtonBitmask = 1 << j;
                        if (ScatsUtils.BitmaskToBool(detectorAlarmBits, (UInt32)pushButtonBitmask))
                        {
                            UInt16 pushButtonNumber = (UInt16)(i + 1);
                            siteData.SiteStatus.AlarmDetails.DetectorAlarmsDetails.AlarmsForPushButtons.Add(pushButtonNumber);
                        }

                        j++;
                    }
                }
            }

            return iRes;
        }

        /// <summary>
        /// Reads three single bytes: plan numbers, special facilities, and locks.
        /// </summary>
        private static Int32 FillPlanNumbersSpecialFacilitiesAndLocks(SiteStatusData siteData, Byte[] response, Int32 iRes)
        {
            Byte planNumbers = response[iRes++];
            siteData.PlanNumbers = new SitePlanNumbers();
            // Bits 0 to 4 hold the split plan (0 to 31), and bits 5 to 7 hold the offset plan (0
            // to 7).
            siteData.PlanNumbers.SplitPlanNumber = ScatsUtils.BitsToUshort(planNumbers, 0, 5);
            siteData.PlanNumbers.OffsetPlanNumber = ScatsUtils.BitsToUshort(planNumbers, 5, 3);

            Logger.Debug($"site status Plan Numbers data for SiteID = {siteData.SiteId} flags: {ScatsUtils.ByteToBitString(planNumbers)}");

            Byte specialFacilities = response[iRes++];
            siteData.SpecialFacilities = new SiteSpecialFacilities();
            // Bits 0 to 3 are the Y+, Y-, Z+ and Z- flags, and the controller mode is taken from
            // bit 5 upward.
            siteData.SpecialFacilities.Yplus = ScatsUtils.BitsToUshort(specialFacilities, 0, 1);
            siteData.SpecialFacilities.Yminus = ScatsUtils.BitsToUshort(specialFacilities, 1, 1);
            siteData.SpecialFacilities.Zplus = ScatsUtils.BitsToUshort(specialFacilities, 2, 1);
            siteData.SpecialFacilities.Zminus = ScatsUtils.BitsToUshort(specialFacilities, 3, 1);
            siteData.SpecialFacilities.ControllerMode = (ControllerMode)ScatsUtils.BitsToUshort(specialFacilities, 5, 7);

            Byte locks = response[iRes++];
            siteData.Locks = new SiteLocks();
            // Only bits 0, 1 and 7 of the locks byte are decoded.
            siteData.Locks.Split = ScatsUtils.BitToBool(locks, 0);
            siteData.Locks.Offset = ScatsUtils.BitToBool(locks, 1);
            siteData.Locks.Subsystem = ScatsUtils.BitToBool(locks, 7);
            siteData.SpecialFacilities.bAssigned = true; // special facility bits are assigned in this message
            Logger.Debug($"site status locks data for SiteID = {siteData.SiteId} flags: {ScatsUtils.ByteToBitString(locks)}");

            return iRes;
        }
    }
}
