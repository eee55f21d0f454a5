/*
 * Builds a route pre-emption command. The body holds the sequence number, a workstation byte, a
 * combined status and privilege byte, the user id, a request code, and then the route number and
 * site id as words. Validation checks the sequence, user, workstation, route and site ids and
 * returns the first failure.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    // Command status polling is only available to privileged users.
    // Command Route High Priority preemption is only available to privileged users.
    // Command Route Normal Priority preemption is available to privileged and non-privileged users.
    // Command approaching coordinator action codes are only available to privileged users.
    public class RoutePreEmptionRequest : ScatsRequest
    {
        public const ushort BroadcastToAllWorkstationsCode = 255;

        public override MessageType MessageType => MessageType.RoutePreEmption;

        public ushort SequenceNumber { get; set; }
        public ushort WorkstationId { get; set; }
        public bool BroadcastToAllWorkstations { get; set; } //Workstation Id==255
        public ushort UserId { get; set; }
        public RoutePreEmptionRequestType RequestType { get; set; }
        public ushort RouteNumber { get; set; }
        public ushort SiteId { get; set; }

        /// <summary>
        /// Request types in this list are sent with the privilege bit clear. Every other type sets
        /// bit 7 of the status byte.
        /// </summary>
        private static readonly List<RoutePreEmptionRequestType> NotPrivilegedUserRequest = new List<RoutePreEmptionRequestType>()
        {
            RoutePreEmptionRequestType.Query, RoutePreEmptionRequestType.Monitor, RoutePreEmptionRequestType.Connect, RoutePreEmptionRequestType.Disconnect
            , RoutePreEmptionRequestType.QueryRoute, RoutePreEmptionRequestType.QuerySite
        };

        protected override byte[] GetMessageBody()
        {

            var retVal = new List<byte>
            {
                (byte)SequenceNumber
            };

            // When BroadcastToAllWorkstations is true, 255 is sent and WorkstationId is ignored.
            var wsId = BroadcastToAllWorkstations ? BroadcastToAllWorkstationsCode : WorkstationId;
            retVal.Add((byte)wsId);

            // Bit 0 is 0 only for Disconnect, and bit 7 is set for types not in the list. So
            // Monitor gives 0x01, Disconnect gives 0x00, and a privileged type gives 0x81.
            var status = RequestType == RoutePreEmptionRequestType.Disconnect ? 0 : 1;
            var isPrivileged = NotPrivilegedUserRequest.Contains(RequestType) ? 0 : 1;
            var reqRetval = status;
            reqRetval |= isPrivileged << 7;
            retVal.Add((byte)reqRetval);
            retVal.Add((byte)UserId);
            // Disconnect is sent with the Connect code. Only the cleared bit 0 of the status byte
            // tells the two apart.
            var request = RequestType == RoutePreEmptionRequestType.Disconnect ? RoutePreEmptionRequestType.Connect : RequestType;
            retVal.Add((byte)request);
            retVal.AddRange(ScatsUtils.UshortToWordBytes(RouteNumber));
            retVal.AddRange(ScatsUtils.UshortToWordBytes(SiteId));
            return retVal.ToArray();
        }

        protected override string ValidationError()
        {
            // WorkstationId is validated even when broadcast replaces it in the body. The route
            // number must lie between 1 and MaxRouteNumber.
            return ScatsValidation.SequenceNumberValidation(SequenceNumber) ??
                ScatsValidation.UserIdValidation(UserId) ??
                ScatsValidation.WorkstationIdValidation(WorkstationId) ??
                ScatsValidation.RangeValuesValidation(RouteNumber, 1, ScatsConstants.MaxRouteNumber, "route number") ??
                ScatsValidation.SiteIdValidation(SiteId, false);
        }
    }
}
