// Stand-in for the host platform (Meldevia365): its roles and its principal.
using System;

namespace Meldevia365.BLL.Objects
{
    public enum MeldeviaRole
    {
        ModuleAdministrator,
        MeldeviaAccountAnonymous,
        Global_Admins,
        GovernMetadataAdmins,
        ReadOnlyLibraryAdministrators
    }

    public class MeldeviaPrincipal
    {
        public int PrincipalID { get; set; }
        public int Type { get; set; }
        public string DisplayName { get; set; }
        public Guid? GroupId { get; set; }
        public string LoginName { get; set; }
        public string Email { get; set; }
    }
}
