/*
 * Reads the detector feeder record of a site graphics message into a list of feeders, each holding
 * polylines of 3-byte points. One feeder is kept open while bytes are consumed. A byte of 64 sets
 * its number and the controller position, and a byte from 65 to 71 closes it and opens the next.
 * Other bytes are read as points until a delimiter ends a polyline. Reading stops at the array end
 * or at a byte equal to a defined record type, and the still-open feeder is added last.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.DataModel;
using Braroro.Elvovia.TC.Omnia.ScatsAdapter.Tools;

namespace Braroro.Elvovia.TC.Omnia.ScatsAdapter.Parser
{
    public class SiteGraphicsDetectorFeederRecord : SiteGraphicsRecord
    {
        public override SiteGraphicsRecordType RecordType => SiteGraphicsRecordType.DetectorFeeder;
        public override ushort MinRecordBodyLength => 7;
        public int ControllerPosition { get; set; }

        public List<DetectorFeeders> DetectorFeedersList { get; set; }

        // Support these lines
        // @lsdfe 
        // 0 1602 1297
        // E 1538 -193 1538 -193 1538 -194 1537 -193 1537 -192 1538 -191 1538 -191 1539 -190 1541 -191 1542 -192
        // C 1538 -193
        // D 50
        // E
        // C 1538 -193
        // E
        // @.
        // E 1287 1251 1287 1251 1285 1251 1284 1251 1284 1252 1285 1254 1285 1256 1286 1257 1288 1259 1289 1261 1289 1262 1291 1265 1291 1266 1291 1267 1291 1268 1290 1268 1293 1272 1294 1274 1296 1276 1296 1276 1297 1277 1297 1278 1298 1279 1298 1280 1298 1281 1298 1281 1298 1283 1298 1284 1298 1285 1298 1286 1298 1287 1299 1288 1299 1290 1300 1291 1300 1292 1301 1294 1302 1295 1302 1297 1302 1297 1302 1297 1303 1298 1303 1299 1303 1300 1303 1301 1303 1303 1302 1304 1302 1305 1302 1307 1303 1307 1304 1308 1305 1309 1306 1309 1307 1309 1309 1308 1310 1307 1310 1308 1308 1309 1305 1307 1303 1305 1301 1303 1299 1302 1295 1299 1292 1298 1291 1297 1289 1297 1287 1295 1284 1295 1281 1293 1279 1293 1275 1292 1274 1292 1273 1291 1272 1291 1270 1291 1269 1291 1268 
        // E
        // %. 
        // C 1389 -193
        // E 1389 -193 1389 -194 1389 -195 1388 -194 1388 -193 1388 -191 1388 -190 1388 -189 1390 -189 1391 -189
        // C 1389 -193
        // E
        // %.
        protected override void Parse(byte[] response, int iRecordBody, out int iResToIncrement)
        {
            var iFrom = iRecordBody;
            DetectorFeedersList = new List<DetectorFeeders>();
            // The first feeder exists before any marker byte, so points read before a 65 to 71
            // byte belong to it. It is added to the list even if it stays empty.
            var detectorFeeder = new DetectorFeeders();

            while (iFrom < response.Length)
            {
                if (System.Enum.IsDefined(typeof(SiteGraphicsRecordType), (SiteGraphicsRecordType)response[iFrom]))
                {
                    break;
                }

                if (response[iFrom] == 64) // In sample only 1
                {
                    // This byte only renames the open feeder. ControllerPosition is a single
                    // property, so a later 64 byte would overwrite it. The five bytes after the
                    // position are skipped unread.
                    detectorFeeder.DetectorFeederNumber = response.ByteToUshort(iFrom, out iFrom) - RecordNumberOffset;

                    ControllerPosition = (int)response.BytesToLong(iFrom, 3, out iFrom);
                    iFrom += 5;
                }
                else if (response[iFrom] >= 65 && response[iFrom] <= 71)
                {
                    // The closing feeder is added before the new one is numbered from this same
                    // byte; for example, byte 65 gives 65 minus RecordNumberOffset.
                    DetectorFeedersList.Add(detectorFeeder);
                    detectorFeeder = new DetectorFeeders();
                    detectorFeeder.DetectorFeederNumber = response.ByteToUshort(iFrom, out iFrom) - RecordNumberOffset;
                }
                else if (iFrom + 2 >= response.Length)
                {
                    // One or two bytes left hold no point and end the record.
                    iFrom = response.Length;
                }
                else
                {
                    var detectorPolyline = new Polyline();
                    // Points are read while a whole 3-byte point still fits. A polyline is added
                    // to the feeder only when the byte after a point is StringDelimiterChar; if
                    // the array runs out first, the polyline is dropped.
                    while (iFrom + 2 < response.Length)
                    {
                        detectorPolyline.Points.Add((int)response.BytesToLong(iFrom, 3, out iFrom));
                        if (response[iFrom] == StringDelimiterChar)
                        {
                            detectorFeeder.Feeders.Add(detectorPolyline);
                            iFrom += 1;
                            break;
                        }
                    }
                }
            }
            
            // Only the last open feeder is logged here.
            Logger.Debug($"Site graphics detector feeder {detectorFeeder.DetectorFeederNumber} points {detectorFeeder.Feeders.Count}");
            DetectorFeedersList.Add(detectorFeeder);
            iResToIncrement = iFrom;
        }
    }
}
