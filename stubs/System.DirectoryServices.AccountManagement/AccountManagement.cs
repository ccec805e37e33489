// Stand-in for System.DirectoryServices.AccountManagement, which Mono lacks. Windows' local groups are the
// host that it would manage: here no group is known, so FindByIdentity finds none. Only the members that
// ConfiguratorPerfCounters calls; referenced instead of the framework assembly when not building on Windows.
using System;
using System.Collections.ObjectModel;
using System.Security.Principal;

namespace System.DirectoryServices.AccountManagement
{
    /// <summary>The kind of store of the principals.</summary>
    public enum ContextType
    {
        Machine,
        Domain,
        ApplicationDirectory
    }

    /// <summary>The scope of a group.</summary>
    public enum GroupScope
    {
        Local,
        Global,
        Universal
    }

    /// <summary>The store of the principals.</summary>
    public class PrincipalContext : IDisposable
    {
        /// <summary>Opens the store of the machine or domain.</summary>
        public PrincipalContext(ContextType contextType, string name)
        {
        }

        /// <summary>Closes the store.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>A user or group.</summary>
    public abstract class Principal : IDisposable
    {
        /// <summary>Gets the security identifier.</summary>
        public SecurityIdentifier Sid { get; protected set; }

        /// <summary>Saves the changes to the store.</summary>
        public void Save()
        {
        }

        /// <summary>Releases the principal.</summary>
        public void Dispose()
        {
        }
    }

    /// <summary>A group.</summary>
    public class GroupPrincipal : Principal
    {
        /// <summary>Gets whether the group is a security group.</summary>
        public bool? IsSecurityGroup { get; protected set; }

        /// <summary>Gets the scope of the group.</summary>
        public GroupScope? GroupScope { get; protected set; }

        /// <summary>Gets the members of the group.</summary>
        public PrincipalCollection Members { get; } = new PrincipalCollection();

        /// <summary>Finds the group of the identity: the stand-in knows no group.</summary>
        public static GroupPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            return null;
        }
    }

    /// <summary>The members of a group.</summary>
    public class PrincipalCollection : Collection<Principal>
    {
        /// <summary>Gets whether the members can be changed.</summary>
        public bool IsReadOnly
        {
            get { return false; }
        }
    }

    /// <summary>Thrown when the principal is already in the store.</summary>
    public class PrincipalExistsException : Exception
    {
    }
}
