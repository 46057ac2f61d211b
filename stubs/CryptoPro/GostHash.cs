// Stand-in for the GOST hash algorithms of CryptoPro CSP / CryptoPro .NET: each hands on to
// BouncyCastle's implementation of the same standard.
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;

namespace CryptoPro.Sharpei
{
    /// <summary>
    /// HashAlgorithm over a BouncyCastle digest.
    /// </summary>
    public abstract class GostHash : HashAlgorithm
    {
        private readonly IDigest digest;

        protected GostHash(IDigest digest)
        {
            this.digest = digest;
            HashSizeValue = digest.GetDigestSize() * 8;
        }

        public override void Initialize()
        {
            digest.Reset();
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            digest.BlockUpdate(array, ibStart, cbSize);
        }

        protected override byte[] HashFinal()
        {
            var result = new byte[digest.GetDigestSize()];
            digest.DoFinal(result, 0);
            return result;
        }
    }

    /// <summary>
    /// ГОСТ Р 34.11-94 с параметрами КриптоПро.
    /// </summary>
    public class Gost3411 : GostHash
    {
        public Gost3411() : base(new Gost3411Digest()) { }
    }

    /// <summary>
    /// ГОСТ Р 34.11-2012, 256 бит.
    /// </summary>
    public class Gost3411_2012_256 : GostHash
    {
        public Gost3411_2012_256() : base(new Gost3411_2012_256Digest()) { }
    }

    /// <summary>
    /// ГОСТ Р 34.11-2012, 512 бит.
    /// </summary>
    public class Gost3411_2012_512 : GostHash
    {
        public Gost3411_2012_512() : base(new Gost3411_2012_512Digest()) { }
    }
}
