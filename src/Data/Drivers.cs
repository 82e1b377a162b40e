/*
 * Enumerations for machine control: the commands a drive accepts, the drives and outputs a command
 * can address (including the group targets AllDrives and AllClamps), and the error kinds a machine
 * reports, with NoError among them.
 */
namespace CyvaRex.Data
{
    public enum DriveCommand
    {
        Drive,
        Halt,
        SetHome,
        ReturnHome,
        Clamp,
        Calibrate,
        SetLimit,
    }

    public enum Drivers
    {
        ColumnClamp,
        FieldClamp,
        FieldDrive,
        LateralDrive,
        LoadDrive,
        SampleHeat,
        LoadAirCylinderSolenoid,
        Dust,
        AirPressure,
        Interlock,
        Aux1,
        Aux2,
        Aux3,
        Power,
        AllDrives,
        AllClamps,
        Sensor,
    }

    public enum Errors
    {
        Communication,
        MotionController,
        Crash,
        Power,
        DataAcquisitionFailure,
        NotCapable,
        NoError,
        MachineBusy,
        Configuration,
        OperationTimedOut,
        ScriptError
    }
}
