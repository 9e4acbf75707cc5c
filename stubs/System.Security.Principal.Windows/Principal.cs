// Stand-in for System.Security.Principal.Windows: the framework's WindowsIdentity and
// SecurityIdentifier throw on Linux. Holds only the members the plug-in uses.
namespace System.Security.Principal
{
    /// <summary>A security identifier kept as its string form.</summary>
    public sealed class SecurityIdentifier
    {
        public SecurityIdentifier(string sddlForm)
        {
            Value = sddlForm;
        }

        public string Value { get; }

        public override bool Equals(object obj) => obj is SecurityIdentifier other && other.Value == Value;

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value;
    }

    /// <summary>A user identity: the account name and its security identifier.</summary>
    public class WindowsIdentity : IDisposable
    {
        public WindowsIdentity(string name, SecurityIdentifier user)
        {
            Name = name;
            User = user;
        }

        public string Name { get; }

        public SecurityIdentifier User { get; }

        public void Dispose()
        {
        }
    }
}
