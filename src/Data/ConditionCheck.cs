/*
 * Ways a condition compares values: greater, less or equivalent.
 */
namespace CyvaRex.Data
{
    public enum ConditionCheck
    {
        Greater,
        Less,
        Equivalent,
    }
}
