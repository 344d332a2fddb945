using System;

namespace DRAVEVIO.Robotics.Tpu.Common
{
    /// <summary>
    /// A failure of the pendant's update system; with InvokeFallbackBaseLine the shell cannot go
    /// on and the fallback baseline is to take over.
    /// </summary>
    public class M10Exception : Exception
    {
        public M10Exception(string message, bool invokeFallbackBaseLine, Exception innerException = null)
            : base(message, innerException)
        {
            InvokeFallbackBaseLine = invokeFallbackBaseLine;
        }

        public bool InvokeFallbackBaseLine { get; }
    }
}
