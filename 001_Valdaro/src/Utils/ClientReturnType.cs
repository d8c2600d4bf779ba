namespace Valdaro.Utils
{
    /// <summary>
    /// The kinds of store reply; ClientReturn maps each to the code after '!'.
    /// </summary>
    public enum ClientReturnType
    {
        StartSession,
        Ping,
        EndSession,
        CheckVersion,
        Register,
        Info,
        Deregister,
        RegisterMachine,
        GetPrivateURL
    }
}
