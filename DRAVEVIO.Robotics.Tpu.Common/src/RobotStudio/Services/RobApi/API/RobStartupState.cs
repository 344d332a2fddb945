namespace RobotStudio.Services.RobApi.API
{
    /// <summary>
    /// The controller's startup state, parsed case-insensitively from its "startupinfo" reply.
    /// </summary>
    public enum RobStartupState
    {
        Unknown,
        Starting,
        Running
    }
}
