// Stand-in for Optimizely CMS's security: permission types, access levels and the current principal.
using System;
using System.Security.Claims;
using EPiServer.ServiceLocation;
using Microsoft.AspNetCore.Http;

namespace EPiServer.Security
{
    public class PermissionType
    {
        public PermissionType(string groupName, string name)
        {
            GroupName = groupName;
            Name = name;
        }

        public string GroupName { get; }
        public string Name { get; }
    }

    public enum AccessLevel
    {
        FullAccess
    }

    public static class PrincipalInfo
    {
        // The user of the request being served, else nobody.
        public static ClaimsPrincipal CurrentPrincipal =>
            ServiceLocator.Current.GetInstance<IHttpContextAccessor>().HttpContext?.User ?? new ClaimsPrincipal(new ClaimsIdentity());
    }
}

namespace EPiServer.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PermissionTypesAttribute : Attribute
    {
    }
}
