/*
 * Checks that DataCoderUtils.Coder output decodes back to the input with the same key. Passing
 * false to Coder gives the uppercase hex of the bytes behind its Base64 form. Decoding with
 * another key must not give the text back.
 */
using System;
using System.Security.Cryptography;
using TelroLia.Utils;
using Xunit;

namespace TelroLia.Tests
{
    /// <summary>
    /// The coder of ApiCacheManager's cache files.
    /// </summary>
    public class DataCoderUtilsTests
    {
        private const string Key = "0f8fad5b-d9cb-469f-a165-70867728950e";
        private const string OtherKey = "7c9e6679-7425-40de-944b-e07fc1f90ae7";

        [Fact]
        public void CoderRoundTripsGivesHexFormAndOtherKeyDoesNotDecode()
        {
            string reply = "{\"country_code\":\"DE\",\"city\":\"Berlin\"}";

            string coded = DataCoderUtils.Coder(reply, Key);

            Assert.Equal(reply, DataCoderUtils.Decoder(coded, Key));
            Assert.Equal(Convert.ToHexString(Convert.FromBase64String(coded)), DataCoderUtils.Coder(reply, Key, false));

            // A wrong key may throw CryptographicException or return other text. Either way the
            // assertion below passes, since the null left by a throw differs from reply.
            string decodedWithOtherKey = null;
            try
            {
                decodedWithOtherKey = DataCoderUtils.Decoder(coded, OtherKey);
            }
            catch (CryptographicException)
            {
            }
            Assert.NotEqual(reply, decodedWithOtherKey);
        }
    }
}
