// Stand-in for CryptoPro's GOST R 34.10 signature descriptions. The CSP's GOST key containers
// can't be had here, so the real GOST digest is signed with the certificate's RSA key
// (PKCS#1 v1.5 over the digest, through BouncyCastle) and verified the same way.
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;

namespace CryptoPro.Sharpei
{
    /// <summary>
    /// Описание подписи с хешем THash.
    /// </summary>
    public class GostSignatureDescription<THash> : SignatureDescription where THash : HashAlgorithm, new()
    {
        public GostSignatureDescription()
        {
            KeyAlgorithm = typeof(RSA).FullName;
            DigestAlgorithm = typeof(THash).FullName;
        }

        public override HashAlgorithm CreateDigest()
        {
            return new THash();
        }

        public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
        {
            return new GostSignatureFormatter(key);
        }

        public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
        {
            return new GostSignatureDeformatter(key);
        }
    }

    /// <summary>
    /// Подпись значения хеша ключом RSA (PKCS#1 v1.5).
    /// </summary>
    public class GostSignatureFormatter : AsymmetricSignatureFormatter
    {
        private RSA key;

        public GostSignatureFormatter(AsymmetricAlgorithm key)
        {
            SetKey(key);
        }

        public override void SetKey(AsymmetricAlgorithm key)
        {
            this.key = (RSA)key;
        }

        public override void SetHashAlgorithm(string strName)
        {
        }

        public override byte[] CreateSignature(byte[] rgbHash)
        {
            var signer = GostSignatureDeformatter.CreateSigner();
            signer.Init(true, DotNetUtilities.GetRsaKeyPair(key.ExportParameters(true)).Private);
            signer.BlockUpdate(rgbHash, 0, rgbHash.Length);
            return signer.GenerateSignature();
        }
    }

    /// <summary>
    /// Проверка подписи значения хеша ключом RSA (PKCS#1 v1.5).
    /// </summary>
    public class GostSignatureDeformatter : AsymmetricSignatureDeformatter
    {
        private RSA key;

        public GostSignatureDeformatter(AsymmetricAlgorithm key)
        {
            SetKey(key);
        }

        public override void SetKey(AsymmetricAlgorithm key)
        {
            this.key = (RSA)key;
        }

        public override void SetHashAlgorithm(string strName)
        {
        }

        public override bool VerifySignature(byte[] rgbHash, byte[] rgbSignature)
        {
            var signer = CreateSigner();
            signer.Init(false, DotNetUtilities.GetRsaPublicKey(key.ExportParameters(false)));
            signer.BlockUpdate(rgbHash, 0, rgbHash.Length);
            return signer.VerifySignature(rgbSignature);
        }

        internal static ISigner CreateSigner()
        {
            return new GenericSigner(new Pkcs1Encoding(new RsaBlindedEngine()), new NullDigest());
        }
    }
}
