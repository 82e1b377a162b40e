/*
 * Holds one on/off state per digital sensor and lets callers reach each one by its DigitalSensors
 * member. The indexer finds the field whose name equals the member's name by reflection. GetValues
 * walks the enum in Enum.GetValues order, which is by underlying value, and gives "True" or
 * "False" strings.
 */
using System;
using System.Collections.Generic;

namespace CyvaRex.Data.Sensors
{
    /// <summary>
    /// One state of every digital sensor, read and written by its DigitalSensors id.
    /// </summary>
    [Serializable]
    public class DigitalSensorSet
    {
        public bool PowerAvailableState;
        public bool PowerOnState;
        public bool BumpHeadLeft;
        public bool BumpHeadRight;
        public bool BumpGeneratorLow;
        public bool BumpGeneratorHigh;
        public bool BumpFieldIn;
        public bool BumpFieldOut;
        public bool FrontPanel1;
        public bool FrontPanel2;
        public bool FrontPanel3;
        public bool RotaryEncoder1;
        public bool RotaryEncoder2;
        public bool Puncture;
        public bool LoadGeneratorSolenoid;
        public bool NormalHeadClampSolenoid;
        public bool FieldHeadClampSolenoid;
        public bool Clamp;
        public bool SafetyInterlock;
        public bool AirPressure;
        public bool Dust;
        public bool Aux1;
        public bool Aux2;
        /// <summary>
        /// A real field, so DigitalSensors.None reads and writes like any other sensor instead of
        /// being special-cased.
        /// </summary>
        public bool None;
        public bool EnergizeMachine;
        public bool PowerButtonOff;

        /// <summary>
        /// Returns a set of string values for all DigitalSensors, in the order of Enum.GetValues
        /// </summary>
        /// <returns></returns>
        public String[] GetValues()
        {
            List<string> ret = new List<string>();

            foreach (DigitalSensors enu in Enum.GetValues(typeof(DigitalSensors)))
            {
                ret.Add(this[enu].ToString());
            }

            return ret.ToArray();
        }

        public bool this[DigitalSensors Sensor]
        {
            // For a member with no field of the same name, GetField returns null, so the call then
            // throws NullReferenceException.
            get { return (bool)typeof(DigitalSensorSet).GetField(Sensor.ToString()).GetValue(this); }
            set { typeof(DigitalSensorSet).GetField(Sensor.ToString()).SetValue(this, value); }
        }
    }
}
