/*
 * Converts loosely to long. For example, "12" gives 12, while "abc" or 1e30 fail inside
 * Convert.ToInt64, and both give def.
 */
using System;

namespace Solredex.CC.DigitalHelper
{
    public static class DigitalConvert
    {
        /// <summary> 转为 long，为 null 或无法转换时返回 def
        /// 
        /// </summary>
        public static long ToLong(object value, long def)
        {
            try
            {
                return value == null ? def : Convert.ToInt64(value);
            }
            catch (Exception)
            {
                return def;
            }
        }
    }
}
