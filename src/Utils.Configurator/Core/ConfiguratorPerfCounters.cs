/*
 * Grants or revokes an IIS application pool identity's read access to the IIS configuration
 * directory, and adds it to or removes it from the built-in Performance Monitor Users group. The
 * static lookup finds the pool name used by the "/BOSS" application. An instance is then built
 * from that name, and FullApplicationPoolName turns it into the "IIS AppPool\" account name. That
 * account name drives both the ACL change and the SID lookup, which in turn locates the local
 * group principal to add or remove. Exceptions are swallowed throughout and reported only as false
 * or ModifyGroupResult.None, or as Exists for PrincipalExistsException.
 */
using Microsoft.Web.Administration;
using System;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using GroupPrincipal = System.DirectoryServices.AccountManagement.GroupPrincipal;
using Principal = System.DirectoryServices.AccountManagement.Principal;

namespace PelsaVik.Utils.Config
{
    /// <summary>
    /// With None, ModifyAppPoolAccountToPerformanceMonitorUsersGroup leaves membership untouched.
    /// ChangeReadDirectoryPermission, given None, still writes back the unchanged ACL and returns
    /// true.
    /// </summary>
    internal enum ModifyGroupOperation
    {
        None,
        Add,
        Remove
    }

    /// <summary>
    /// None stands for several cases: a failure, a missing SID or group, a read-only member
    /// collection, or a None operation.
    /// </summary>
    internal enum ModifyGroupResult
    {
        None,
        Added,
        Exists,
        Removed,
        NotExists
    }

    internal sealed class ConfiguratorPerfCounters
    {
        /// <summary>
        /// Gets the name of the boss application pool.
        /// </summary>
        internal static string GetBOSSApplicationPoolName()
        {
            // Any exception while reading the IIS server configuration is swallowed, so callers
            // get string.Empty both on failure and when no site has the application.
            try
            {
                using (var serverManager = new ServerManager())
                {
                    foreach (var site in serverManager.Sites)
                    {
                        // The indexer returns null for a site without this path, so the first site
                        // in enumeration order that has "/BOSS" decides the pool name.
                        var application = site.Applications["/BOSS"];
                        if (application != null)
                        {
                            return application.ApplicationPoolName;
                        }
                    }
                }
            }
            catch
            {
            }

            return string.Empty;
        }

        #region [Private variables]

        private readonly string _applicationPoolName = string.Empty;

        #endregion

        #region [ __ ctor __ ]

        /// <summary>
        /// The name must not be null: FullApplicationPoolName calls IndexOf on it, and the
        /// permission methods evaluate that property as an argument outside any try.
        /// </summary>
        internal ConfiguratorPerfCounters(string applicationPoolName)
        {
            _applicationPoolName = applicationPoolName;
        }

        #endregion

        #region [ External Methods ]

        /// <summary>
        /// Returns true only when the configuration directory exists and the modified ACL was
        /// written back.
        /// </summary>
        internal bool SetPermissionsToConfigDirectory()
        {
            return ChangeReadDirectoryPermission(IISConfigurationDirectoryPath, FullApplicationPoolName, ModifyGroupOperation.Add);
        }

        internal bool RemovePermissionsToConfigDirectory()
        {
            return ChangeReadDirectoryPermission(IISConfigurationDirectoryPath, FullApplicationPoolName, ModifyGroupOperation.Remove);
        }

