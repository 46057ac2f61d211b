/*
 * Checks SmevXmlSigner's hashing, algorithm detection, the SMEV 3, ASUR and SOAP envelope
 * signatures, signature checking and certificate lookup, using one certificate loaded once per
 * test class. Signed documents are checked twice, once as produced and once after one digit of a
 * signed INN is changed. The edited document is expected to fail. Verification goes through
 * SignedXml, or through SmevXmlSigner.SmevSignedXml for ASUR, with the signer's transform URN
 * allowed. The envelope tests instead read the verdict that VerifyXmlFile prints to the console.
 * The static constructor must run first: it points the user configuration directory at a fresh
 * temp folder, registers the CryptoPro provider and loads the certificate.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using CryptoPro.Sharpei;
using Xunit;

namespace IS.Platform.Smev.Common.Tests
{
    public class SmevXmlSignerTests
    {
        private const string Wsse = SmevXmlSigner.WSSecurityWSSENamespaceUrl;
        private const string Wsu = SmevXmlSigner.WSSecurityWSUNamespaceUrl;

        /// <summary>
        /// A Base64 certificate whose signature algorithm SmevXmlSigner does not accept, used only
        /// to provoke the unknown-algorithm error.
        /// </summary>
        private const string RsaSignedCertificate = "MIIB+DCCAWGgAwIBAgIUMttTbUHaiY+wKoUrxpQH4pcAq5kwDQYJKoZIhvcNAQELBQAwDjEMMAoGA1UEAwwDUlNBMB4XDTI2MTIxNDAyNDg0OFoXDTM2MTIxMTAyNDg0OFowDjEMMAoGA1UEAwwDUlNBMIGfMA0GCSqGSIb3DQEBAQUAA4GNADCBiQKBgQDz3Nr6OpNuFt4JetQ/na8WaPnVH8QjCdgVj+/QBrMGfHTQuf+TzIzEz0cbU3ANFkTtji83pzHBkJNgQOZ4eJ7rrIdkeZoyzWIKWCWEbv17y5QgaSW2Br5/R2CwOBdrYvUN3vPkbREEg8c0QjzG4UCuiL++WVQJzt0mJDGAUKRpgQIDAQABo1MwUTAdBgNVHQ4EFgQUCGK2VviCDlBgxqaK4uLjqDKljZ0wHwYDVR0jBBgwFoAUCGK2VviCDlBgxqaK4uLjqDKljZ0wDwYDVR0TAQH/BAUwAwEB/zANBgkqhkiG9w0BAQsFAAOBgQA4m712i7HHy7z9UYL8ROguIJRToa7Cm9L0sj18MblZsauemXmlretY0G0MqMXqEYCjvsjhZOLHTlJecQ7fKFgbkq+ZEL3Xp+vblz1GJcATddaxQ8LZpZpgykf+Dc1JUaT9567iQDbFhjygTtMR/VRD8TBL/u7C1hKuTeD32UA9Lg==";

        private static readonly X509Certificate2 certificate;

        static SmevXmlSignerTests()
        {
            // Хранилище CurrentUser Mono ведёт во временном каталоге, как под временным HOME.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            CryptoProRegistration.Register();
            // Exportable flag lets the private key be used for signing and the certificate be
            // added to the user store in GetCertificate_ByThumbprintAndIndex.
            certificate = new X509Certificate2("stand-in.pfx", "stand-in", X509KeyStorageFlags.Exportable);
        }

        /// <summary>
        /// Lower-case hex with separators removed, e.g. bytes 0xAB,0x01 give "ab01", matching the
        /// digest literals in the assertions.
        /// </summary>
        private static string Hex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

        private static XmlDocument Load(string xml)
        {
            // Whitespace is kept so the "\n  " text node inside the signed Data element is part of
            // what gets digested and verified.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            return doc;
        }

        private static bool Verify(SignedXml signedXml, XmlElement signature)
        {
            // The SMEV transform is registered as a safe canonicalization method, otherwise
            // SignedXml refuses references that use it.
            signedXml.SafeCanonicalizationMethods.Add("urn://smev-gov-ru/xmldsig/transform");
            signedXml.LoadXml(signature);
            return signedXml.CheckSignature(certificate.PublicKey.Key);
        }

        [Fact]
        public void ComputeHash_GivesGost94CryptoProDigest()
        {
            // Both overloads are pinned by known digests: one takes bytes, the other a file path
            // whose contents are hashed.
            Assert.Equal("b285056dbf18d7392d7677369524dd14747459ed8143997e163b2986f92fd42c",
                Hex(SmevXmlSigner.ComputeHash(Encoding.ASCII.GetBytes("abc"))));

            var file = Path.GetTempFileName();
            File.WriteAllText(file, "Suppose the original message has length = 50 bytes");
            Assert.Equal("c3730c5cbccacf915ac292676f21e8bd4ef75331d9405e5f1a61dc3130a65011", Hex(SmevXmlSigner.ComputeHash(file)));
            File.Delete(file);
        }

        [Fact]
        public void GetAlgorithm_ByCertificateSignature()
        {
            Assert.Equal(SmevXmlSigner.Gost2012_256, SmevXmlSigner.GetAlgorithm(certificate));

            // An unsupported signature algorithm comes back as an ApplicationException whose inner
            // message names the OID.
            var ex = Assert.Throws<ApplicationException>(() => SmevXmlSigner.GetAlgorithm(new X509Certificate2(Convert.FromBase64String(RsaSignedCertificate))));
            Assert.Equal("Неизвестный алгоритм ЭЦП: 1.2.840.113549.1.1.11", ex.InnerException.Message);
            Assert.Throws<ApplicationException>(() => SmevXmlSigner.GetAlgorithm(null));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ComputeSmev3Signature_VerifiesAndBreaksOnChange(bool isRNip)
        {
            // The signed Data element mixes a comment, a prefixed attribute, Cyrillic text,
            // whitespace and an empty element, so canonicalization of each affects the digest.
            var doc = Load("<Request xmlns=\"urn://x-artefacts-smev-gov-ru/types/1.1\" xmlns:t=\"urn:test\">" +
                "<Data Id=\"SIGNED_BY_CONSUMER\"><!-- c --><t:Inn t:kind=\"ЮЛ\" a=\"1\">7701234567</t:Inn>\n  <Empty/></Data><Sign/></Request>");
            var signature = SmevXmlSigner.ComputeSmev3Signature(doc, certificate, isRNip, "SIGNED_BY_CONSUMER");
            // With isRNip the signature goes into the sibling Sign element (child 1); otherwise it
            // is appended inside Data itself (child 0).
            var holder = (XmlElement)doc.DocumentElement.ChildNodes[isRNip ? 1 : 0];
            holder.AppendChild(signature);

            Assert.Equal(SmevXmlSigner.Gost2012_256, signature["SignedInfo"]["SignatureMethod"].GetAttribute("Algorithm"));
            Assert.True(Verify(new SignedXml(doc), signature));

            doc.GetElementsByTagName("Inn", "urn:test")[0].InnerText = "7701234568";
            Assert.False(Verify(new SignedXml(doc), signature));
        }

        [Fact]
        public void ComputeAsurSignature_VerifiesAndBreaksOnChange()
        {
            // The Body carries its Id in the wsu namespace, which is how ComputeAsurSignature is
            // told which element to sign.
            var doc = Load("<Envelope xmlns:wsu=\"" + Wsu + "\"><Body wsu:Id=\"body\"><Query>1</Query></Body></Envelope>");
            var signature = SmevXmlSigner.ComputeAsurSignature(doc, certificate, "body");
            doc.DocumentElement.AppendChild(signature);

            // Verification uses SmevSignedXml rather than plain SignedXml to check the ASUR
            // signature.
            Assert.True(Verify(new SmevXmlSigner.SmevSignedXml(doc), signature));
            doc.GetElementsByTagName("Query")[0].InnerText = "2";
            Assert.False(Verify(new SmevXmlSigner.SmevSignedXml(doc), signature));
        }

        private static string Envelope()
        {
            // SOAP envelope with a wsse:Security header holding an empty BinarySecurityToken
            // (wsu:Id CertId) and a Signature whose KeyInfo references #CertId, and a Body with
            // wsu:Id body that SignXml is expected to sign.
            return "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wsse=\"" + Wsse + "\" xmlns:wsu=\"" + Wsu + "\">" +
                "<s:Header><wsse:Security><o:BinarySecurityToken xmlns:o=\"" + Wsse + "\" wsu:Id=\"CertId\"/>" +
                "<Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\"><KeyInfo><wsse:SecurityTokenReference>" +
                "<wsse:Reference URI=\"#CertId\"/></wsse:SecurityTokenReference></KeyInfo></Signature></wsse:Security></s:Header>" +
                "<s:Body wsu:Id=\"body\"><GetDebt xmlns=\"urn:test\"><Inn>7701234567</Inn></GetDebt></s:Body></s:Envelope>";
        }

        /// <summary>
        /// VerifyXmlFile reports to the console, so Console.Out is swapped for a StringWriter and
        /// put back in finally, even if verification throws, with the temp file removed too.
        /// </summary>
        private static string VerifyFile(string xml)
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, xml);
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                SmevXmlSigner.VerifyXmlFile(file);
            }
            finally
            {
                Console.SetOut(console);
                File.Delete(file);
            }
            return output.ToString();
        }

        [Fact]
        public void SignXml_Smev2EnvelopeVerifiesUntilBodyChanges()
        {
            var signed = SmevXmlSigner.SignXml(Envelope(), certificate);

            Assert.Contains("Подпись №1 верна.", VerifyFile(signed));
            // Changing one INN digit in the signed body must flip the printed verdict for
            // signature number one.
            Assert.Contains("Подпись №1 не верна.", VerifyFile(signed.Replace("7701234567", "7701234568")));
        }

        [Fact]
        public void CheckSignature_FalseOnChangedOrUnsignedDocument()
        {
            var signed = SmevXmlSigner.SignXml(Envelope(), certificate);
            Assert.False(SmevXmlSigner.CheckSignature(Load(signed.Replace("7701234567", "7701234568"))));
            // A document with no signature at all yields false rather than an exception.
            Assert.False(SmevXmlSigner.CheckSignature(Load("<GetDebt xmlns=\"urn:test\"><Inn>7701234567</Inn></GetDebt>")));
        }

        [Fact]
        public void GetCertificate_ByThumbprintAndIndex()
        {
            // The certificate goes into the CurrentUser My store, which the static constructor
            // placed under a fresh temp directory, so this store starts with only this
            // certificate.
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();

            Assert.Equal(certificate.Thumbprint, SmevXmlSigner.GetCertificate(certificate.Thumbprint).Thumbprint);
            // "#0" picks by index, here the only certificate in the store.
            Assert.Equal(certificate.Thumbprint, SmevXmlSigner.GetCertificate("#0").Thumbprint);
            var ex = Assert.Throws<ApplicationException>(() => SmevXmlSigner.GetCertificate("00FF"));
            Assert.Contains("Сертификат клиент не найден. Отпечаток 00FF.", ex.Message);
            // The not-found message lists the thumbprints present in the store, each as "TP = "
            // plus the thumbprint.
            Assert.Contains("TP = " + certificate.Thumbprint, ex.Message);
        }
    }
}
