/*
 * Checks that EncryptSupport output for a user name differs from the plain text and decrypts back
 * to it under that name. The same text encrypted under another name gives different output, and it
 * does not decrypt under the first name.
 */
using Xunit;

namespace MivaVel.Tests
{
    public class EncryptSupportTests
    {
        [Fact]
        public void EncryptedTextDecryptsForTheSameUserOnly()
        {
            // lengths below, at and over one and two 16-byte blocks with the added newline
            foreach (string text in new[] { "", "secret", "fifteen-chars!!", "sixteen-chars!!!", "a longer pass phrase of 33 chars." })
            {
                string enc = EncryptSupport.EncryptForUser("alice", text);
                Assert.NotEqual(text, enc);
                Assert.Equal(text, EncryptSupport.DecryptForUser("alice", enc));
            }
            string other = EncryptSupport.EncryptForUser("bob", "secret");
            Assert.NotEqual(EncryptSupport.EncryptForUser("alice", "secret"), other);
            Assert.NotEqual("secret", EncryptSupport.DecryptForUser("alice", other));
        }
    }
}
