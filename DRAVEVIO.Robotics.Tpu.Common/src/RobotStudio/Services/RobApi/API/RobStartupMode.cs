namespace RobotStudio.Services.RobApi.API
{
    /// <summary>
    /// The controller's startup mode, parsed case-insensitively from its "startupmode" reply.
    /// </summary>
    public enum RobStartupMode
    {
        Unknown,
        System,
        Installer,
        InstallerSystem = Installer
    }
}
