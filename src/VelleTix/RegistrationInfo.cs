/*
 * Holds the details a user enters to register a drive; ToString joins only first name, last name
 * and e-mail address with commas.
 */
using System;
using System.Linq;
using System.Text;

namespace VelleTix
{
    public class RegistrationInfo
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string PreferredLanguage { get; set; }

        public string SerialNumber { get; set; }
        public string OperatingSystem { get; set; }
        public string CountryCode { get; set; }
        public bool IsOptIn { get; set; }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(FirstName);
            sb.Append(",");

            sb.Append(LastName);
            sb.Append(",");

            sb.Append(EmailAddress);
            return sb.ToString();
        }
    }
}
