/*
 * Reads certificates from the default X509 store and keeps only those whose subject carries both a
 * user-ID attribute and a CN. Every path goes through getUIDAndCN: getCertificatesFromStore
 * collects the certificates it accepts, and the lookups by subject or user ID and the export of
 * (UID, CN) pairs into a native set search that filtered collection. The find methods and
 * getCertificates open the store read-only themselves and close it before returning. A second
 * class builds configured HttpWebRequest objects and holds fields for an HTTPS connection.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using std.impl;
#pragma warning disable 0168


internal partial class CCertificateLister_DotNet
{
    /// <summary>
    /// Appends each certificate in the already-open store that getUIDAndCN accepts; the result is
    /// true if rCol holds anything afterwards, including items it held before the call.
    /// </summary>
    public static Boolean getCertificatesFromStore(X509Store store, ref X509Certificate2Collection rCol)
    {
        X509Certificate2Enumerator rm_pEnumerator = store.Certificates.GetEnumerator();

        if (rm_pEnumerator.MoveNext() == true)
        {
            X509Certificate2 x509;
            string sUID = null;
            string sCN = null;
            do
            {
                x509 = rm_pEnumerator.Current;

                if (getUIDAndCN(x509, ref sUID, ref sCN) == true)
                {
                    rCol.Add(x509);
                }
            } while (rm_pEnumerator.MoveNext() == true);
        }

        return (rCol.Count > 0)  ?  true  :  false;
    }

    /// <summary>
    /// Inserts the (UID, CN) pair of each certificate whose subject has both; returns true only if
    /// rMap is non-empty afterwards, which counts anything already in it.
    /// </summary>
    public static unsafe Boolean getCertificatesFromStore(X509Store store, std.set2* rMap)
    {
        X509Certificate2Collection col = new X509Certificate2Collection();
        // Every certificate in col has already passed getUIDAndCN, so the call below sets sUID and
        // sCN again each time rather than leaving values from the previous certificate.
        getCertificatesFromStore(store, ref col);

        X509Certificate2Enumerator rm_pEnumerator = col.GetEnumerator();
        string sUID = null;
        string sCN = null;

        while (rm_pEnumerator.MoveNext() == true)
        {
            getUIDAndCN(rm_pEnumerator.Current, ref sUID, ref sCN);
            rMap->insert(sUID, sCN);
        }

        return (rMap->size() > 0)  ?  true  :  false;
    }

    /// <summary>
    /// certSubject must point to a null-terminated string. The search keeps only certificates with
    /// both UID and CN, compares the subject with exact, case-sensitive string equality, and
    /// returns the first match or null.
    /// </summary>
    public static unsafe X509Certificate2 findCertificateBySubject(char* certSubject)
    {
        X509Store store = new X509Store();
        X509Certificate2Enumerator rm_pEnumerator;

        store.Open(OpenFlags.ReadOnly);

        X509Certificate2 x509;
        X509Certificate2 x509Found = null;
        String subj;

        X509Certificate2Collection col = new X509Certificate2Collection();
        getCertificatesFromStore(store, ref col);

        subj = new string(certSubject);

        rm_pEnumerator = col.GetEnumerator();

        if (rm_pEnumerator.MoveNext() == true)
        {
            do
            {
                x509 = rm_pEnumerator.Current;

                if (x509.Subject == subj)
                {
                    x509Found = x509;
                    break;
                }

            } while (rm_pEnumerator.MoveNext() == true);
        }

        store.Close();

        return x509Found;
    }

    static String s_cryptoProvider    = "eToken Base Cryptographic Provider";
    /// <summary>
    /// These labels are matched against the trimmed text before the '=' of each comma-separated
    /// subject part, and the match is case-sensitive.
    /// </summary>
    static String s_UID_OID = "OID.0.9.2342.19200300.100.1.1";
    static String s_UID = "uid";
    static String s_UID_userId = "userId";
    static String s_CN = "CN";

    public static unsafe X509Certificate2 findCertificateByUID(char* wstrUID)
    {
        String sUID = null;
        String sCN  = null;
        X509Certificate2 x509Found = null;

        X509Store store = new X509Store();
        X509Certificate2Enumerator rm_pEnumerator;

        store.Open(OpenFlags.ReadOnly);

        X509Certificate2 x509;

        X509Certificate2Collection col = new X509Certificate2Collection();
        getCertificatesFromStore(store, ref col);

        rm_pEnumerator = col.GetEnumerator();

        if (rm_pEnumerator.MoveNext() == true)
        {
            String searchedUID = null;
            do
            {
                x509 = rm_pEnumerator.Current;
                searchedUID = new string(wstrUID);

                if (getUIDAndCN(x509, ref sUID, ref sCN) == true)
                {
                    // The UID value is taken untrimmed from after the '=', so the searched string
                    // has to match those characters exactly.
                    if (sUID == searchedUID)
                    {
                        x509Found = x509;
                        break;
                    }
                }
            } while (rm_pEnumerator.MoveNext() == true);
        }

        store.Close();

        return x509Found;
    }

    /// <summary>
    /// For the subject "uid=u1, CN=Ann", splitting on ',' gives "uid=u1" and " CN=Ann". The first
    /// sets rUID to "u1", the second sets rCN to "Ann", and the method returns true at the second
    /// part.
    /// </summary>
    public static Boolean getUIDAndCN(X509Certificate2 x509, ref string rUID, ref string rCN)
    {
        string[] res = x509.Subject.Split(new char[]{','});

        Boolean bUID = false;
        Boolean bCN = false;

        if (res.Length > 0)
        {
            Int32 i = 0;
            String[] resultString;

            do
            {
                // Only the first two pieces around '=' are used, so a value that contains '=' is
                // cut at that character.
                resultString = res[i].Split(new char[] { '=' });

                // The user ID can appear as the dotted OID form, the short "uid" label or the
                // "userId" label (.NET on Linux), depending on how the subject was formatted.
                if (s_UID_OID == resultString[0].Trim())
                {
                    bUID = true;
                    rUID = resultString[1];
                }
                else if (s_UID == resultString[0].Trim())
                {
                    bUID = true;
                    rUID = resultString[1];
                }
                else if (s_UID_userId == resultString[0].Trim())
                {
                    bUID = true;
                    rUID = resultString[1];
                }
                // This is a separate if rather than an else, so the CN test runs on every part
                // whatever the UID tests found.
                if (s_CN == resultString[0].Trim())
                {
                    bCN = true;
                    rCN = resultString[1];
                }

                // The method returns as soon as both attributes are seen, so later parts are never
                // read. When it returns false, rUID or rCN may still have been overwritten.
                if (bUID == true && bCN == true)
                {
                    return true;
                }

                ++i;

            } while (i < res.Length);
        }

        return false;
    }


    /// <summary>
    /// The parameterless X509Store is the current user's personal store. It is closed before the
    /// result is returned.
    /// </summary>
    public static unsafe Boolean getCertificates(std.set2* rMap)
    {
        X509Store store = new X509Store();

        store.Open(OpenFlags.ReadOnly);

        Boolean retVal = getCertificatesFromStore(store, rMap);

        store.Close();

        return retVal;
    }
}








internal class CDotNetHttps_DotNet
{

    uint _hCryptProv;
    HttpWebRequest _httpReq;

    String _URL;
    X509Certificate2 _x509;

    static UTF8Encoding s_UTF8enc = new UTF8Encoding();
    static Encoding s_enc = new ASCIIEncoding();
    /// <summary>
    /// Keep-alive and write buffering are enabled. Expect100Continue is switched off on the
    /// ServicePoint so that a request body is sent without waiting for an interim 100 response.
    /// That ServicePoint setting applies to the whole endpoint, not only this request.
    /// </summary>
    static HttpWebRequest getConnection(String sURL)
    {
        HttpWebRequest httpReq = (HttpWebRequest)HttpWebRequest.Create(sURL);

        httpReq.AllowWriteStreamBuffering = true;
        httpReq.KeepAlive = true;

        httpReq.ServicePoint.Expect100Continue = false;
        
        return httpReq;
    }

    static HttpRequestCachePolicy s_cachePol = null; 
    

    /// <summary>
    /// Only _hCryptProv is set here, and the other fields stay null until assigned.
    /// </summary>
    public CDotNetHttps_DotNet()
    {
        _hCryptProv = 0;
    }
    
    /// <summary>
    /// Returns false without touching any field.
    /// </summary>
    public Boolean closeConn()
    {
        return false;
    }
    

}
