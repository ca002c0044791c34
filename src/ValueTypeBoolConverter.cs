/*
 * Maps an EnumValueType binding to a bool for the one option passed as ConverterParameter, and
 * back.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace MelviRix.Monitor
{
    public class ValueTypeBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any failed cast, such as a null value or parameter, yields false instead of
            // throwing.
            try
            {
                EnumValueType valueType = (EnumValueType)value;
                EnumValueType parm = (EnumValueType)parameter;
                return valueType == parm;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checked returns the parameter; unchecked returns Percent when the parameter is Actual
        /// and Actual otherwise, so clearing one option picks the other.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool v = (bool)value;
            EnumValueType valueType = (EnumValueType)parameter;
            if (v)
            {
                return valueType;
            }
            else if (valueType == EnumValueType.Actual)
            {
                return EnumValueType.Percent;
            }
            else
            {
                return EnumValueType.Actual;
            }
        }
    }
}
