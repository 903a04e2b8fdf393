/*
 * Exercises publishing a DDO for stored agents. With a base64 PKCS#8 key, the DDO is signed over
 * the DID's UTF-8 bytes with ECDSA P-256 and SHA-256. With a stored value that is not a usable
 * key, it is stored unsigned. An unknown DID is refused and nothing is stored, and published DDOs
 * read back as Pending.
 */
using System.Security.Cryptography;
using System.Text;
using PelmeTro.Contracts;
using PelmeTro.Domain.Abstractions;

namespace PelmeTro.Infrastructure.Tests;

public class LocalDidRegistryTests
{
    [Fact]
    public async Task PublishDdo_SignsWithTheAgentsKeyAndStoresItPending()
    {
        await using var host = await TestHost.CreateAsync();
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var agent = TestHost.NewAgent("Alice");
        // The key is stored as plain base64 PKCS#8, the form under which the test expects the
        // registry to find a signing key.
        agent.PrivateKeyEncrypted = Convert.ToBase64String(key.ExportPkcs8PrivateKey());
        agent.PublicKey = Convert.ToBase64String(key.ExportSubjectPublicKeyInfo());
        await host.Get<IAgentRepository>().AddAsync(agent);
        var registry = host.Get<IDidRegistry>();

        // Confirmed is passed in, yet the read-back below expects Pending, so the registry sets
        // the status itself.
        await registry.PublishDdoAsync(new DdoModel { Did = agent.Did, Status = DdoStatus.Confirmed });

        var ddo = await registry.GetDdoAsync(agent.Did);
        Assert.Equal(DdoStatus.Pending, ddo?.Status);
        using var verifier = ECDsa.Create();
        verifier.ImportSubjectPublicKeyInfo(Convert.FromBase64String(agent.PublicKey), out _);
        // Verification uses the DID string alone as the payload, so the signature covers the DID,
        // not the whole DDO.
        Assert.True(verifier.VerifyData(Encoding.UTF8.GetBytes(agent.Did),
            Convert.FromBase64String(ddo!.Signature!), HashAlgorithmName.SHA256));
    }

    [Fact]
    public async Task PublishDdo_StoresUnsignedWithoutAKeyAndRefusesAnUnknownDid()
    {
        await using var host = await TestHost.CreateAsync();
        var registry = host.Get<IDidRegistry>();
        // Neither stored value is a usable key, yet both must still publish, only without a
        // signature; agent names come from the value's length so the two agents differ.
        foreach (var storedKey in new[] { "ENCRYPTED", "" })
        {
            var agent = TestHost.NewAgent($"Agent{storedKey.Length}");
            agent.PrivateKeyEncrypted = storedKey;
            await host.Get<IAgentRepository>().AddAsync(agent);

            await registry.PublishDdoAsync(new DdoModel { Did = agent.Did });

            var ddo = await registry.GetDdoAsync(agent.Did);
            Assert.Equal(agent.Did, ddo?.Did);
            Assert.Null(ddo?.Signature);
        }

        // An unknown DID throws, and the lookup afterwards shows nothing was stored for it.
        await Assert.ThrowsAsync<InvalidOperationException>(
            () => registry.PublishDdoAsync(new DdoModel { Did = "did:test:unknown" }));
        Assert.Null(await registry.GetDdoAsync("did:test:unknown"));
    }
}
