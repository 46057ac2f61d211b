/*
 * Wraps DateTime values, nullable or plain, in WcfDate through extension methods, turning a
 * nullable value that has no value into null.
 */
using System;

namespace IS.Platform.Smev.Common
{
    public static class DateTimeExtension
    {
        public static WcfDate ToWcfDate(this DateTime? date)
        {
            if (!date.HasValue)
                return null;
            
            return new WcfDate(date.Value);
        }

        public static WcfDate ToWcfDate(this DateTime date)
        {
            return new WcfDate(date);
        }
    }
}
