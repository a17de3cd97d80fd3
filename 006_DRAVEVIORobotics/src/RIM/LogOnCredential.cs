/*
 * Carries a user name and password pair, either validated from the caller or filled with fixed
 * defaults.
 */
using System;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Represents a logon credential. E.g. to create users
    /// </summary>
    public sealed class LogOnCredential
    {
        public LogOnCredential(string userName, string password)
        {
            // Empty or whitespace-only values are rejected here too, and are reported as
            // ArgumentNullException.
            if ( String.IsNullOrWhiteSpace(userName) ) throw new ArgumentNullException("userName");
            if ( String.IsNullOrWhiteSpace(password)) throw new ArgumentNullException("password");

            UserName = userName;
            Password = password;
        }
        
        public LogOnCredential()
        {
            UserName = "Default User";
            Password = "<default-password>"; 
        }

        public string UserName {get;private set;}
        /// <summary>
        /// The password can be read only inside this assembly, so outside code sees just the user
        /// name.
        /// </summary>
        internal string Password {get;private set;}

    }
}
