/*
 * Turns a DateTime into date-only text in year-month-day order, dropping the time of day.
 */
using System;

namespace Beltezo.FrameWork.Extension
{
    public static class DateTimeExtension
    {
        /// <summary>The date alone, as yyyy-MM-dd.</summary>
        public static string ToDateString(this DateTime value)
        {
            return value.ToString("yyyy-MM-dd");
        }
    }
}
