/*
 * Defines the callback signature that receives an AnalogSensorSet named Tare.
 */
namespace CyvaRex.Data.Sensors {
    public delegate void TareCompleteHandler(AnalogSensorSet Tare);
}
