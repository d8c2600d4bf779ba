using System;

namespace Valdaro.MyValdaro
{
  /// <summary>
  /// myValdaro exception indicating that the credentials provided for login
  /// are invalid.  This is an auth failure; the login credentials might not match 
  /// our internal security server, or the data might not be in the correct format.
  /// </summary>
  public class InvalidMyValdaroCredentialsException : MyValdaroException
  {
    /// <summary>
    /// Constructor - auth failure
    /// </summary>
    internal InvalidMyValdaroCredentialsException() 
      : base("Invalid MyValdaro Credentials") { }
  }
  /// <summary>
  /// myValdaro exception indicating that there was a socket error 
  /// in communicating with the server
  /// </summary>
  public class MyValdaroConnectionException : MyValdaroException
  {
    /// <summary>
    /// Constructor - connection error
    /// </summary>
    internal MyValdaroConnectionException(Exception innerException)
      : base("myValdaro: unable to connect", innerException) { }
  }
  /// <summary>
  /// myValdaro exception indicating there were difficulties reading or writing
  /// data to the MyValdaro database or dynamically generating network files.
  /// </summary>
  public class MyValdaroDataException : MyValdaroException
  {
    /// <summary>
    /// Constructor - data error
    /// </summary>
    internal MyValdaroDataException(Exception innerException)
      : base("myValdaro: data error", innerException) { }
  }
  /// <summary>
  /// myValdaro exception indicating that the operation requested can't be executed
  /// because the Valdaro system hasn't been configured for MyValdaro data.
  /// </summary>
  public class MyValdaroConfigurationException : MyValdaroException
  {
    /// <summary>
    /// Constructor - configuration error
    /// </summary>
    internal MyValdaroConfigurationException()
      : base("myValdaro: configuration error") { }
  }
}
