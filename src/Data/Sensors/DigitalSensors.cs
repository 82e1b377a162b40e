/*
 * Enumerates digital inputs and outputs by name, numbered implicitly from 0 in declaration order.
 */
namespace CyvaRex.Data.Sensors {
    public enum DigitalSensors {
        PowerAvailableState,
        PowerOnState,
        BumpHeadLeft,
        BumpHeadRight,
        BumpGeneratorLow,
        BumpGeneratorHigh,
        BumpFieldIn,
        BumpFieldOut,
        FrontPanel1,
        FrontPanel2,
        FrontPanel3,
        RotaryEncoder1,
        RotaryEncoder2,
        Puncture,
        LoadGeneratorSolenoid,
        NormalHeadClampSolenoid,
        FieldHeadClampSolenoid,
        Clamp,
        SafetyInterlock,
        AirPressure,
        Dust,
        Aux1,
        Aux2,
        /// <summary>
        /// None is 23 rather than last, and EnergizeMachine and PowerButtonOff follow as 24 and 25,
        /// so inserting members earlier shifts their values.
        /// </summary>
        None,
        EnergizeMachine,
        PowerButtonOff
    }
}
