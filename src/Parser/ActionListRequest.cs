/*
 * Builds the body of an action list request and checks it. The body is the request type byte, then
 * a fixed-length region name for a region request or a site id word for a site request, then one
 * word per entry of ActionListNumber. Validation follows the same type choice and always requires
 * at least one action list number.
 */
namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    using DataModel;
    using System;
    using System.Collections.Generic;
    using Tools;

    public class ActionListRequest : ScatsRequest
    {
        public override MessageType MessageType { get { return MessageType.ActionList; } }
        public ActionListRequestType RequestType { get; set; }

        public string RegionName { get; set; }

        public ushort SiteId { get; set; }

        /// <summary>
        /// Getter-only and created empty, so callers add numbers to this list; leaving it empty
        /// fails validation.
        /// </summary>
        public List<ushort> ActionListNumber { get; } = new List<ushort>();

        protected override byte[] GetMessageBody()
        {
            List<byte> body = new List<byte>()
            {
                (byte) RequestType
            };

            // For any type other than region or site, only the type byte and the numbers are
            // written.
            if (RequestType == ActionListRequestType.Region)
            {
                body.AddRange(RegionName.StringToBytes(ScatsConstants.MaxRegionNameLength));
            }
            else if (RequestType == ActionListRequestType.Site)
            {
                body.AddRange(SiteId.UshortToWordBytes());
            }

            foreach (ushort id in ActionListNumber)
            {
                body.AddRange(id.UshortToWordBytes());
            }

            return body.ToArray();
        }

        protected override string ValidationError()
        {
            string error;

            if (RequestType == ActionListRequestType.Region)
            {
                error = ScatsValidation.RegionNameValidation(RegionName, true);
                if (!String.IsNullOrEmpty(error))
                {
                    return error;
                }
            }

            if (RequestType == ActionListRequestType.Site)
            {
                // Zero gets its own message before the range check runs.
                if (SiteId == 0)
                    return "site id not set";
                error = ScatsValidation.SiteIdValidation(SiteId, true);
                if (!String.IsNullOrEmpty(error))
                {
                    return error;
                }
            }

            return ScatsValidation.NotNullOrEmptyValidation(ActionListNumber, "ActionListNumber");
        }
    }
}
