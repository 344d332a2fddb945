namespace DRAVEVIO.Robotics.Tpu.Shell.Installer.Message
{
    /// <summary>
    /// What an installer message reports: the action beginning, one of its steps, or its result.
    /// </summary>
    public enum MessageType
    {
        Begin,
        Step,
        Success,
        Error
    }
}
