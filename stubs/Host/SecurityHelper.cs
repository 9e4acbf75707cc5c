// Stand-in for the agent host's SecurityHelper library (not here). Authenticode does not exist
// here: a file's or process's certificate is taken as valid when the file, or the process's
// executable, exists. See README.
namespace Torritix.SupportAssist.Client.SecurityHelper
{
    public interface ICertificateUtility
    {
        bool ValidateFileCertificate(string filePath);
        bool ValidateProcessCertificate(string processId);
    }

    public class CertificateUtility : ICertificateUtility
    {
        public bool ValidateFileCertificate(string filePath) => !string.IsNullOrEmpty(filePath) && File.Exists(filePath);

        public bool ValidateProcessCertificate(string processId)
        {
            if (string.IsNullOrEmpty(processId))
            {
                return false;
            }
            string executable = new FileInfo($"/proc/{processId}/exe").LinkTarget;
            return ValidateFileCertificate(executable);
        }
    }

    /// <summary>Registered by the plug-in, never called by it.</summary>
    public interface IEncryptionDecryption
    {
    }

    public class EncryptionDecryption : IEncryptionDecryption
    {
    }
}

namespace Torritix.SupportAssist.Client.SystemInformation.Interfaces
{
    /// <summary>Registered by the plug-in, never called by it.</summary>
    public interface IDeviceDetailsProvider
    {
    }

    /// <summary>Registered by the plug-in, never called by it.</summary>
    public interface IDllImports
    {
    }
}

namespace Torritix.SupportAssist.Client.SystemInformation
{
    using Torritix.SupportAssist.Client.SystemInformation.Interfaces;

    public class WindowsDeviceDetailsProvider : IDeviceDetailsProvider
    {
    }

    public class DllImports : IDllImports
    {
    }
}
