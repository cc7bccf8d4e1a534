/*
 * Converts between Unix seconds and DateTime. The epoch is midnight 1970-01-01 passed through the
 * current time zone's ToLocalTime, so all three methods work in local time with the offset that
 * applies at the epoch.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace App.Utilities {
    using System;
    
    /// <summary>
    /// Unix时间戳转换
    /// </summary>
    public static class UnixTime {

        /// <summary>
        /// 时间戳转为C#格式时间
        /// </summary>
        /// <param name="timeStamp">Unix时间戳格式</param>
        /// <returns>C#格式时间</returns>
        public static DateTime FromUnixTime(double timeStamp)
        {
            DateTime dateTimeStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            // A timeStamp of 86400 gives the local epoch plus one day, and fractional seconds are
            // kept.
            return dateTimeStart.AddSeconds(timeStamp);
        }
        /// <summary>
        /// DateTime时间格式转换为Unix时间戳格式
        /// </summary>
        /// <param name="time"> DateTime时间格式</param>
        /// <returns>Unix时间戳格式</returns>
        public static int ToUnixTime(System.DateTime time)
        {
            System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));

            // Convert.ToInt32 rounds half to even, so 2.5 seconds becomes 2. It throws
            // OverflowException when the result is past Int32.MaxValue seconds from the epoch.
            return Convert.ToInt32((time - startTime).TotalSeconds);
        }
        /// <summary>
        /// 当前时间转换为时间戳
        /// </summary>
        /// <returns></returns>
        public static int UnixTimeNow()
        {
            System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            // Uses DateTime.Now at the moment of the call, with the same rounding and overflow
            // rules as ToUnixTime.
            return Convert.ToInt32((DateTime.Now - startTime).TotalSeconds);
        }
    }
}
