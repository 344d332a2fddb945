namespace DRAVEVIO.Robotics.Tpu.Shell.Update
{
    /// <summary>
    /// One progress report of an install, for the shell's progress dialog.
    /// </summary>
    public class UpdateProgress
    {
        public UpdateProgress(string message, uint progress, bool isIndeterminate, UpdateInfo update)
        {
            Message = message;
            Progress = progress;
            IsIndeterminate = isIndeterminate;
            IsLongRunning = update?.LongRunning ?? false;
        }

        public string Message { get; }

        /// <summary>
        /// Percent done, 0 to 100.
        /// </summary>
        public uint Progress { get; }
        public bool IsIndeterminate { get; }
        public bool IsLongRunning { get; }
    }
}
