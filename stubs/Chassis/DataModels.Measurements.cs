// Stand-in for the in-house chassis: platform data models, measurements and their samples.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Braroro.Elvovia.TC.Libs.DataModels
{
    public enum MeasurementType
    {
        Current,
        VehicleVolume,
        TrafficSignalControllerGroupState,
        TrafficSignalControllerState,
    }

    public enum MeasurementDataType
    {
        Integer,
        Numeric,
    }

    public class Measurement
    {
        public MeasurementType Type { get; set; }

        public MeasurementDataType DataType { get; set; }

        public DateTime MeasurementTime { get; set; }

        public string AssociatedAsset { get; set; }

        public List<Sample> Samples { get; set; } = new List<Sample>();
    }

    [JsonObject]
    public class MeasurementCollection : IEnumerable<Measurement>
    {
        public MeasurementCollection()
        {
        }

        public MeasurementCollection(IEnumerable<Measurement> items)
        {
            this.Items = items?.ToList() ?? new List<Measurement>();
        }

        public List<Measurement> Items { get; set; } = new List<Measurement>();

        public IEnumerator<Measurement> GetEnumerator()
        {
            return (this.Items ?? new List<Measurement>()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    public class Sample
    {
        public int Period { get; set; }

        public DateTime SampleTime { get; set; }

        public int Accuracy { get; set; }

        public double Value { get; set; }

        public SampleTypeInfo Type { get; set; }

        public DataSource Origin { get; set; }
    }

    public class SampleTypeInfo
    {
        public SampleType Type { get; set; }

        public SampleUnitType Unit { get; set; }
    }

    public enum SampleType
    {
        Volume,
        SignalGroupColor,
        CurrentPhase,
        TimeInPhase,
        NominalCycleLength,
        RequiredCycleLength,
    }

    public enum SampleUnitType
    {
        Vehicle,
        Enumerated,
        Second,
    }

    public class DataSource
    {
        public DataSource()
        {
        }

        public DataSource(DataSourceType type, string owner)
        {
            this.Type = type;
            this.Owner = owner;
        }

        public string Owner { get; set; }

        public DataSourceType Type { get; set; }
    }

    public enum DataSourceType
    {
        Protocol,
        Manual,
    }
}
