using System;

namespace IS.Platform.Smev.Common
{
    /// <summary>
    /// Дата в JSON-формате WCF: "/Date(миллисекунды с 01.01.1970 UTC+hhmm)/".
    /// </summary>
    public class WcfDate
    {
        private static readonly DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private readonly DateTime date;

        public WcfDate(DateTime date)
        {
            this.date = date;
        }

        /// <summary>
        /// Дата в формате WCF со смещением местного часового пояса.
        /// </summary>
        public override string ToString()
        {
            long milliseconds = (long)(date.ToUniversalTime() - unixEpoch).TotalMilliseconds;
            TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(date);
            return "/Date(" + milliseconds + (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString("hhmm") + ")/";
        }
    }
}