        /// <summary>
        /// Resolves the pool account to a SID and finds the local group principal with that SID. It
        /// also finds the Performance Monitor Users group, then hands all three to the add or
        /// remove helper.
        /// </summary>
        internal ModifyGroupResult ModifyAppPoolAccountToPerformanceMonitorUsersGroup(ModifyGroupOperation operation)
        {
            var result = ModifyGroupResult.None;

            try
            {
                using (var context = new PrincipalContext(ContextType.Machine, Environment.MachineName))
                {
                    if (context != null)
                    {
                        // Null when the account name does not map to a SID, which leaves the
                        // result at None.
                        var appPoolSID = GetAppPoolSecurityIdentifier();

                        if ((appPoolSID != null) && !string.IsNullOrEmpty(appPoolSID.Value))
                        {
                            using (var appPoolGroup = GroupPrincipal.FindByIdentity(context, appPoolSID.Value))
                            {
                                if (appPoolGroup != null)
                                {
                                    var perfMonToServices = new SecurityIdentifier(WellKnownSidType.BuiltinPerformanceMonitoringUsersSid,
                                                                                   null);

                                    // perfMonGroup may be null if the lookup fails; both helpers
                                    // return None in that case.
                                    using (var perfMonGroup = GroupPrincipal.FindByIdentity(context, perfMonToServices.Value))
                                    {
                                        switch (operation)
                                        {
                                            case ModifyGroupOperation.Add:
                                                result = AddAppPoolAccountToPerformanceMonitorUsersGroup(perfMonGroup, appPoolGroup, appPoolSID);
                                                break;

                                            case ModifyGroupOperation.Remove:
                                                result = RemoveAppPoolAccountToPerformanceMonitorUsersGroup(perfMonGroup, appPoolGroup, appPoolSID);
                                                break;

                                            case ModifyGroupOperation.None:
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (PrincipalExistsException)
            {
                // Thrown when the principal is already a member, so a duplicate add still reports
                // Exists.
                result = ModifyGroupResult.Exists;
            }
            catch
            {
            }

            return result;
        }

        #endregion

        #region [ External Properties ]

        internal string FullApplicationPoolName
        {
            get
            {
                // The check is case-sensitive and matches the prefix anywhere in the name. For
                // example, "DefaultAppPool" becomes "IIS AppPool\DefaultAppPool", while "IIS
                // AppPool\DefaultAppPool" is returned unchanged.
                return _applicationPoolName.IndexOf("IIS AppPool\\") == -1
                     ? "IIS AppPool\\" + _applicationPoolName
                     : _applicationPoolName;
            }
        }

        internal static string IISConfigurationDirectoryPath
        {
            get
            {
                // For a system directory of C:\Windows\system32 this yields
                // C:\Windows\system32\inetsrv\config.
                return string.Format("{0}\\inetsrv\\config", Environment.SystemDirectory);
            }
        }

        #endregion

        #region [ Helper Methods ]

        /// <summary>
        /// True only for a local-scope security group whose SID equals appPoolSID. A null
        /// IsSecurityGroup or GroupScope counts as no match.
        /// </summary>
        private static bool IsAppPoolGroupPrincipal(Principal principal, SecurityIdentifier appPoolSID)
        {
            var groupPrincipal = principal as GroupPrincipal;

            if (groupPrincipal != null)
            {
                if (groupPrincipal.IsSecurityGroup.HasValue)
                {
                    if (groupPrincipal.IsSecurityGroup.Value)
                    {
                        if (groupPrincipal.GroupScope.HasValue)
                        {
                            if (groupPrincipal.GroupScope.Value == GroupScope.Local)
                            {
                                return groupPrincipal.Sid == appPoolSID;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Scans the existing members first, so a repeated add returns Exists without writing.
        /// Members.Add only stages the change, and Save commits it to the machine's account store.
        /// </summary>
        private static ModifyGroupResult AddAppPoolAccountToPerformanceMonitorUsersGroup(GroupPrincipal perfMonGroup, GroupPrincipal appPoolGroup, SecurityIdentifier appPoolSID)
        {
            if (perfMonGroup != null)
            {
                if (perfMonGroup.Members != null)
                {
                    foreach (var p in perfMonGroup.Members)
                    {
                        if (IsAppPoolGroupPrincipal(p, appPoolSID))
                        {
                            return ModifyGroupResult.Exists;
                        }
                    }

                    if (!perfMonGroup.Members.IsReadOnly)
                    {
                        perfMonGroup.Members.Add(appPoolGroup);
                        perfMonGroup.Save();
                        return ModifyGroupResult.Added;
                    }
                }
            }

            return ModifyGroupResult.None;
        }

        /// <summary>
        /// Membership is detected by SID. Returns NotExists when no match is found, Removed after a
        /// committed removal, and None when the group is null or its members are read-only.
        /// </summary>
        private static ModifyGroupResult RemoveAppPoolAccountToPerformanceMonitorUsersGroup(GroupPrincipal perfMonGroup, GroupPrincipal appPoolGroup, SecurityIdentifier appPoolSID)
        {
            if (perfMonGroup != null)
            {
                if (perfMonGroup.Members != null)
                {
                    bool isExists = false;
                    foreach (var p in perfMonGroup.Members)
                    {
                        if (IsAppPoolGroupPrincipal(p, appPoolSID))
                        {
                            isExists = true;
                            break;
                        }
                    }

                    if (isExists)
                    {
                        if (!perfMonGroup.Members.IsReadOnly)
                        {
                            perfMonGroup.Members.Remove(appPoolGroup);
                            perfMonGroup.Save();
                            return ModifyGroupResult.Removed;
                        }
                    }
                    else
                    {
                        return ModifyGroupResult.NotExists;
                    }
                }
            }

            return ModifyGroupResult.None;
        }

        /// <summary>
        /// Exceptions other than IdentityNotMappedException propagate to the caller, where
        /// ModifyAppPoolAccountToPerformanceMonitorUsersGroup catches them.
        /// </summary>
        private SecurityIdentifier GetAppPoolSecurityIdentifier()
        {
            SecurityIdentifier sid = null;

            try
            {
                sid = (SecurityIdentifier)(new NTAccount(FullApplicationPoolName)).Translate(typeof(SecurityIdentifier));

            }
            catch (IdentityNotMappedException)
            {

            }

            return sid;
        }

        /// <summary>
        /// Add writes two read rules, one inherited by subdirectories and one by files.
        /// NoPropagateInherit limits that inheritance to immediate children. Remove must match
        /// account, rights and flags to drop the same two rules.
        /// </summary>
        private static bool ChangeReadDirectoryPermission(string directory, string account, ModifyGroupOperation operation)
        {
            bool result = false;

            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(directory);

                if (directoryInfo.Exists)
                {
                    var readRights = FileSystemRights.Read;
                    var allowType = AccessControlType.Allow;
                    var dirSecurity = directoryInfo.GetAccessControl();

                    switch (operation)
                    {
                        case ModifyGroupOperation.Add:
                            dirSecurity.AddAccessRule(new FileSystemAccessRule(account, readRights, InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, allowType));
                            dirSecurity.AddAccessRule(new FileSystemAccessRule(account, readRights, InheritanceFlags.ObjectInherit, PropagationFlags.NoPropagateInherit, allowType));
                            break;

                        case ModifyGroupOperation.Remove:
                            dirSecurity.RemoveAccessRule(new FileSystemAccessRule(account, readRights, InheritanceFlags.ContainerInherit, PropagationFlags.NoPropagateInherit, allowType));
                            dirSecurity.RemoveAccessRule(new FileSystemAccessRule(account, readRights, InheritanceFlags.ObjectInherit, PropagationFlags.NoPropagateInherit, allowType));
                            break;

                        case ModifyGroupOperation.None:
                            break;
                    }

                    // Reached for every operation when the directory exists, so None rewrites the
                    // current ACL and still returns true.
                    directoryInfo.SetAccessControl(dirSecurity);
                    result = true;
                }
            }
            catch
            {
            }

            return result;
        }

        #endregion
    }
}
