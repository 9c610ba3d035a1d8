/*
 * Checks that RegistrationInfo.ToString, the text MainWindow stores in the registry, joins only
 * the first name, last name and email address with commas, leaving out every other property set
 * here.
 */
using VelleTix;
using Xunit;

namespace VelleTix.Tests
{
    public class RegistrationInfoTests
    {
        [Fact]
        public void RegistrationRecordIsFirstNameLastNameAndEmailAddressOnly()
        {
            RegistrationInfo info = new RegistrationInfo
            {
                FirstName = "Ada",
                LastName = "Lovelace",
                EmailAddress = "ada@example.com",
                PreferredLanguage = "en",
                SerialNumber = "VTX-HEALTHY-0001",
                OperatingSystem = "Windows 10",
                CountryCode = "GB",
                IsOptIn = true
            };

            Assert.Equal("Ada,Lovelace,ada@example.com", info.ToString());
        }
    }
}
