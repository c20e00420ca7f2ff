// Stand-in for the part of the Visual Basic runtime library that the page calls and that neither Mono
// nor the Microsoft.VisualBasic NuGet package (which serves CompilerServices: Conversions, Operators)
// provides: Information, Conversion, DateAndTime, Strings and their enums, called members only.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Microsoft.VisualBasic
{
    public enum VbStrConv
    {
        None = 0,
        Uppercase = 1,
        Lowercase = 2,
        ProperCase = 3
    }

    public enum DateInterval
    {
        Year, Quarter, Month, DayOfYear, Day, WeekOfYear, Weekday, Hour, Minute, Second
    }

    public enum FirstDayOfWeek
    {
        System, Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday
    }

    public enum FirstWeekOfYear
    {
        System, Jan1, FirstFourDays, FirstFullWeek
    }

    public static class Information
    {
        public static bool IsDBNull(object expression)
        {
            return expression is DBNull;
        }

        public static bool IsNothing(object expression)
        {
            return expression == null;
        }
    }

    public static class Conversion
    {
        private static readonly Regex LeadingNumber = new Regex(@"^[+-]?(\d+\.?\d*|\.\d+)([eEdD][+-]?\d+)?");

        /// <summary>The number that the text starts with, blanks left out; 0 when it starts with none.</summary>
        public static double Val(string text)
        {
            // Text starting with &H or &O gives 0 here, whereas the Visual Basic Val reads it as a
            // hexadecimal or octal number.
            Match number = LeadingNumber.Match(Regex.Replace(text ?? "", @"\s", ""));
            return number.Success ? double.Parse(number.Value.Replace('d', 'e').Replace('D', 'e'), CultureInfo.InvariantCulture) : 0;
        }

        public static double Val(object expression)
        {
            return expression == null || expression is string ? Val((string)expression) : Convert.ToDouble(expression, CultureInfo.InvariantCulture);
        }

        public static double Int(double number)
        {
            return Math.Floor(number);
        }
    }

    public static class DateAndTime
    {
        /// <summary>Whole minutes from date1 to date2: the one interval the page asks for.</summary>
        public static long DateDiff(DateInterval interval, DateTime date1, DateTime date2, FirstDayOfWeek dayOfWeek, FirstWeekOfYear weekOfYear)
        {
            // Every interval but Minute throws here, whereas the Visual Basic DateDiff accepts all
            // DateInterval values.
            if (interval != DateInterval.Minute)
            {
                throw new ArgumentException("DateDiff: only DateInterval.Minute is supported", "interval");
            }
            return (long)(date2 - date1).TotalMinutes;
        }
    }

    public static class Strings
    {
        public static string Trim(string text)
        {
            return text == null ? "" : text.Trim();
        }

        public static int Len(string text)
        {
            return text == null ? 0 : text.Length;
        }

        public static string StrConv(string text, VbStrConv conversion, int localeID = 0)
        {
            switch (conversion)
            {
                case VbStrConv.Uppercase:
                    return text.ToUpper();
                case VbStrConv.Lowercase:
                    return text.ToLower();
                case VbStrConv.ProperCase:
                    return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(text.ToLower());
                default:
                    return text;
            }
        }
    }
}
