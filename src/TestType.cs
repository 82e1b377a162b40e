/*
 * Kinds of test; Scratch5Db stores a mark's kind by name in test_type.
 */
namespace CyvaRex
{
    public enum TestType
    {
        ConstantLoadMark,
        FakeRisingLoadMark,
        RisingLoadMark,
        ConstantDepthMark,
        Reciprocation,
        PunctureMark,
        IndentationToLoad,
        IndentationToDepth,
        Erichsen
    }
 
}
