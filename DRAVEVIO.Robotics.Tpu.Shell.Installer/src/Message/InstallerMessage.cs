namespace DRAVEVIO.Robotics.Tpu.Shell.Installer.Message
{
    /// <summary>
    /// One message to the shell, sent as one JSON line on the pipe.
    /// </summary>
    public class InstallerMessage
    {
        public InstallerMessage(MessageType type, string message)
        {
            Type = type;
            Message = message;
        }

        public MessageType Type { get; }
        public string Message { get; }

        public override string ToString() => $"{Type}: {Message}";
    }
}
