// Stand-in for what CryptoPro's installer registers on Windows: the GOST algorithm names and the
// SMEV transform in CryptoConfig, and the GOST signature OIDs that the runtime must resolve.
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Cryptography;
using CryptoPro.Sharpei.Xml;

namespace CryptoPro.Sharpei
{
    public static class CryptoProRegistration
    {
        /// <summary>
        /// Регистрирует алгоритмы ГОСТ и преобразование СМЭВ; повторный вызов ничего не меняет.
        /// </summary>
        public static void Register()
        {
            CryptoConfig.AddAlgorithm(typeof(Gost3411), "GOST3411", "http://www.w3.org/2001/04/xmldsig-more#gostr3411");
            CryptoConfig.AddAlgorithm(typeof(Gost3411_2012_256), "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34112012-256");
            CryptoConfig.AddAlgorithm(typeof(Gost3411_2012_512), "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34112012-512");
            CryptoConfig.AddAlgorithm(typeof(GostSignatureDescription<Gost3411>), "http://www.w3.org/2001/04/xmldsig-more#gostr34102001-gostr3411");
            CryptoConfig.AddAlgorithm(typeof(GostSignatureDescription<Gost3411_2012_256>), "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34102012-gostr34112012-256");
            CryptoConfig.AddAlgorithm(typeof(GostSignatureDescription<Gost3411_2012_512>), "urn:ietf:params:xml:ns:cpxmlsec:algorithms:gostr34102012-gostr34112012-512");
            CryptoConfig.AddAlgorithm(typeof(XmlDsigSmevTransform), XmlDsigSmevTransform.Url);

            // Mono resolves OIDs through the caches of Internal.Cryptography.OidLookup; on the
            // .NET Framework the type is absent and Windows knows the OIDs once CryptoPro is installed.
            var lookup = typeof(System.Uri).Assembly.GetType("Internal.Cryptography.OidLookup");
            if (lookup == null)
                return;
            var oidToName = (ConcurrentDictionary<string, string>)lookup
                .GetField("s_lateBoundOidToFriendlyName", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var nameToOid = (ConcurrentDictionary<string, string>)lookup
                .GetField("s_lateBoundFriendlyNameToOid", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            string[,] oids =
            {
                { "1.2.643.2.2.3", "ГОСТ Р 34.11/34.10-2001" },
                { "1.2.643.7.1.1.3.2", "ГОСТ Р 34.11-2012/34.10-2012 256 бит" },
                { "1.2.643.7.1.1.3.3", "ГОСТ Р 34.11-2012/34.10-2012 512 бит" }
            };
            for (int i = 0; i < oids.GetLength(0); i++)
            {
                oidToName[oids[i, 0]] = oids[i, 1];
                nameToOid[oids[i, 1]] = oids[i, 0];
            }
        }
    }
}
