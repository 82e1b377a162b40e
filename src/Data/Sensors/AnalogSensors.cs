/*
 * Declares analog sensor identifiers, their units and a low/high range pair, all marked
 * Serializable.
 */
using System;

namespace CyvaRex.Data.Sensors {
    [Serializable]
    public struct AnalogSensorRange {
        public double Low, High;
    }

    [Serializable]
    public enum AnalogSensorUnit {
        Grams,
        Millimeters,
        Newtons,
        Volts,
        Celsius,
        Candela,
        None,
        Any
    }

    [Serializable]
    public enum AnalogSensors {
        TangentionalLoad,
        NormalLoad,
        LateralPosition,
        Depth,
        FieldPosition,
        Aux1,
        Aux2,
        Aux3,
        Aux4,
        None
    }
}
