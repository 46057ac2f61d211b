/*
 * Builds and checks GOST XML digital signatures for SMEV 2, SMEV 3 and ASUR messages, and finds
 * the certificates used for them. Each signing method sets up SignedXml references and transforms,
 * then asks GetAlgorithm to turn the certificate's signature OID into a signature-method URI.
 * SmevSignedXml extends SignedXml in two ways: references can also point at elements marked with a
 * WS-Security wsu:Id, and the SMEV 2 path can hash a SignedInfo whose nodes carry a "ds" prefix.
 * SignXml expects a message template that already holds an empty Signature element and a
 * BinarySecurityToken, and it fills both in. CheckSignature and VerifyXmlFile read such messages
 * back and verify them.
 */
using System;
using System.IO;
using System.Xml;
using System.Configuration;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;
using CryptoPro.Sharpei.Xml;

using System.Runtime.CompilerServices;

namespace IS.Platform.Smev.Common
{
    public static class SmevXmlSigner
    {
        /// <summary>
        /// Digest-method URI set on references only when ComputeSmev3Signature is called with
        /// isRNip. Every other reference uses the gostr3411 URI written inline.
        /// </summary>
        public const String XmlDsigGost3411_2012_256Url = "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34112012-256";
        /// <summary>
        /// Namespace of the WS-Security Security, BinarySecurityToken and Reference elements that
        /// the checking methods search for.
        /// </summary>
        public const string WSSecurityWSSENamespaceUrl = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        /// <summary>
        /// Namespace of the wsu:Id attribute that SmevSignedXml.GetIdElement falls back to when the
        /// base lookup finds nothing.
        /// </summary>
        public const string WSSecurityWSUNamespaceUrl = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";

