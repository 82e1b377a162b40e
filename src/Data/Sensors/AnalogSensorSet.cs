using System;
using System.Collections.Generic;

namespace CyvaRex.Data.Sensors
{
    /// <summary>
    /// One reading of every analog sensor, read and written by its AnalogSensors id.
    /// </summary>
    [Serializable]
    public class AnalogSensorSet
    {
        public double TangentionalLoad;
        public double NormalLoad;
        public double LateralPosition;
        public double Depth;
        public double FieldPosition;
        public double Aux1;
        public double Aux2;
        public double Aux3;
        public double Aux4;

        /// <summary>
        /// Returns a set of string values for all AnalogSensors, in the order of Enum.GetValues
        /// </summary>
        /// <returns></returns>
        public String[] GetValues()
        {
            List<string> ret = new List<string>();

            foreach (AnalogSensors enu in Enum.GetValues(typeof(AnalogSensors)))
            {
                ret.Add(this[enu].ToString());
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Each member but None reads and writes the field of its name. None reads 0 and ignores
        /// writes.
        /// </summary>
        public double this[AnalogSensors Sensor]
        {
            get
            {
                if (AnalogSensors.None == Sensor) return 0;
                return (double)typeof(AnalogSensorSet).GetField(Sensor.ToString()).GetValue(this);
            }
            set
            {
                if (AnalogSensors.None != Sensor) typeof(AnalogSensorSet).GetField(Sensor.ToString()).SetValue(this, value);
            }
        }
    }
}
