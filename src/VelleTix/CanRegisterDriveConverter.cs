/*
 * Combines several bound values into one flag: true only when every string among them has visible
 * text and every bool among them is true.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace VelleTix
{
    class CanRegisterDriveConverter : IMultiValueConverter
    {

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool ret = true;
            // Items that are neither string nor bool, such as null, are skipped, so an empty array
            // gives true; {"A", false} gives false.
            foreach(object item in values)
            {
                if(item is string)
                {
                    string s = item as string;
                    ret &= (!String.IsNullOrWhiteSpace(s));
                }
                else if(item is bool)
                {
                    ret &= System.Convert.ToBoolean(item);
                }
            }
            return ret;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the forward direction is supported.
            throw new NotSupportedException();
        }
    }
}
