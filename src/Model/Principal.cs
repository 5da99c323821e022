/*
 * The module's own copy of a principal: id, type, names, email and group id. The parameterless
 * constructor lets JSON deserialization build one, as PrincipalSchema does with
 * ToObject<Principal>.
 */
using System;
using Meldevia365.BLL.Objects;

namespace GovernMetadata.Model.Model
{
    public class Principal
    {
        public Principal()
        {
        }

        /// <summary>
        /// Copies the host principal's fields; a null principal throws a NullReferenceException
        /// here.
        /// </summary>
        public Principal(MeldeviaPrincipal principal)
            : this(principal.PrincipalID, principal.LoginName, principal.DisplayName, principal.Email, principal.GroupId, principal.Type)
        {
        }

        public Principal(int principalId, string loginName, string displayName, string email, Guid? groupId, int type)
        {
            PrincipalID = principalId;
            LoginName = loginName;
            DisplayName = displayName;
            Email = email;
            GroupId = groupId;
            Type = type;
        }

        public int PrincipalID { get; set; }
        public int Type { get; set; }
        public string DisplayName { get; set; }
        public Guid? GroupId { get; set; }
        public string LoginName { get; set; }
        public string Email { get; set; }
    }
}
