/*
 * Describes which token a caller wants: the resource it is for, an optional api version and,
 * through the nested subclass chosen, the grant type. The base constructor is private, so only the
 * nested DelegatePermissions and ApplicationPermissions can derive from it. ResourcePath and
 * AuthenticationVersion wrap strings, and the static ResourcePaths and AuthenticationVersions hand
 * out preset values. The client factory reads Resource.Value, compares AuthVersion with Default
 * and checks the subclass to choose the grant.
 */
using System;

namespace GovernMetadata.BLL.V1.Domain.Features.Proxy.Authentication
{
    public abstract class O365Authentication
    {
        #region resourcePath class
        /// <summary>
        /// The constructor is public, so callers may pass any resource string besides the presets.
        /// </summary>
        public class ResourcePath
        {
            public string Value { get; private set; }

            public ResourcePath(string value)
            {
                this.Value = value;
            }

            /// <summary>
            /// A ResourcePath built with a null value throws NullReferenceException here.
            /// </summary>
            public override string ToString()
            {
                return Value.ToString();
            }
        }
        #region static resource paths
        public static class ResourcePaths
        {
            /// <summary>
            /// Each read builds a new instance and Equals is not overridden, so two reads are not
            /// equal by reference; compare Value instead.
            /// </summary>
            public static ResourcePath Graph => new ResourcePath("https://graph.microsoft.com");
            public static ResourcePath Yammer => new ResourcePath("https://www.yammer.com");
        }
        #endregion
        #endregion

        #region AuthenticationVersion class
        public class AuthenticationVersion
        {
            public string Value { get; private set; }

            /// <summary>
            /// The constructor is internal, so code outside this assembly can only use the versions
            /// AuthenticationVersions supplies.
            /// </summary>
            internal AuthenticationVersion(string value)
            {
                this.Value = value;
            }

            public override string ToString()
            {
                return Value.ToString();
            }
        }
        #region static authentication versions
        public static class AuthenticationVersions
        {
            /// <summary>
            /// Null stands for "no version", which makes the factory leave the api-version
            /// parameter off the token URL.
            /// </summary>
            public static AuthenticationVersion Default => null;
            public static AuthenticationVersion V1_0 => new AuthenticationVersion("1.0");
        }
        #endregion
        #endregion

        /// <summary>
        /// Null when Default was passed.
        /// </summary>
        public AuthenticationVersion AuthVersion { get; }
        public ResourcePath Resource { get; }

        public string GrantType { get; }
        public string ClientId { get; }
        public string ClientKey { get; }

        /// <summary>
        /// The resource is not checked here; a null one fails only when the factory reads
        /// Resource.Value.
        /// </summary>
        private O365Authentication(AuthenticationVersion authVersion, ResourcePath resource)
        {
            this.AuthVersion = authVersion;
            this.Resource = resource;
        }

        public class DelegatePermissions : O365Authentication
        {
            public string Username { get; }
            public string Password { get; }

            /// <summary>
            /// Creates an O365 authentication object that should be used for delegate permissions acquirement.
            /// </summary>
            /// <param name="authVersion">The authentication version (use Default if you are unsure)</param>
            /// <param name="resource">The resource the token is for</param>
            /// <param name="username">User username, typically (but not necessarily) in the form of an email.</param>
            /// <param name="password">The user password.</param>
            public DelegatePermissions(AuthenticationVersion authVersion, ResourcePath resource, string username, string password) : base(authVersion, resource)
            {
                this.Username = username;
                this.Password = password;

                // IsNullOrEmpty lets whitespace through, so a username of " " is accepted and the
                // construction succeeds.
                if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
                    throw new Exception("Invalid username or password");
            }
        }

        /// <summary>
        /// Carries no user data; the factory sends a client credentials grant for it.
        /// </summary>
        public class ApplicationPermissions : O365Authentication
        {
            /// <summary>
            /// Creates an O365 authentication object that should be used for application (client credentials) permissions acquirement.
            /// </summary>
            /// <param name="authVersion">The authentication version (use Default if you are unsure)</param>
            /// <param name="resource">The resource the token is for</param>
            public ApplicationPermissions(AuthenticationVersion authVersion, ResourcePath resource) : base(authVersion, resource)
            {
            }
        }
    }
}
