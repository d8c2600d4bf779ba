/*
 * Typed store failures, each a ValdaroStoreException with a fixed message, so callers can catch
 * one outcome or the base type for all of them.
 */
namespace Valdaro.Utils
{
    /// <summary>
    /// Raised for status 1 on client registration, deregistration and authenticated info, for
    /// status 4 on deregistration, and for statuses 4 and 5 on machine registration.
    /// </summary>
    public class ValdaroStoreInvalidCredentialsException : ValdaroStoreException
    {
        public ValdaroStoreInvalidCredentialsException()
            : base("Unknown email or password")
        {
        }
    }

    public class ValdaroStoreUnregisteredUserException : ValdaroStoreException
    {
        public ValdaroStoreUnregisteredUserException()
            : base("Unregistered user")
        {
        }
    }

    public class ValdaroStoreTooManyClientsException : ValdaroStoreException
    {
        public ValdaroStoreTooManyClientsException()
            : base("Maximum number of clients has been exceeded")
        {
        }
    }

    public class ValdaroStoreNoLicenseException : ValdaroStoreException
    {
        public ValdaroStoreNoLicenseException()
            : base("No valid license")
        {
        }
    }

    public class ValdaroStoreDuplicateUserException : ValdaroStoreException
    {
        public ValdaroStoreDuplicateUserException()
            : base("Username has already been used")
        {
        }
    }

    
    
    public class ValdaroStoreRegisterException : ValdaroStoreException
    {
        public ValdaroStoreRegisterException()
            : base("Unable to register new user")
        {
        }
    }

    /// <summary>
    /// Raised for status 10, and VerifyUnauthenticatedClient turns it into a false result.
    /// </summary>
    public class ValdaroStoreAuthenticationRequiredException : ValdaroStoreException
    {
        public ValdaroStoreAuthenticationRequiredException()
            : base("Authentication required")
        {
        }
    }

    /// <summary>
    /// Shared by registration statuses 11, 12 and 13, and its message is worded for the user.
    /// </summary>
    public class ValdaroStoreSiteLicenseException : ValdaroStoreException
    {
        public ValdaroStoreSiteLicenseException()
            : base("Please contact your site administrator for assistance")
        {
        }
    }
}
