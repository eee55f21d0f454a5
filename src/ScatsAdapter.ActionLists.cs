/*
 * Copies SCATS action lists into the Omnia database as controller plans. AlignActionLists groups
 * query rows into action lists, opens dbOmnia, loads the site-to-controller map, marks every
 * action list plan deleted, then upserts a plan per list and writes stage start times where it
 * can. EnableCommands then sets controller rights to match the undeleted plans before the
 * connection is closed and cleared. The helpers expect dbOmnia to be open.
 */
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
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
    using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

    public partial class ScatsAdapter : HostedServiceBase
    {
        public static bool FirstAlign = true;

        public static string logPath = "Log/";
        /// <summary>
        /// Working data for one plan: siteId holds the controller id, cl the cycle length, perc the
        /// running sum of stage percentages, and stageOrder with stagePerc the stages found and
        /// their percentages in matching order. stageStarts has one slot per stage A..G, -1 meaning
        /// unused.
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
        /// Turns the stage percentages into start times and inserts one PL_ScatsPlanDescr row for
        /// the controller and action list; returns false without writing when the percentages
        /// cannot total 100. Database errors are logged and still return true.
        /// </summary>
        bool InsertPlanDescr(PlanDescr pd, int progrId)
        {
            string cmd = String.Format("insert into PL_ScatsPlanDescr (ControllerId, PlanProgressId, StartA, StartB, StartC, StartD, StartE, StartF, StartG) values ({0}, {1}",
                                pd.siteId, progrId);
            try
            {
                int startPerc = 0;
                for (int i = 0; i < pd.stageOrder.Count; i++)
                {
                    // Each stage starts at the rounded share of the cycle used by earlier stages,
                    // so its start is set before its own percentage is added. A zero percentage
                    // takes whatever is left. Example: cycle 90 with A=40 and B=0 gives A at
                    // (0*90+50)/100 = 0, then B starts at (40*90+50)/100 = 36 and its 0 becomes
                    // 100-40 = 60.
                    pd.stageStarts[pd.stageOrder[i]] = (startPerc * pd.cl + 50) / 100;
                    if (pd.stagePerc[i] == 0)
                    {
                        pd.stagePerc[i] = 100 - pd.perc;
                        pd.perc = 100;
                    }
                    startPerc += pd.stagePerc[i];
                }
                // Without a zero stage the given percentages must sum to exactly 100, otherwise
                // nothing is written.
                if (pd.perc != 100)
                    return false;
                // The seven entries fill StartA to StartG in order, NULL for unused stages; the
                // example above ends ", 0, 36, NULL, NULL, NULL, NULL, NULL)".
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
            // Looks up the command named ScatsRunActionList$1, keeping 111 if none is found, and
            // disables rights for it and the next two. Each distinct controller and plan type
            // 10000..10002 among undeleted plans maps to command FirstCmdId + (type - 10000), so
            // type 10001 gives the second; that right is re-enabled or inserted with the next
            // RightID after the maximum.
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

        /// <summary>
        /// Maps each SCATS site to its Omnia controller; the site number is the controller's
        /// external code.
        /// </summary>
        private void FillContrCodes()
        {
            ContrCodes.Clear();
            try
            {
                using (var command = new SqlCommand("select ControllerID, ExternalCode from Controllers where Deleted = 0", this.dbOmnia))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Rows with a null or non-numeric external code are skipped; if two
                        // controllers share a site number, the later row wins.
                        if (!reader.IsDBNull(1) && int.TryParse(reader.GetString(1), out int iSite))
                            ContrCodes[iSite] = reader.GetInt32(0);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Reading controller codes failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Rows of the action list query: region, key, commands. A key "id:" opens an action list
        /// and holds its description, the keys "id:n" hold its command lines. Each action list
        /// becomes a plan of the site its first I= command names; the first three action lists of
        /// a controller take the plan types 10000..10002 whose commands EnableCommands grants.
        /// </summary>
        private void AlignActionLists(string[] fields, List<string[]> rows)
        {
            var actionLists = new List<ActionList>();
            foreach (var row in rows)
            {
                // A positive id from GetId starts a new action list; any other row is a command
                // line, appended with a "!" separator only when its key begins with the current
                // list's id and a colon. Rows before the first list or under another id are
                // dropped.
                int id = ActionList.GetId(row[1]);
                if (id > 0)
                    actionLists.Add(new ActionList { id = id, description = row[2], commands = "" });
                else if (actionLists.Any() && row[1].StartsWith(actionLists.Last().id + ":"))
                    actionLists.Last().commands += row[2] + "!";
            }
            Logger.Info($"{actionLists.Count} action lists read");

            try
            {
                // Opened here and disposed in the finally block; the helpers called below all use
                // this connection.
                this.dbOmnia = new SqlConnection(sOmniaConn);
                this.dbOmnia.Open();
                FillContrCodes();
                // Plans of action lists no longer in SCATS stay deleted.
                using (var command = new SqlCommand("update PL_controllerPlans set Deleted = 1 where ControllerPlanTypeID between 10000 and 10002; select isnull(max(ControllerPlanID), 0) from PL_controllerPlans", this.dbOmnia))
                    newControllerPlanID = (int)command.ExecuteScalar();

                var plansPerSite = new Dictionary<int, int>();
                foreach (var actionList in actionLists)
                {
                    int iSite = 0;
                    if (!ScatsUtils.ReadParamInt(actionList.commands, "I", ref iSite))
                    {
                        Logger.Warn($"Action list {actionList.id} names no site");
                        continue;
                    }
                    // slot counts the lists already taken for this site, 0 when none; the first
                    // three get plan types 10000, 10001 and 10002, and a fourth is skipped.
                    plansPerSite.TryGetValue(iSite, out int slot);
                    if (slot > 2)
                    {
                        Logger.Warn($"Action list {actionList.id}: site {iSite} has three action lists already");
                        continue;
                    }
                    plansPerSite[iSite] = slot + 1;
                    int idContr;
                    // A site without a matching controller uses its own number as the controller
                    // id.
                    if (!ContrCodes.TryGetValue(iSite, out idContr))
                        idContr = iSite;

                    var pd = new PlanDescr { siteId = idContr };
                    ScatsUtils.ReadParamInt(actionList.commands, "CL", ref pd.cl);
                    // The plan is saved before the stage starts because its query deletes the
                    // PL_ScatsPlanDescr rows for this controller and action list; inserting first
                    // would lose the new row.
                    SaveActionListPlan(idContr, actionList, 10000 + slot, pd.cl);
                    // Stage percentages are given as A= .. G=; 0 marks the stage taking the rest.
                    for (int stage = 0; stage < pd.stageStarts.Length; stage++)
                    {
                        int perc = 0;
                        if (ScatsUtils.ReadParamInt(actionList.commands, ((char)('A' + stage)).ToString(), ref perc))
                        {
                            pd.stageOrder.Add(stage);
                            pd.stagePerc.Add(perc);
                            pd.perc += perc;
                        }
                    }
                    // Stage starts are written only when the cycle length is positive and at least
                    // one stage percentage was found.
                    if (pd.cl > 0 && pd.stageOrder.Any() && !InsertPlanDescr(pd, actionList.id))
                        Logger.Warn($"Action list {actionList.id}: stage percentages do not make 100");
                }

                EnableCommands();
            }
            catch (Exception ex)
            {
                Logger.Error("Action lists alignment failed: " + ex.Message);
            }
            finally
            {
                // Clearing the field after disposal leaves no closed connection behind for later
                // use.
                this.dbOmnia?.Dispose();
                this.dbOmnia = null;
            }
        }

        private void SaveActionListPlan(int idContr, ActionList actionList, int idType, int cycleLength)
        {
            // Updates and undeletes the plan if one exists for this controller, action list and
            // type, otherwise inserts it with @newId; either way the old stage description rows
            // are removed.
            string sqlInsert = @"
if exists (select ControllerPlanID from PL_controllerPlans
	where ControllerID = @idContr and ProgressID = @idPlan and ControllerPlanTypeID = @idType)

update PL_controllerPlans set Name = @name, Description = @description, CycleLength = @cycleLength,
	Deleted = 0, LastUpdate = getdate(), Username = 'ScatsAdapter'
	where ControllerID = @idContr and ProgressID = @idPlan and ControllerPlanTypeID = @idType

else
	insert into PL_controllerPlans(ControllerPlanID, ControllerID, ProgressID,
		ControllerPlanTypeID, Name, Description, CycleLength, CreationTime, Username)
		values (@newId, @idContr, @idPlan, @idType, @name, @description, @cycleLength, getdate(), 'ScatsAdapter')

delete from PL_ScatsPlanDescr where ControllerId = @idContr and PlanProgressId = @idPlan
";
            try
            {
                using (SqlCommand command = new SqlCommand(sqlInsert, this.dbOmnia))
                {
                    // The counter advances on every call, also when an existing row is updated and
                    // the id goes unused.
                    command.Parameters.AddWithValue("@newId", ++newControllerPlanID);
                    command.Parameters.AddWithValue("@idContr", idContr);
                    command.Parameters.AddWithValue("@idPlan", actionList.id);
                    command.Parameters.AddWithValue("@idType", idType);
                    command.Parameters.AddWithValue("@name", "Action list " + actionList.id);
                    command.Parameters.AddWithValue("@description", actionList.description ?? "");
                    command.Parameters.AddWithValue("@cycleLength", cycleLength);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                // Errors are logged per plan, so the remaining action lists are still processed.
                Logger.Error($"ControllerID {idContr} action list {actionList.id} db exception: {e.Message}");
            }
        }

        /// <summary>
        /// After the base cleanup, handlers are detached from the message broker and TCP client so
        /// they stop calling into this adapter, then the client is told to disconnect and is
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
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

                    this.tcpClient.DisconnectAsync();
                    this.tcpClient.Dispose();
                }
            }
        }

        #region Containers

        /// <summary>
        /// Both containers are static, so every adapter instance in the process shares them.
        /// </summary>
        static object lockLogAssets = new object();
        static Dictionary<int, DataModel.SiteStatusMemory> dictSites = new Dictionary<int, DataModel.SiteStatusMemory>();

        #endregion
    }
}
