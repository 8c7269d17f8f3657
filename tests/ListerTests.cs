/*
 * Three self-signed certificates are created once in the user's store by a class fixture and
 * removed when it is disposed. The tests run the lister's static methods against them: reading the
 * UID and CN, filtering the store, filling the native-style set in order, and finding a
 * certificate by UID or by subject. A prefix unique to each run tells the tests' certificates
 * apart from any others in the store.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

// Adds the tests' own certificates to the current user's My store, where the lister looks, and
// removes them afterwards. The store may hold others, so the tests assert on their own entries only.
public class StoreCertificates : IDisposable
{
    /// <summary>
    /// The GUID makes each run's names unique, so entries left from an earlier run or put there by
    /// others cannot match.
    /// </summary>
    public readonly String Prefix = "tests-" + Guid.NewGuid().ToString("N") + "-";
    public readonly X509Certificate2 Amy;
    public readonly X509Certificate2 Bob;
    public readonly X509Certificate2 CNOnly;

    public StoreCertificates()
    {
        // Bob goes in first, so that the set has to order the pairs itself.
        Bob = Make(Prefix + "bob", "Bob");
        Amy = Make(Prefix + "amy", "Amy Adams");
        // CNOnly has no UID, so its prefix goes in the CN; the set test would then still catch it
        // if it wrongly showed up.
        CNOnly = Make(null, Prefix + "cn-only");
    }

    X509Certificate2 Make(String uid, String cn)
    {
        X500DistinguishedNameBuilder name = new X500DistinguishedNameBuilder();
        // With a null uid the subject holds only the CN.
        if (uid != null)
        {
            name.Add("0.9.2342.19200300.100.1.1", uid);
        }
        name.AddCommonName(cn);

        using (RSA key = RSA.Create(2048))
        using (X509Store store = new X509Store())
        {
            CertificateRequest req = new CertificateRequest(name.Build(), key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // Validity runs from a day before now to a day after, so the certificate is current
            // while the tests run.
            X509Certificate2 x509 = req.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            store.Open(OpenFlags.ReadWrite);
            store.Add(x509);
            return x509;
        }
    }

    public void Dispose()
    {
        using (X509Store store = new X509Store())
        {
            store.Open(OpenFlags.ReadWrite);
            // The fixture's own three certificates go out in one call.
            store.RemoveRange(new X509Certificate2Collection(new[] { Amy, Bob, CNOnly }));
        }
    }
}

public unsafe class ListerTests : IClassFixture<StoreCertificates>
{
    readonly StoreCertificates _certs;

    public ListerTests(StoreCertificates certs)
    {
        _certs = certs;
    }

    [Fact]
    public void getUIDAndCN_reads_both_and_refuses_a_subject_without_UID()
    {
        String uid = null;
        String cn = null;

        Assert.True(CCertificateLister_DotNet.getUIDAndCN(_certs.Amy, ref uid, ref cn));
        Assert.Equal(_certs.Prefix + "amy", uid);
        Assert.Equal("Amy Adams", cn);

        // After a false result, uid and cn are not checked.
        Assert.False(CCertificateLister_DotNet.getUIDAndCN(_certs.CNOnly, ref uid, ref cn));
    }

    [Fact]
    public void getCertificatesFromStore_keeps_only_certificates_with_UID_and_CN()
    {
        X509Certificate2Collection col = new X509Certificate2Collection();
        using (X509Store store = new X509Store())
        {
            store.Open(OpenFlags.ReadOnly);
            Assert.True(CCertificateLister_DotNet.getCertificatesFromStore(store, ref col));
        }

        // Single, not just non-empty: Amy must appear exactly once in the result.
        Assert.Single(col.Find(X509FindType.FindByThumbprint, _certs.Amy.Thumbprint, false));
        // CNOnly has a CN but no UID, so it must be left out.
        Assert.Empty(col.Find(X509FindType.FindByThumbprint, _certs.CNOnly.Thumbprint, false));
    }

    [Fact]
    public void getCertificates_fills_the_set_in_order()
    {
        std.set2 set = new std.set2();
        Assert.True(CCertificateLister_DotNet.getCertificates(&set));

        List<String> ours = new List<String>();
        for (std.impl.pair2* p = set.begin(); p != set.end(); ++p)
        {
            String uid = new String(p->first);
            String cn = new String(p->second);
            // The prefix is matched in either field, so CNOnly would be caught through its CN.
            if (uid.StartsWith(_certs.Prefix) == true || cn.StartsWith(_certs.Prefix) == true)
            {
                ours.Add(uid + "|" + cn);
            }
        }

        // Amy comes before Bob although Bob was added first, because "…amy" sorts ordinally before
        // "…bob".
        Assert.Equal(new[] { _certs.Prefix + "amy|Amy Adams", _certs.Prefix + "bob|Bob" }, ours);
    }

    [Fact]
    public void findCertificateByUID_finds_it_and_gives_null_for_an_unknown_UID()
    {
        // Pinning yields null-terminated char pointers, the form a native caller passes.
        fixed (char* uid = _certs.Prefix + "amy")
        fixed (char* unknown = _certs.Prefix + "nobody")
        {
            Assert.Equal(_certs.Amy.Thumbprint, CCertificateLister_DotNet.findCertificateByUID(uid).Thumbprint);
            Assert.Null(CCertificateLister_DotNet.findCertificateByUID(unknown));
        }
    }

    [Fact]
    public void findCertificateBySubject_finds_it_and_gives_null_for_an_unknown_subject()
    {
        fixed (char* subject = _certs.Amy.Subject)
        fixed (char* unknown = "CN=" + _certs.Prefix + "nobody")
        {
            Assert.Equal(_certs.Amy.Thumbprint, CCertificateLister_DotNet.findCertificateBySubject(subject).Thumbprint);
            Assert.Null(CCertificateLister_DotNet.findCertificateBySubject(unknown));
        }
    }
}
