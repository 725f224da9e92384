namespace USBRecoveryCreator.Utilities
{
    /// <summary>
    /// Screen on which a download failed.
    /// </summary>
    public enum FailureSection
    {
        OrderSelected
    }

    /// <summary>
    /// Exit codes of a command-line run.
    /// </summary>
    public enum applicationExitCode
    {
        Success = 0,
        Failure = 1
    }

    /// <summary>
    /// Sizes in bytes.
    /// </summary>
    public enum FileSizeInBytes
    {
        Gigabyte = 1073741824
    }
}
