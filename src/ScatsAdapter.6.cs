namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;

    using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
    using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
    using Braroro.Elvovia.TC.Libs.Abstractions.TcpClient;
    using Braroro.Elvovia.TC.Libs.DataModels;
    using Braroro.Elvovia.TC.Libs.Messaging;
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.ControlData;
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

    public partial class ScatsAdapter : HostedServiceBase
    {
        public static bool FirstAlign = true;

        public static string logPath = "Log\\";
        /// <summary>
        /// Per-site plan description. stageStarts has seven slots, one per StartA..StartG column,
        /// and -1 marks a stage not present in the plan.
        /// </summary>
        private class PlanDescr
        {
            public int siteId;
            public int perc;
            public int cl;
            public List<int> stageOrder = new List<int>();
            public List<int> stagePerc = new List<int>();
            public int[] stageStarts = new int[] { -1, -1, -1, -1, -1, -1, -1 };

            public PlanDescr()
            { }
        };
        /// <summary>
        /// Builds stage start seconds from cumulative stage percentages and inserts one row.
        /// Returns false only when the percentages do not close to 100; a database failure is
        /// logged and still returns true.
        /// </summary>
        bool InsertPlanDescr(PlanDescr pd, int progrId)
        {
            string cmd = String.Format("insert into PL_ScatsPlanDescr (ControllerId, PlanProgressId, StartA, StartB, StartC, StartD, StartE, StartF, StartG) values ({0}, {1}",
                                pd.siteId, progrId);
            try
            {
                int cl = 0;
                for (int i = 0; i < pd.stageOrder.Count; i++)
                {
                    // Start is the cumulative percentage of the cycle length, rounded to the
                    // nearest unit. With a cycle of 90 and 35% already used, the start is
                    // (35*90+50)/100 = 32.
                    pd.stageStarts[pd.stageOrder[i]] = (cl * pd.cl + 50) / 100;
                    // A zero percentage marks the stage that takes the remainder. It gets 100
                    // minus the total so far, and the total is forced to 100 so the check below
                    // passes.
                    if (pd.stagePerc[i] == 0)
                    {
                        pd.stagePerc[i] = 100 - pd.perc;
                        pd.perc = 100;
                    }
                    cl += pd.stagePerc[i];
                }
                // Without a zero-percentage stage, perc must already equal 100 or the row is not
                // written.
                if (pd.perc != 100)
                    return false;
                // The column list is fixed at seven starts, so every slot, filled or not, must
                // emit a value to keep the value count matching the column count.
                for (int i = 0; i < pd.stageStarts.Length; i++)
                {
                    if (pd.stageStarts[i] == -1)
                        cmd += ", NULL";
                    else
                        cmd += ", " + pd.stageStarts[i];
                }
                cmd += ")";
                using (var command = new SqlCommand(cmd, this.dbOmnia))
                    command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Logger.Error("Insert Plan Description failed: " + ex.Message);
                Logger.Info(cmd);
            }
            return true;
        }
        private void EnableCommands()
        {
            // The three action list commands are consecutive ids starting at the id of
            // 'ScatsRunActionList$1' (111 if that name is absent). Plan types 10000..10002 map
            // onto them by offset. All three rights are first disabled, then re-enabled or created
            // per controller with a non-deleted plan of that type. New RightIds continue from the
            // current maximum.
            string cmd = @"
declare @FirstCmdId int = 111
select @FirstCmdId = CommandID from UC_Commands where name = 'ScatsRunActionList$1'

update UC_ControllerRights set Enabled = 0 where CommandID between @FirstCmdId and @FirstCmdId+2

select ControllerId, ControllerPlanTypeID-10000 + @FirstCmdId as CommandId into #TempCommands
from PL_ControllerPlans where deleted = 0 and ControllerPlanTypeID between 10000 and 10002
group by ControllerId, ControllerPlanTypeID

declare @ContrId int
declare @CmdId int
declare @RightId int

select @RightId = isnull(max(RightId), 0) from UC_ControllerRights

WHILE EXISTS(SELECT top 1 1 FROM #TempCommands)
	begin
   	select top 1 @ContrId = ControllerID, @CmdId = CommandId from #TempCommands

	--print 'contr ' + cast(@ContrId as varchar) + ' cmd ' + cast(@CmdId as varchar)

	if exists(select 1 from UC_ControllerRights where ControllerID = @ContrId and CommandID = @CmdId)
		begin
		update UC_ControllerRights set[Enabled] = 1 where ControllerID = @ContrId and CommandID = @CmdId
		end
	else
		begin
		set @RightId = @RightId + 1
		insert into UC_ControllerRights(RightID, ControllerID, CommandID,[Enabled]) values(@RightId, @ContrId, @CmdId, 1)
		end

	delete from #TempCommands where ControllerID=@ContrId and CommandId=@CmdId
	end

drop table #TempCommands
";

            try
            {
                using (var command = new SqlCommand(cmd, this.dbOmnia))
                    command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Logger.Error("Enable action list command failed: " + ex.Message);
                Logger.Info(cmd);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Base disposal runs first, then event handlers are detached before the client is
            // closed so no callback reaches a half-disposed adapter.
            base.Dispose(disposing);

            if (disposing)
            {
                if (this.messageBroker != null)
                {
                    this.messageBroker.MessageReceived -= this.MessageBrokerMessageReceived;
                }

                if (this.tcpClient != null)
                {
                    this.tcpClient.Connected -= this.TcpConnected;
                    this.tcpClient.Disconnected -= this.TcpDisconnected;
                    this.tcpClient.SocketError -= this.TcpSocketError;
                    this.tcpClient.MessageReceived -= this.TcpMessageReceived;

                    // The disconnect is started but not awaited before Dispose.
                    this.tcpClient.DisconnectAsync();
                    this.tcpClient.Dispose();
                }
            }
        }

        #region Containers

        static object lockLogAssets = new object();
        static Dictionary<int, DataModel.SiteStatusMemory> dictSites = new Dictionary<int, DataModel.SiteStatusMemory>();

        #endregion
    }
}
