using PelmeTro.Contracts;

namespace PelmeTro.Domain.Abstractions;

/// <summary>
/// Cryptographic operations on agent documents.
/// </summary>
public interface ICryptoService
{
    /// <summary>Signs the document with the private key and sets its Signature.</summary>
    void SignDdo(DdoModel ddo, string privateKey);
}
