/*
 * Decodes a detector count reply: a count type byte, a double-word timestamp read as local time,
 * then site records until the offset reaches the message data length. Each site record is a site
 * id word and a detector count byte. Each detector then adds an id byte and a count word.
 */
using System;
using System.Collections.Generic;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class DetectorCountResponse : ScatsResponse
    {
        public override MessageType MessageType => MessageType.DetectorCount;

        public DetectorCountType CountType { get; set; }

        public DateTime DateTime { get; set; }

        public List<SiteDetectors> Sites { get; set; }

        protected override void Parse(byte[] response)
        {
            var offset = 3;
            
            CountType = (DetectorCountType)ScatsUtils.ByteToUshort(response, offset, out offset);

            DateTime = ScatsUtils.DoubleWordToDataTime(response, offset, out offset, DateTimeKind.Local);

            var length = ScatsUtils.GetMessageDataLength(response);
           
            Sites = new List<SiteDetectors>();

            // Sites are not preceded by a count, so an empty data section yields an empty Sites
            // list.
            while (offset < length)
            {
                var siteDetectors = new SiteDetectors
                {
                    SiteId = ScatsUtils.WordBytesToUshort(response, offset, out offset)
                };

                var detectorsCount = ScatsUtils.ByteToUshort(response, offset, out offset);

                siteDetectors.Detectors = new List<Detector>();

                for (var i = 0; i < detectorsCount; i++)
                {
                    var detector = new Detector
                    {
                        DetectorId = ScatsUtils.ByteToUshort(response, offset, out offset)
                    };

                    var countResponse = ScatsUtils.WordBytesToUshort(response, offset, out offset);
                    // 65534 and 65535 are markers for no data from the controller and for a
                    // detector alarm; any other value is a real count.
                    if (countResponse == 65534)
                    {
                        detector.ResponseType = DetectorResponceType.NoDataReceivedFromController;
                    }
                    else if (countResponse == 65535)
                    {
                        detector.ResponseType = DetectorResponceType.DetectorAlarm;
                    }
                    else
                    {
                        detector.ResponseType = DetectorResponceType.CountReceived;
                    }

                    // Count keeps the raw word even for the two markers, so readers must check
                    // ResponseType first. For example, an alarm still gives Count 65535.
                    detector.Count = countResponse;

                    siteDetectors.Detectors.Add(detector);
                }

                Sites.Add(siteDetectors);
            }
        }
    }
}
