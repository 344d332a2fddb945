namespace DRAVEVIO.Robotics.Tpu.Common
{
    /// <summary>
    /// The pendant's hardware generation; Unknown off the pendant.
    /// </summary>
    public enum FlexPendantHardware
    {
        Unknown,
        Gen1,
        Gen2
    }
}
