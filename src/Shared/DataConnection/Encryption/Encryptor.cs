using System;
using System.Security.Cryptography;
using System.Text;

namespace Melradex.Shared.DataConnection.Encryption
{
    /// <summary>
    /// Reads passwords stored encrypted in intools.ini: Base64 of a DPAPI blob, machine scope.
    /// </summary>
    public static class Encryptor
    {
        public static string Decrypt(string text)
        {
            byte[] clear = ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.LocalMachine);
            return Encoding.UTF8.GetString(clear);
        }
    }
}
