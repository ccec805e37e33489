// Stand-in for System.Deployment.Internal.CodeSigning.RSAPKCS1SHA256SignatureDescription, which .NET's System.Core
// holds and Mono's does not. Compiled into the exe only when not building on Windows (see Utils.Configurator.csproj).
using System.Security.Cryptography;

namespace System.Deployment.Internal.CodeSigning
{
    /// <summary>
    /// Describes the RSA signature with a SHA256 digest and PKCS#1 padding, for XML signatures.
    /// </summary>
    public sealed class RSAPKCS1SHA256SignatureDescription : SignatureDescription
    {
        /// <summary>
        /// Initializes a new instance of the RSAPKCS1SHA256SignatureDescription class.
        /// </summary>
        public RSAPKCS1SHA256SignatureDescription()
        {
            KeyAlgorithm = typeof(RSA).FullName;
            DigestAlgorithm = typeof(SHA256Managed).FullName;
            FormatterAlgorithm = typeof(RSAPKCS1SignatureFormatter).FullName;
            DeformatterAlgorithm = typeof(RSAPKCS1SignatureDeformatter).FullName;
        }

        /// <summary>Creates the SHA256 digest.</summary>
        public override HashAlgorithm CreateDigest()
        {
            return SHA256.Create();
        }

        /// <summary>Creates the PKCS#1 formatter that signs SHA256 digests with the key.</summary>
        public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
        {
            var formatter = new RSAPKCS1SignatureFormatter(key);
            formatter.SetHashAlgorithm("SHA256");
            return formatter;
        }

        /// <summary>Creates the PKCS#1 deformatter that verifies SHA256 digests with the key.</summary>
        public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
        {
            var deformatter = new RSAPKCS1SignatureDeformatter(key);
            deformatter.SetHashAlgorithm("SHA256");
            return deformatter;
        }
    }
}
