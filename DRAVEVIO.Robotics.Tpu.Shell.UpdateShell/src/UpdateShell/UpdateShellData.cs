namespace DRAVEVIO.Robotics.Tpu.Shell.UpdateShell
{
    public class UpdateShellData
    {

        /// <summary>
        /// The number of unhandled exceptions that have occurred.
        /// </summary>

        public int UnhandledExceptionCounter
        {
            get; set;
        }

        /// <summary>
        /// Plain counter with no change notification; nothing here resets it.
        /// </summary>
        public int FpAppRecoveryCounter
        {
            get; set;
        }

    }
}
