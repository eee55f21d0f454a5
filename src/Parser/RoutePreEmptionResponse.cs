/*
 * Decodes a route pre-emption response from a raw byte array into properties. Fields are read in
 * sequence with a single running index, which each helper call moves on through its out argument.
 * The header gives the sequence number, the workstation id and two flag bytes. Bits of the second
 * flag byte decide which optional sections follow: loaded routes, a description text, or, only
 * when neither is flagged, one route's details and its list of sites. Parse is reached through the
 * base class MergeFrom, which checks the version and the message framing first.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class RoutePreEmptionResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.RoutePreEmption;

        public ushort                         SequenceNumber           { get; set; }
        public ushort                         WorkstationId            { get; set; }
        /// <summary>
        /// If the workstation id is 0xff (255), then the system’s preemption
        /// plan changed.
        /// </summary>
        public bool                           BroadcastToAllWorkstations      { get; set; }
        public bool                           IsFirtresponse                  { get; set; }
        public bool                           IsLastresponse                  { get; set; }
        public RoutePreEmptionresponseStatus  ResponseStatus                  { get; set; }
        public RoutePreEmptionresponseErrorCode ResponseErrorCode             { get; set; }
        public List<LoadedRoute>              LoadedRoutes                    { get; set; }
        public string                         Description                     { get; set; }
        public bool                           IsCancelled                     { get; set; }
        public bool                           IsHeld                          { get; set; }
        public bool                           LoadedByPrivilegedUser          { get; set; }
        public bool                           IsActive                        { get; set; }
        public ushort                         RouteNumber                     { get; set; }
        public List<RoutePreEmptionSite>      Sites                           { get; set; }



        // ------------------------ parsing to actual data types ------------------------
        protected override void Parse(byte[] response)
        {
            // Parsing starts at index 3. Header fields are read in a fixed order and each read
            // moves iFrom on, so reordering these lines would shift every later field.
            int iFrom = 3;
            SequenceNumber = response.ByteToUshort(iFrom, out iFrom);
            
            WorkstationId = response.ByteToUshort(iFrom, out iFrom);
            if (WorkstationId == RoutePreEmptionRequest.BroadcastToAllWorkstationsCode)
            {
                BroadcastToAllWorkstations = true;
            }

            var firstByte = response.ByteToUshort(iFrom, out iFrom);
            // Both flags are inverted: a clear bit 0 means this is the first response, and a clear
            // bit 1 means the last.
            IsFirtresponse = !firstByte.BitToBool(0);
            IsLastresponse = !firstByte.BitToBool(1);

            var secondByte = response.ByteToUshort(iFrom, out iFrom);
            // Bit 7 marks a failure: the whole second byte, bit 7 included, is cast to the error
            // code and the status is forced to Failure. Otherwise the status comes from the two
            // bits starting at bit 0, and ResponseErrorCode keeps its default.
            if (secondByte.BitToBool(7))
            {
                ResponseErrorCode = (RoutePreEmptionresponseErrorCode)secondByte;
                ResponseStatus = RoutePreEmptionresponseStatus.Failure;
            }
            else
            {
                ResponseStatus = (RoutePreEmptionresponseStatus)secondByte.BitsToUshort(0, 2);
            }


            // Bit 3 announces the loaded routes list, and when it is clear LoadedRoutes stays
            // null. The count is read before the four skipped token bytes.
            var hasLoadedRoutes = secondByte.BitToBool(3);
            if (hasLoadedRoutes)
            {
                LoadedRoutes = new List<LoadedRoute>();

                var loadedRoutesCount = response.ByteToUshort(iFrom, out iFrom);

                iFrom += 4; // skip loadToken and lockToken
                for (ushort loadedRouteCounter = 0; loadedRouteCounter < loadedRoutesCount; loadedRouteCounter++)
                {
                    // Each loaded route is one word: the low 15 bits give the route number and bit
                    // 15 gives the status, so 0x8005 becomes route 5 with status 1.
                    var loadedRouteBits = response.WordBytesToUshort(iFrom, out iFrom);
                    LoadedRoutes.Add(
                        new LoadedRoute
                        {
                            RouteNumber = loadedRouteBits.BitsToUshort(0, 15),
                            RouteStatus = (RouteStatus) loadedRouteBits.BitsToUshort(15, 1)
                        }
                    );
                }
            }


            // Bit 6 announces a description that runs from the current index up to the message
            // data length. When loaded routes are also present, the text is taken from after them.
            var hasDescriptionText = secondByte.BitToBool(6);
            var messageLength = ScatsUtils.GetMessageDataLength(response, 0);
            if (hasDescriptionText)
            {
                var descriptionLength = messageLength - iFrom;
                Description = response.BytesToStringWithTrailingZero(iFrom, descriptionLength, out iFrom);
            }


            // Route details are read only when neither optional section was flagged. Otherwise
            // Sites stays null and the route detail properties keep their defaults.
            if (!hasLoadedRoutes && !hasDescriptionText)
            {
                var rdCount = response.ByteToUshort(iFrom, out iFrom);

                var routeDetailsBits = response.WordBytesToUshort(iFrom, out iFrom);
                IsCancelled = routeDetailsBits.BitToBool(0);
                IsHeld = routeDetailsBits.BitToBool(7);
                LoadedByPrivilegedUser = routeDetailsBits.BitToBool(14);
                IsActive = routeDetailsBits.BitToBool(15);

                RouteNumber = response.WordBytesToUshort(iFrom, out iFrom);

                ushort rdCounter = 0;
                Sites = new List<RoutePreEmptionSite>();
                // rdCount counts every site entry, skipped ones included, because the counter is
                // raised before the skip check.
                while (rdCounter < rdCount)
                {
                    rdCounter++;
                    var routeItems = new RoutePreEmptionSite();
                    routeItems.SiteId = response.WordBytesToUshort(iFrom, out iFrom);
                    var nextByte = response.ByteToUshort(iFrom, out iFrom);
                    // A site whose flag byte has bit 4 set is not added. Its nine remaining bytes
                    // are stepped over so the next site's id is read from the right place.
                    if (nextByte.BitToBool(4))
                    {
                        iFrom += 9;
                        continue;
                    }

                    routeItems.PreferredDwellPhase = (Phase)nextByte.BitsToUshort(0, 3);
                    routeItems.StartProcessed = nextByte.BitToBool(5);
                    routeItems.Started = nextByte.BitToBool(6);
                    routeItems.Finished = nextByte.BitToBool(7);
                    routeItems.RegionNumber = response.ByteToUshort(iFrom, out iFrom);
                    var alternatePhases = response.ByteToUshort(iFrom, out iFrom);
                    // Each PhaseBitmask value is tested as a mask against the alternate phase
                    // byte, so every member whose bits are set is added, in enum order.
                    foreach (PhaseBitmask phase in System.Enum.GetValues(typeof(PhaseBitmask)))
                    {
                        if (alternatePhases.BitmaskToBool((ushort)phase))
                        {
                            routeItems.AlternateDwellPhases.Add(phase);
                        }
                        
                    }

                    var xsfAndFatal = response.ByteToUshort(iFrom, out iFrom);
                    routeItems.XsfStatus =  (XsfStatus) xsfAndFatal.BitsToUshort(0, 3);
                    // XsfEnabled is true only when the three-bit field starting at bit 3 equals
                    // exactly 1; any other value, such as 2 or 5, gives false.
                    routeItems.XsfEnabled = xsfAndFatal.BitsToUshort(3, 3) == 1;
                    
                    routeItems.Delay = response.WordBytesToUshort(iFrom, out iFrom);
                    routeItems.DwellDuration = response.WordBytesToUshort(iFrom, out iFrom);
                    routeItems.CurrentPhase = (Phase)response.ByteToUshort(iFrom, out iFrom);
                    routeItems.ElapsedPhaseTime = response.ByteToUshort(iFrom, out iFrom);
                    Sites.Add(routeItems);
                }
            }
        }
    }
}
