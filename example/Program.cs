using System;
using System.Security.Cryptography.X509Certificates;

// Plays the native caller's part: lists the certificates with a UID and a CN into a std.set2, then,
// given a UID, finds that certificate by its UID and again by its subject.
internal class Program
{
    static unsafe void Main(String[] args)
    {
        std.set2 set = new std.set2();

        if (CCertificateLister_DotNet.getCertificates(&set) == true)
        {
            for (std.impl.pair2* p = set.begin(); p != set.end(); ++p)
            {
                Console.WriteLine(new String(p->first) + ", " + new String(p->second));
            }
        }
        else
        {
            Console.WriteLine("The store holds no certificate with a UID and a CN.");
        }

        if (args.Length == 0)
        {
            return;
        }

        X509Certificate2 x509;
        fixed (char* uid = args[0])
        {
            x509 = CCertificateLister_DotNet.findCertificateByUID(uid);
        }

        if (x509 == null)
        {
            Console.WriteLine("No certificate has the UID " + args[0] + ".");
            return;
        }
        Console.WriteLine("By UID: " + x509.Subject);

        fixed (char* subj = x509.Subject)
        {
            x509 = CCertificateLister_DotNet.findCertificateBySubject(subj);
        }
        Console.WriteLine("By subject: " + x509.Thumbprint);
    }
}
