using System;
using System.Security.Cryptography;
using System.Text;
using Saxon.Hej;
using Saxon.Hej.trans;
using Saxon.Eej.config;

namespace Saxon.Impl.Overrides
{
    public class Verifier : Eej.config.Verifier
    {
        internal Verifier(): base ()
        {
            // no action
        }

        /// <summary>
        /// A missing SAXON_LICENSE_DIR gives a null directory, so the path becomes
        /// "/saxon-license.lic".
        /// </summary>
        protected internal override void loadLicense(Configuration config)
        {
            String directory = Environment.GetEnvironmentVariable("SAXON_LICENSE_DIR");
            loadLicense(directory + "/saxon-license.lic");
        }

        /**
         * Verify the license signature on a SHA-1 hashcode of the license
         *
         * @param data      the content of the license, as a string
         * @param signature the registration key, a string in hex
         * @return true if the data passes a signature check using the public key
         */

        protected internal override bool verify(String data, String signature)
        {
            // The signature covers the UTF-8 bytes of data, so the exact text, including
            // whitespace, must match what was signed.
            byte[] dataBytes = Encoding.UTF8.GetBytes(data);
            DSA key = DSA.Create();
            key.ImportFromPem(publicKeyPem.AsSpan());
            byte[] sigBytes = decodeSignature(signature);
            return key.VerifyData(dataBytes, sigBytes, HashAlgorithmName.SHA1);
        }

        /**
         * Convert one of the "signature" numbers from a Java signature to
         * valid .Net form. The signature is an ASN1.DER-encoded signature in hex digits,
         * but that is likely to include surplus leading zeros, which we must remove,
         * because otherwise the DSACryptoServiceProvider.verifySignature() method gets
         * upset.
         *
         * @param signatureHex the signature, as a hex number
         * @return the signature after decoding and removal of redundant zeros
         */

        private static byte[] decodeSignature(String signatureHex) {
        // Expects DER: SEQUENCE (0x30, length), INTEGER r (0x02, length, bytes), INTEGER s (0x02,
        // length, bytes). Any other layout fails through expect. Only one-byte length fields are
        // handled.
        byte[] bytes = convertHexToBinary(signatureHex);

        expect(bytes[0] == 0x30);
        var r1Length = bytes[1];
        expect(bytes[2] == 0x02);
        int rLength = bytes[3];
        expect(bytes[rLength + 4] == 0x02);
        int sLength = bytes[rLength + 5];
        // The sequence length must equal both integers plus their two 2-byte headers.
        expect(rLength + sLength + 4 == r1Length);

        // The cryptoAPI for .NET verifyData requires a 40-byte number
        byte[] sigBytes = new byte[40];
        // Copy some number of rightmost bytes of the R1 number to the rightmost bytes of the buffer
        int inPos = 4;
        int length = rLength;
        int outPos = 0;
        // DER can add a 0x00 sign byte, giving 21 bytes, so only the rightmost 20 bytes are kept.
        if (rLength > 20) {
            inPos += (rLength - 20);    // Leading zeros to omit
            length = 20;
        }
        // A short integer is right-aligned in its 20-byte half, e.g. 19 bytes are written from
        // offset 1.
        if (rLength < 20) {
            outPos = 20 - rLength;      // Not a leading zero, but an insignificant high-order byte
        }
        Array.Copy(bytes, inPos, sigBytes, outPos, length);

        // Do the same for the s number.
        inPos = 6 + rLength;
        length = sLength;
        outPos = 20;
        if (sLength > 20) {
            inPos += (sLength - 20);
            length = 20;
        }
        if (sLength < 20) {
            outPos += (20 - sLength);
        }
        Array.Copy(bytes, inPos, sigBytes, outPos, length);
        return sigBytes;
    }

        /// <summary>
        /// Every structural mismatch becomes the same LicenseException, code 2, instead of an index
        /// or format error.
        /// </summary>
        private static void expect(bool assertion)
        {
            if (!assertion)
            {
                throw new LicenseException("Invalid license signature", 2);
            }
        }

        private static String publicKeyPem =
            @"-----BEGIN PUBLIC KEY-----
MIIBtzCCASwGByqGSM44BAEwggEfAoGBAP1/U4EddRIpUt9KnC7s5Of2EbdSPO9E
AMMeP4C2USZpRV1AIlH7WT2NWPq/xfW6MPbLm1Vs14E7gB00b/JmYLdrmVClpJ+f
6AR7ECLCT7up1/63xhv4O1fnxqimFQ8E+4P208UewwI1VBNaFpEy9nXzrith1yrv
8iIDGZ3RSAHHAhUAl2BQjxUjC8yykrmCouuEC/BYHPUCgYEA9+GghdabPd7LvKtc
NrhXuXmUr7v6OuqC+VdMCz0HgmdRWVeOutRZT+ZxBxCBgLRJFnEj6EwoFhO3zwky
jMim4TwWeotUfI0o4KOuHiuzpnWRbqN/C/ohNWLx+2J6ASQ7zKTxvqhRkImog9/h
WuWfBpKLZl6Ae1UlZAFMO/7PSSoDgYQAAoGAbKBn5Gl1Si+Y0Ill01q0ElKXT2n8
0mAVLPtY+U2LlW1qGpHMIToREHMB3TfIWzg92kCewGfSqMS+ZlECCmmv1TNjAXLW
+W+ShmfXcF1G5W02To6WcAKn2GS6ywIiX1KycbofZSLZj/gpnGJzskvEEgLIhXiX
5GtA/XYkqcsMyeg=
-----END PUBLIC KEY-----";
    }
}
