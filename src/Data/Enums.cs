/*
 * Declares shared enumerations for machine operations, parameter kinds and units, safety modes and
 * sensor condition kinds. None of them has behaviour. Every enum here except SafetyMode numbers
 * its members implicitly, from 0 in declaration order.
 */
using System;

namespace CyvaRex.Data {
    public enum Operations {
        JogHead,
        IndexHead,
        ApplyLoad,
        ScratchMarWithLinearLoadProfile,
        ScratchMarLeadInWithLinearLoadProfile,
        ScratchMarWithLoadProfile,
        Puncture,
        ReciprocateFixed,
        ReciprocateUntilTargetNormalLoad,
        ReciprocateUntilTargetTangentialLoad,
        ReciprocateUntilPuncture,
        NoOperation,
        HaltOperation,
        ResetMachine,
        RepeatLastOperation
    }

    public enum ParameterType {
        Tick,
        Natural,
        Option,
        Boolean
    }

    public enum ParameterUnit {
        Newtons,
        Millimeters,
        Micrometers,
        Nanometers,
        MillimetersPerSecond,
        Text
    }

    /// <summary>
    /// Only SafetyMode fixes explicit values, so None stays 0, which is the default for an unset
    /// field, and reordering its members leaves stored numbers unchanged.
    /// </summary>
    public enum SafetyMode {
        None = 0,
        Keyboard = 1,
        Enclosure = 2
    }

    public enum SensorConditionType {
        AnalogRaw,
        AnalogScaled,
        AnalogTaredScaled,
        Digital,
        VirtualRaw,
        VirtualScaled,
        VirtualTaredScaled
    }
}
