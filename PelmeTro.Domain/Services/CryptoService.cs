using System.Security.Cryptography;
using System.Text;
using PelmeTro.Contracts;
using PelmeTro.Domain.Abstractions;

namespace PelmeTro.Domain.Services;

/// <summary>
/// ECDsa P-256 signing with an agent's key, held as base64 PKCS#8.
/// </summary>
public class CryptoService : ICryptoService
{
    /// <summary>
    /// Signs the document's DID (its registry Status is not signed) and stores the base64 signature.
    /// </summary>
    public void SignDdo(DdoModel ddo, string privateKey)
    {
        using var ecdsa = ECDsa.Create();
        ecdsa.ImportPkcs8PrivateKey(Convert.FromBase64String(privateKey), out _);
        var signature = ecdsa.SignData(Encoding.UTF8.GetBytes(ddo.Did), HashAlgorithmName.SHA256);
        ddo.Signature = Convert.ToBase64String(signature);
    }
}
