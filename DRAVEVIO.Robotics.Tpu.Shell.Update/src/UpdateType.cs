namespace DRAVEVIO.Robotics.Tpu.Shell.Update
{
    /// <summary>
    /// The kind of an update, from the "type" attribute of its XML entry (any case).
    /// </summary>
    public enum UpdateType
    {
        OSImage,
        FlexPendantApp,
        Installer,
        UpdateShell,
        WinShell
    }
}
