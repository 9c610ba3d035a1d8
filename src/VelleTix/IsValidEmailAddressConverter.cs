/*
 * Decides, by shape alone, whether a bound string looks like an e-mail address: one "@", a
 * non-blank part before it, and a domain of at least two non-blank dot-separated labels.
 */
using System;
using System.Windows.Data;

namespace VelleTix
{
    class IsValidEmailAddressConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string email = value as string;
            if (!String.IsNullOrWhiteSpace(email))
            {
                string[] parts = email.Split('@');
                if (2 == parts.Length)
                {
                    if (!String.IsNullOrWhiteSpace(parts[0]))
                    {
                        parts = parts[1].Split('.');
                        if (parts.Length >= 2)
                        {
                            bool ret = true;
                            foreach (string part in parts)
                            {
                                ret &= (!String.IsNullOrWhiteSpace(part));
                            }
                            return ret;
                        }
                    }
                }
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
