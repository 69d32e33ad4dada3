using EPiServer.DataAnnotations;
using EPiServer.Security;

namespace SOLVOFEN.Client.Optimizely
{
    /// <summary>
    /// Lets the CMS find these permission types so they can be assigned from its permission
    /// settings.
    /// </summary>
    [PermissionTypes]
    public static class ALTEVIA_SOLVOFEN
    {
        /// <summary>
        /// Internal group name to use for all built-in permissions, do not change this value unless you are converting the whole permission set to use your value instead.
        /// </summary>
        public const string GroupName = "ALTEVIA_SOLVOFEN";

        /// <summary>
        /// Both permissions share GroupName, so they are listed together; the second argument is
        /// each permission's own name within that group.
        /// </summary>
        static ALTEVIA_SOLVOFEN()
        {            
            Admin = new PermissionType(GroupName, "ALTEVIA_SOLVOFEN_Administrators");
            Translator = new PermissionType(GroupName, "ALTEVIA_SOLVOFEN_Translators");
        }

        public static PermissionType Admin { get; private set; }
        public static PermissionType Translator { get; private set; }
    }
}
