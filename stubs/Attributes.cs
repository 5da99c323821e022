// Stand-in for the host platform (Meldevia365): the attributes the module's controllers carry.
// The host reads them; this stand-in only records their arguments and enforces nothing.
using System;
using Meldevia365.BLL.Objects;

namespace Meldevia365.BLL.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class APIVersionAttribute : Attribute
    {
        public APIVersionAttribute(string module, string version, bool isDefault, bool isDeprecated, string featureSetting, string description = null)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public class MeldeviaRoleMembersOnlyAttribute : Attribute
    {
        public MeldeviaRoleMembersOnlyAttribute(params MeldeviaRole[] roles)
        {
        }
    }
}

namespace Meldevia365.BLL.WebApiFilters
{
    [AttributeUsage(AttributeTargets.Method)]
    public class EnableSelectExpandAttribute : Attribute
    {
        public Type ResponseType { get; set; }
    }
}
