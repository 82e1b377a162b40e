/*
 * Enumerates named virtual sensors, numbered from 0 in declaration order, with None last at 27.
 */
namespace CyvaRex.Data.Sensors {
    public enum VirtualSensors {
        /// <summary>
        /// Inserting a member anywhere but the end renumbers every member after it.
        /// </summary>
        PortOpen,
        PortName,
        ScriptRunning,
        ScriptName,
        ScriptStep,
        CaptureData,
        DataCaptureReady,
        Status,
        MachineError,
        MachineHaltCode,
        MachineHalted,
        MachineHaltMessage,
        MachineErrorCode,
        MachineErrorMessage,
        Record,
        TestTime,
        IsTesting,
        RecordedTime,
        Contrast,
        SCoF,
        LateralPositionMm,
        Application,
        QuadDepthUm,
        QuadAux,
        QuadNonContactDepthUm,
        NormalLoadAutoConf,
        TangentialLoadAutoConf,
        None
    }
}