        /// <summary>
        /// Hashes the whole file with the algorithm that CryptoConfig registers under the name
        /// GOST3411. FileMode.Open requires the file to exist, and the using block closes the
        /// stream even when hashing throws.
        /// </summary>
        public static byte[] ComputeHash(string fileName)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Open))
            {
                HashAlgorithm hasher = HashAlgorithm.Create("GOST3411");
                byte[] digest = hasher.ComputeHash(stream);
                stream.Close();
                return digest;
            }
        }

        /// <summary>
        /// Gives the same GOST3411 hash as the file overload, computed over an in-memory byte
        /// array.
        /// </summary>
        public static byte[] ComputeHash(byte[] byteArray)
        {
            HashAlgorithm hasher = HashAlgorithm.Create("GOST3411");
            byte[] digest = hasher.ComputeHash(byteArray);
            return digest;
        }

        private static string GetTextFromXMLFile(string file)
        {
            StreamReader reader = new System.IO.StreamReader(file);
            string xml = reader.ReadToEnd();
            reader.Close();
            return xml;
        }

        /// <summary>
        /// Maps the certificate's signature-algorithm OID to one of the three signature-method URI
        /// fields, and throws for any other OID. The catch wraps every exception, its own included,
        /// so a caller always gets the generic message, with the specific one in InnerException.
        /// </summary>
        public static string GetAlgorithm(X509Certificate2 certificate)
        {
            try
            {
                if (certificate == null)
                    throw new ApplicationException("Метод GetAlgorithm. Не указан certificate.");
                if (certificate.SignatureAlgorithm == null)
                    throw new ApplicationException("Метод GetAlgorithm. Не указан certificate.SignatureAlgorithm.");

                if (certificate.SignatureAlgorithm.Value == "1.2.643.7.1.1.3.2")
                    return Gost2012_256;
                else if (certificate.SignatureAlgorithm.Value == "1.2.643.7.1.1.3.3")
                    return Gost2012_512;
                else if (certificate.SignatureAlgorithm.Value == "1.2.643.2.2.3")
                    return Gost2001;
                else
                    throw new ApplicationException(String.Format("Неизвестный алгоритм ЭЦП: {0}", certificate.SignatureAlgorithm.Value));
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ошибка при получении алгоритма подписи.", ex);
            }
        }

        /// <summary>
        /// Returns a detached Signature element over each id in references and does not insert it
        /// into xmlDocument, so the caller places it. Ids resolve only through the base SignedXml
        /// lookup, without the wsu:Id fallback of SmevSignedXml.
        /// </summary>
        public static XmlElement ComputeSmev3Signature(XmlDocument xmlDocument, X509Certificate2 certificate, bool isRNip, 
                                                       params String[] references)
        {
            try 
            {
                // Keeps whitespace when the signed document is later saved, so the saved text
                // still matches the digests computed here.
                xmlDocument.PreserveWhitespace = true;
                SignedXml signedXml = new SignedXml(xmlDocument);
                signedXml.SigningKey = certificate.PrivateKey;
                // Registers the SMEV transform URI as an accepted method, so SignedXml does not
                // reject references that carry XmlDsigSmevTransform.
                signedXml.SafeCanonicalizationMethods.Add("urn://smev-gov-ru/xmldsig/transform");

                // Each id becomes a "#id" reference. With isRNip the digest is GOST 2012-256 and
                // no enveloped transform is added; otherwise the gostr3411 digest is used and the
                // enveloped transform comes last.
                foreach (String reference in references)
                {
                    Reference xmlReference = new Reference();
                    xmlReference.Uri = "#" + reference;
                    if (isRNip)
                    {
                        xmlReference.DigestMethod = XmlDsigGost3411_2012_256Url;
                    }
                    else 
                    {
                        xmlReference.DigestMethod = "http://www.w3.org/2001/04/xmldsig-more#gostr3411";
                    }
                    // Transform order matters: exclusive canonicalization runs first, then the
                    // SMEV transform on its output, then, without isRNip, removal of the enveloped
                    // signature.
                    XmlDsigExcC14NTransform c14nTransform = new XmlDsigExcC14NTransform();
                    xmlReference.AddTransform(c14nTransform);

                    XmlDsigSmevTransform smevTransform = new XmlDsigSmevTransform();
                    xmlReference.AddTransform(smevTransform);

                    if (!isRNip)
                    {
                        XmlDsigEnvelopedSignatureTransform envelopedTransform = new XmlDsigEnvelopedSignatureTransform();
                        xmlReference.AddTransform(envelopedTransform);
                    }

                    signedXml.AddReference(xmlReference);
                }

                // Puts the signer certificate into KeyInfo as X509Data, so a verifier can take the
                // public key from the signature itself.
                KeyInfo keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(certificate));

                signedXml.KeyInfo = keyInfo;

                signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl; 
                // GetAlgorithm throws for an unknown OID, and the catch below wraps that again as
                // the SMEV 3 error.
                signedXml.SignedInfo.SignatureMethod = GetAlgorithm(certificate);

                signedXml.ComputeSignature();

                return signedXml.GetXml();
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ошибка при подписи XML для СМЭВ 3.", ex);
            }
        }

        /// <summary>
        /// Подпись для АСУР
        /// </summary>
        public static XmlElement ComputeAsurSignature(XmlDocument xmlDocument, X509Certificate2 certificate, params String[] references)
        {
            // Uses SmevSignedXml so that each "#id" can also match a wsu:Id attribute. Each
            // reference gets only exclusive canonicalization and the gostr3411 digest, and the
            // parameterless base ComputeSignature runs, so no prefix is applied.
            try
            {
                xmlDocument.PreserveWhitespace = true;
                SmevSignedXml signedXml = new SmevSignedXml(xmlDocument);
                signedXml.SigningKey = certificate.PrivateKey;

                foreach (String reference in references)
                {
                    Reference xmlReference = new Reference();
                    xmlReference.Uri = "#" + reference;
                    xmlReference.DigestMethod = "http://www.w3.org/2001/04/xmldsig-more#gostr3411";
                    XmlDsigExcC14NTransform c14nTransform = new XmlDsigExcC14NTransform();
                    xmlReference.AddTransform(c14nTransform);
                    signedXml.AddReference(xmlReference);
                }

                KeyInfo keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(certificate));
                signedXml.KeyInfo = keyInfo;
                signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;

                signedXml.SignedInfo.SignatureMethod = GetAlgorithm(certificate);
                signedXml.ComputeSignature();

                return signedXml.GetXml();
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ошибка при подписи XML для АСУР.", ex);
            }
        }

        /// <summary>
        /// SignedXml subclass that resolves reference ids through a wsu:Id fallback and can sign a
        /// SignedInfo whose nodes are given a namespace prefix.
        /// </summary>
        public class SmevSignedXml : SignedXml
        {
            public SmevSignedXml(XmlDocument document)
                : base(document)
            {
            }

            /// <summary>
            /// Tries the base lookup first. If it finds nothing, an XPath search over the whole
            /// document looks for any element whose WS-Security utility Id equals idValue. The
            /// result is null when nothing matches.
            /// </summary>
            public override XmlElement GetIdElement(XmlDocument document, string idValue)
            {
                var element = base.GetIdElement(document, idValue);

                if (element == null)
                {
                    var nsm = new XmlNamespaceManager(document.NameTable);
                    nsm.AddNamespace("wsu", WSSecurityWSUNamespaceUrl);
                    element = document.SelectSingleNode("//*[@wsu:Id='" + idValue + "']", nsm) as XmlElement;
                }

                if (element == null)
                {
                    // проверяется сертификат во втором формате!!!
                    var nsm = new XmlNamespaceManager(document.NameTable);
                    nsm.AddNamespace("u", WSSecurityWSUNamespaceUrl);
                    element = document.SelectSingleNode("//*[@u:Id='" + idValue + "']", nsm) as XmlElement;
                }

                return element;
            }

            /// <summary>
            /// Invokes SignedXml's non-public BuildDigestedReferences through reflection, which
            /// computes and stores the DigestValue of every reference. ComputeSignature(prefix)
            /// must call it first because it replaces the base signing flow.
            /// </summary>
            private void BuildDigestedReferences()
            {
                var type = typeof(SignedXml);
                var methodInfo = type.GetMethod("BuildDigestedReferences", BindingFlags.Instance | BindingFlags.NonPublic);
                methodInfo.Invoke(this, new object[] { });
            }

            /// <summary>
            /// Follows the base signing steps, but canonicalizes SignedInfo after giving its nodes
            /// the prefix, so the SignatureValue fits a SignedInfo that appears in the message as
            /// ds:SignedInfo. An empty or whitespace prefix leaves names unchanged, and a missing
            /// signature method falls back to Gost2001.
            /// </summary>
            public void ComputeSignature(string prefix)
            {
                BuildDigestedReferences();
                AsymmetricAlgorithm signingKey = SigningKey;
                if (signingKey == null)
                {
                    throw new CryptographicException("Cryptography_Xml_LoadKeyFailed");
                }
                if (SignedInfo.SignatureMethod == null)
                {
                    SignedInfo.SignatureMethod = Gost2001;
                }
                // The signature-method URI must be registered in CryptoConfig with a
                // SignatureDescription; otherwise this cast yields null and the next check throws.
                var signatureDescription = CryptoConfig.CreateFromName(SignedInfo.SignatureMethod) as SignatureDescription;
                if (signatureDescription == null)
                {
                    throw new CryptographicException("Cryptography_Xml_SignatureDescriptionNotCreated");
                }
                var hashAlgorithm = signatureDescription.CreateDigest();
                if (hashAlgorithm == null)
                {
                    throw new CryptographicException("Cryptography_Xml_CreateHashAlgorithmFailed");
                }
                // The returned bytes are not used. GetDigestedOutput leaves the finished value in
                // hashAlgorithm, and CreateSignature signs that hash object's value.
                this.GetC14NDigest(hashAlgorithm, prefix);
                // m_signature is the base class's protected Signature. Setting SignatureValue here
                // is what makes GetXml emit it.
                m_signature.SignatureValue = signatureDescription.CreateFormatter(signingKey).CreateSignature(hashAlgorithm);
            }

            /// <summary>
            /// Copies SignedInfo into a fresh document, so that prefixing does not touch the live
            /// SignedInfo. It then runs the configured canonicalization on the copy and hashes the
            /// output.
            /// </summary>
            private byte[] GetC14NDigest(System.Security.Cryptography.HashAlgorithm hash, string prefix)
            {
                var doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                var xel = SignedInfo.GetXml();
                doc.AppendChild(doc.ImportNode(xel, true));

                var c14Method = SignedInfo.CanonicalizationMethodObject;

                if (!string.IsNullOrWhiteSpace(prefix))
                {
                    this.SetPrefix(prefix, doc.DocumentElement);
                }

                c14Method.LoadInput(doc);
                return c14Method.GetDigestedOutput(hash);
            }
            /// <summary>
            /// Instance counterpart of the static SetPrefix below, applied to the SignedInfo copy.
            /// </summary>
            private void SetPrefix(string prefix, XmlNode node)
            {
                foreach (XmlNode n in node.ChildNodes)
                {
                    this.SetPrefix(prefix, n);
                }
                node.Prefix = prefix;
            }
        }

        /// <summary>
        /// Signature-method URIs returned by GetAlgorithm; Gost2001 is also the default in
        /// ComputeSignature(prefix). They are public static fields that are not readonly, so
        /// assigning one changes the value for every caller.
        /// </summary>
        public static string Gost2001 = "http://www.w3.org/2001/04/xmldsig-more#gostr34102001-gostr3411";
        public static string Gost2012_256 = "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34102012-gostr34112012-256";
        public static string Gost2012_512 = "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34102012-gostr34112012-512";

        /// <summary>
        /// Renames depth-first, children before their parent. For example,
        /// &lt;SignedInfo&gt;&lt;Reference/&gt;&lt;/SignedInfo&gt; with "ds" becomes
        /// &lt;ds:SignedInfo&gt;&lt;ds:Reference/&gt;&lt;/ds:SignedInfo&gt;. Only the prefix
        /// changes: the namespace URI stays the same, and attributes are not visited.
        /// </summary>
        private static void SetPrefix(string prefix, XmlNode node)
        {
            foreach (XmlNode n in node.ChildNodes)
            {
                SetPrefix(prefix, n);
            }
            node.Prefix = prefix;
        }

        /// <summary>
        /// подписывает XML-документ для СМЭВ 2 (ОИВ) с использованием алгоритма ГОСТ Р 34.11-2012 и ГОСТ Р 34.10-2012
        /// </summary>
        public static string SignXml(string xmlString, X509Certificate2 Certificate, bool hasHeader = false, bool hasEnvelopedSignature = false, bool hasC14NTransform = true,
            bool fsspSignature = false)
        {
            // Signs the body element and, with hasHeader, the header element. It copies SignedInfo
            // and SignatureValue into a Signature element that must already exist in xmlString,
            // writes the certificate into the existing BinarySecurityToken, and returns the whole
            // document as a string. The body id is "body", or "bodywsu" with fsspSignature, and
            // through SmevSignedXml it can also match a wsu:Id.
            try
            {
                XmlDocument xmlToSign = new XmlDocument();
                xmlToSign.LoadXml(xmlString);

                SmevSignedXml signedXml = new SmevSignedXml(xmlToSign);
                signedXml.SigningKey = Certificate.PrivateKey;

                Reference reference = new Reference();
                string uri = "#body";
                if (fsspSignature)
                    uri = "#bodywsu";
                reference.Uri = uri;
                reference.DigestMethod = "http://www.w3.org/2001/04/xmldsig-more#gostr3411";

                // When both flags are set, the enveloped-signature removal is added before
                // exclusive canonicalization, so it runs first.
                if (hasEnvelopedSignature)
                {
                    XmlDsigEnvelopedSignatureTransform envelopedSignatureTransform = new XmlDsigEnvelopedSignatureTransform();
                    reference.AddTransform(envelopedSignatureTransform);
                }
                if (hasC14NTransform)
                {
                    XmlDsigExcC14NTransform c14nTransform = new XmlDsigExcC14NTransform();
                    reference.AddTransform(c14nTransform);
                }

                signedXml.AddReference(reference);

                // The header reference always uses exclusive canonicalization only, regardless of
                // the transform flags.
                if (hasHeader)
                {
                    Reference headerReference = new Reference();
                    headerReference.Uri = "#header";
                    headerReference.DigestMethod = "http://www.w3.org/2001/04/xmldsig-more#gostr3411";
                    XmlDsigExcC14NTransform excC14N = new XmlDsigExcC14NTransform();
                    headerReference.AddTransform(excC14N);
                    signedXml.AddReference(headerReference);
                }

                signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
                signedXml.SignedInfo.SignatureMethod = GetAlgorithm(Certificate);

                // With fsspSignature, SignedInfo is hashed in its ds-prefixed form, which matches
                // the ds:SignedInfo inserted below. With "", names stay unprefixed.
                signedXml.ComputeSignature(fsspSignature ? "ds" : "");
                var signatureElement = signedXml.GetXml();

                string signatureName = "Signature";
                string signatureValueName = "SignatureValue";
                string signedInfoName = "SignedInfo";
                // Elements are matched by qualified name, so the template must use exactly these
                // prefixes: o:BinarySecurityToken normally, and ds:Signature with
                // wsse:BinarySecurityToken for FSSP.
                string binarySecurityTokenName = "o:BinarySecurityToken";

                if (fsspSignature)
                {
                    SetPrefix("ds", signatureElement);
                    signatureName = "ds:Signature";
                    binarySecurityTokenName = "wsse:BinarySecurityToken";
                    signatureValueName = "ds:SignatureValue";
                    signedInfoName = "ds:SignedInfo";
                }

                // Both nodes go into the first matching Signature element. SignatureValue is
                // prepended first and SignedInfo second, so SignedInfo ends up before
                // SignatureValue. If an element is missing, the indexing fails and the error
                // surfaces as the SMEV 2 ApplicationException.
                xmlToSign.GetElementsByTagName(signatureName)[0].PrependChild(xmlToSign.ImportNode(signatureElement.GetElementsByTagName(signatureValueName)[0], true));
                xmlToSign.GetElementsByTagName(signatureName)[0].PrependChild(xmlToSign.ImportNode(signatureElement.GetElementsByTagName(signedInfoName)[0], true));
                // The token receives the certificate's raw DER bytes as Base64, the same form that
                // CheckSignature decodes.
                xmlToSign.GetElementsByTagName(binarySecurityTokenName)[0].InnerText = Convert.ToBase64String(Certificate.RawData);

                Utf8StringWriter sWriter = new Utf8StringWriter();

                using (XmlTextWriter textWriter = new XmlTextWriter(sWriter))
                {
                    xmlToSign.WriteTo(textWriter);
                }

                return sWriter.ToString();
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Ошибка при подписи XML для СМЭВ 2.", ex);
            }
        }

        /// <summary>
        /// For each Signature in the file, finds the wsse:Reference in its KeyInfo and strips the
        /// leading '#' from its URI, so "#CertId" becomes "CertId". It resolves that id, builds the
        /// certificate from the element's Base64 text, and prints whether the signature verifies
        /// with the certificate's public key. A missing reference or certificate throws
        /// XmlException instead of printing.
        /// </summary>
        public static void VerifyXmlFile(string SignedFileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            doc.Load(SignedFileName);

            XmlNodeList sigNodes = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            Console.WriteLine("Найдено подписей: {0}.", sigNodes.Count);

            for (int sigIndex = 0; sigIndex < sigNodes.Count; sigIndex++)
            {
                SmevSignedXml signature = new SmevSignedXml(doc);
                signature.LoadXml((XmlElement)sigNodes[sigIndex]);

                XmlNodeList secRefs = signature.KeyInfo.GetXml().GetElementsByTagName("Reference", WSSecurityWSSENamespaceUrl);
                if (secRefs.Count == 0)
                    throw new XmlException("Не удалось найти ссылку на сертификат");

                string secRef = ((XmlElement)secRefs[0]).GetAttribute("URI");

                if (String.IsNullOrEmpty(secRef) || (secRef[0] != '#'))
                    throw new XmlException("Не удалось найти ссылку на сертификат");

                XmlElement secNode = signature.GetIdElement(doc, secRef.Substring(1));
                if (secNode == null)
                    throw new XmlException("Не удалось найти сертификат");

                X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(secNode.InnerText));

                if (signature.CheckSignature(certificate.PublicKey.Key))
                    Console.WriteLine("Подпись №{0} верна.", sigIndex + 1);
                else
                    Console.WriteLine("Подпись №{0} не верна.", sigIndex + 1);
            }
        }

        /// <summary>
        /// Проверяет подписи в XMl документе.
        /// </summary>
        public static bool CheckSignature(XmlDocument doc)
        {
            // Returns true only when each WS-Security header holds a signature that verifies with
            // the first BinarySecurityToken in that same header. The false argument makes
            // CheckSignature validate the certificate as well as the signature value. Any
            // exception, such as a header without a token or Signature, yields false.
            try
            {
                XmlNodeList nodes = doc.GetElementsByTagName("Security", WSSecurityWSSENamespaceUrl);
                // Документ без заголовка WS-Security не подписан.
                if (nodes.Count == 0)
                    return false;

                for (int i = 0; i < nodes.Count; i++)
                {
                    SmevSignedXml signature = new SmevSignedXml(doc);

                    X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(((XmlElement)nodes[i]).GetElementsByTagName("BinarySecurityToken", WSSecurityWSSENamespaceUrl)[0].InnerText));
                    XmlNode signatureNode = ((XmlElement)nodes[i]).GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];

                    signature.LoadXml((XmlElement)signatureNode);
                    if (!signature.CheckSignature(certificate, false))
                        return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        #region выделение сертификата через <компонент>
        /// <summary>
        /// Читает пароль из конфиг-файла.
        /// </summary>
        private static string certPassword
        {
            // A missing or whitespace-only certPassword setting is returned as null. Errors are
            // rethrown with the full message folded into the text.
            get
            {
                try
                {
                    string password = System.Configuration.ConfigurationManager.AppSettings["certPassword"];

                    if (string.IsNullOrWhiteSpace(password))
                        password = null;

                    return password;
                }
                catch (Exception ex)
                {
                    throw new ApplicationException("Ошибка при получении certPassword." + Environment.NewLine + IS.DaldeNia.Platform.Common.ExceptionHelper.GetFullMessage(ex));
                }
            }
        } 
        #endregion

        /// <summary>
        /// Searches the My store of the current user, or of the local machine when isLocal is set.
        /// A thumbprint containing "#" is read as an index: "#2" picks userCertificates[2], the
        /// third certificate in store order, and a non-numeric suffix fails in ToInt32. Otherwise
        /// the first exact thumbprint match is returned; validOnly is false, so expired
        /// certificates also match.
        /// </summary>
        public static X509Certificate2 GetCertificate(string thumbprint, bool isLocal = false)
        {
            try
            {
                X509Store store = new X509Store(StoreName.My, (isLocal) ? StoreLocation.LocalMachine : StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);

                X509Certificate2Collection fcollection = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                X509Certificate2Collection userCertificates = store.Certificates;
                string result = "";
                // Collects the subject, serial number and thumbprint of every certificate in the
                // store, only to list them in the not-found message.
                foreach (var cert in userCertificates)
                {
                    result += String.Format("CN = {0}\r\nSN = {1}\r\nTP = {2}\r\n\r\n", cert.Subject, cert.SerialNumber, cert.Thumbprint);
                }

                if ((fcollection.Count == 0) &&
                    (thumbprint.IndexOf("#") == -1))
                    throw new FileNotFoundException(String.Format("Сертификат клиент не найден. Отпечаток {0}." + Environment.NewLine + 
                        "Сертификаты клиента:" + Environment.NewLine + result, thumbprint));

                X509Certificate2 currentCert = null;
                if (thumbprint.IndexOf("#") == -1)
                    currentCert = fcollection[0];
                else
                    currentCert = userCertificates[Convert.ToInt32(thumbprint.Substring(1))];

                return currentCert;
            }
            catch (Exception ex)
            {
                // The caught exception's text is appended to the message instead of being attached
                // as InnerException.
                throw new ApplicationException("Ошибка при получении сертификата." + Environment.NewLine + IS.DaldeNia.Platform.Common.ExceptionHelper.GetFullMessage(ex));
            }
        }

        /// <summary>
        /// Shows the certificate selection dialog over the current user's My store with single
        /// selection. Returns the chosen thumbprint, or null when nothing is chosen.
        /// </summary>
        public static string SelectCertificateThumbprint()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);

            X509Certificate2Collection fcollection = X509Certificate2UI.SelectFromCollection(store.Certificates, string.Empty, string.Empty, X509SelectionFlag.SingleSelection);

            if (fcollection.Count > 0)
                return fcollection[0].Thumbprint;

            return null;
        }

        /// <summary>
        /// Parses request and returns its root element, which stays attached to the new document
        /// through OwnerDocument.
        /// </summary>
        public static XmlElement SerializerInXml(string request)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(request);
            return doc.DocumentElement;
        }

        /// <summary>
        /// Parses request the same way but returns the whole document.
        /// </summary>
        public static XmlDocument SerializerInXmlDocument(string request)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(request);
            return doc;
        }
    }
}
