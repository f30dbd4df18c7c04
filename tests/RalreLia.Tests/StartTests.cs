using Xunit;

namespace RalreLia.Tests
{
    public class StartTests
    {
        // With no signed-in state the app starts on the Sign In page, whose button waits for an
        // e-mail with '@' and '.' and a password.
        [Fact]
        public void SignedOutStartShowsSignInThatWaitsForEmailAndPassword()
        {
            using var phone = new Phone(null);
            Assert.Contains("=== Sign In", phone.Screen);
            Assert.Contains("Button SignInButton \"Sign In\" disabled", phone.Screen);
            phone.Do("type EmailEntry lineman@example");
            Assert.Contains("Button SignInButton \"Sign In\" disabled", phone.Do("type PasswordEntry secret"));
            var screen = phone.Do("type EmailEntry lineman@example.com");
            Assert.Contains("Button SignInButton \"Sign In\"\n", screen.Replace("\r", ""));
        }
    }
}
