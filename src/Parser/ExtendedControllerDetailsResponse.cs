/*
 * Decodes an extended controller details reply. After the sequence number and site id, a status
 * byte picks the path: with bit 7 set the raw byte becomes the status and parsing stops, otherwise
 * bit 6 marks the last message and the low bits give a display type. Three length-prefixed fields
 * follow, each read as a number or an ASCII string depending on the length byte's top bit and
 * whether the display type is zero.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class ExtendedControllerDetailsResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.ExtendedControllerDetails;

        public ushort SequenceNumber { get; set; }

        public ushort SiteId { get; set; }

        public ControllerStatus Status { get; set; }

        public bool IsLastMessage { get; set; }

        public ControllerDetails ControllerDetails { get; set; }

        protected override void Parse(byte[] response)
        {
            var index = 3;
            SequenceNumber = ScatsUtils.ByteToUshort(response, index, out index);
            SiteId = ScatsUtils.WordBytesToUshort(response, index, out index);
            uint controllerStatus = ScatsUtils.ByteToUshort(response, index, out index);
            // Example: status 0x85 has bit 7 set, so Status takes that raw value and
            // ControllerDetails stays null.
            if (ScatsUtils.BitToBool(controllerStatus, 7))
            {
                Status = (ControllerStatus)controllerStatus;
                Logger.Info($"ExtendedControllerDetails site {SiteId} error {Status}");
                return;
            }
            Status = ControllerStatus.Success;
            IsLastMessage = ScatsUtils.BitToBool(controllerStatus, 6);
            var displayType = ScatsUtils.BitsToInt((int)controllerStatus, 0, 5);
            ControllerDetails = new ControllerDetails();
            // Each field starts with a length byte whose top bit selects the string form and whose
            // low seven bits give the length, e.g. 0x86 means a six-character string.
            var lengthByte = response[index++];
            bool checkIfExtended = ((lengthByte >> 7) == 1);
            lengthByte = (byte)(lengthByte & 0x7F);
            // Display type 0 packs protocol version and controller type into one byte followed by
            // a Traff version byte; other display types read a word, or a string in the extended
            // form. An extended length with display type 0 reads nothing and leaves index on the
            // next length byte.
            if (!checkIfExtended)
            {
                if (displayType == 0)
                {
                    ControllerDetails.ProtocolVersion = ScatsUtils.BitsToUshort(response[index], 0, 3);
                    ControllerDetails.ControllerType = (ControllerType)ScatsUtils.BitsToUshort(response[index], 3, 5);
                    index++;
                    ControllerDetails.TraffVersion = response[index++];
                    Logger.Info($"ExtendedControllerDetails site {SiteId} Type {ControllerDetails.ControllerType}, "+
                    $"Protocol version {ControllerDetails.ProtocolVersion}, "+
                    $"Traff version {ControllerDetails.TraffVersion}");
                }
                else
                {
                    ControllerDetails.binaryModule = ScatsUtils.WordBytesToInt(response, index, out index);
                }
            }
            else if (displayType != 0)
            {
                if (checkIfExtended)
                {
                    ControllerDetails.sModuleOrRevision = System.Text.Encoding.ASCII.GetString(response, index, lengthByte);
                    index += lengthByte;
                }
            }
            // Second field: module count for display type 0, otherwise a serial number word or
            // serial string.
            lengthByte = response[index++];
            checkIfExtended = ((lengthByte >> 7) == 1);
            lengthByte = (byte)(lengthByte & 0x7F);
            if (!checkIfExtended)
            {
                if (displayType == 0)
                {
                    ControllerDetails.numberOfModules = ScatsUtils.WordBytesToInt(response, index, out index);
                }
                else
                {
                    ControllerDetails.SerialNumber = ScatsUtils.WordBytesToUshort(response, index, out index);
                }
            }
            else if (displayType != 0)
            {
                ControllerDetails.sSerialNumber = System.Text.Encoding.ASCII.GetString(response, index, lengthByte);
                index += lengthByte;
            }
            // Third field: Traff build number for display type 0, otherwise a software version
            // word or string; nothing is read after it.
            lengthByte = response[index++];
            checkIfExtended = ((lengthByte >> 7) == 1);
            lengthByte = (byte)(lengthByte & 0x7F);
            if (!checkIfExtended)
            {
                if (displayType == 0)
                {
                    ControllerDetails.TraffBuildNumber = ScatsUtils.WordBytesToInt(response, index, out index);
                }
                else
                {
                    ControllerDetails.iSoftwareVersion = ScatsUtils.WordBytesToInt(response, index, out index);
                }
            }
            else
            {
                if (displayType != 0)
                {
                    ControllerDetails.sSoftwareVersion = System.Text.Encoding.ASCII.GetString(response, index, lengthByte);
                    index += lengthByte;
                }
            }
        }
    }
}
