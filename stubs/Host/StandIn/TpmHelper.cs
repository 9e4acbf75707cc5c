// Stand-in for the agent's TPM helper plug-in (not here): the TPM status comes from the machine
// data file; data is signed with an RSA key made when the helper starts. See README.
using System.Security.Cryptography;
using System.Text;
using Torritix.SupportAssist.Client.AgentContracts;

namespace Torritix.SupportAssist.Client.StandIn
{
    public class TpmHelper : ITpmHelper
    {
        private readonly MachineData data;
        private readonly RSA key = RSA.Create(2048);

        public TpmHelper(MachineData data)
        {
            this.data = data;
        }

        public Task<Tuple<bool, string>> CheckTpmStatusAsync(bool refresh) =>
            Task.FromResult(Tuple.Create(data.Tpm.Present, data.Tpm.Status ?? (data.Tpm.Present ? "Ready" : "NotPresent")));

        /// <summary>The base64 SHA-256 RSA signature of the text, or null without a TPM.</summary>
        public Task<string> GetSignedDataAsync(string text) =>
            Task.FromResult(data.Tpm.Present ? Convert.ToBase64String(key.SignData(Encoding.UTF8.GetBytes(text), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)) : null);

        /// <summary>Checks a signature made by this helper.</summary>
        public bool Verify(string text, string signature) =>
            key.VerifyData(Encoding.UTF8.GetBytes(text), Convert.FromBase64String(signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    }
}
