using System;

namespace CyvaRex.Data.Format
{
    /// <summary>
    /// The images of a project's mark samples; nothing reads or writes a member of it yet.
    /// </summary>
    [Serializable]
    public class MarkSampleImage
    {
    }
}
