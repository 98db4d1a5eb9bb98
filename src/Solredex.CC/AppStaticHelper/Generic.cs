/*
 * Copies property values by name from one object to another using reflection. It is a shallow
 * copy, so array properties such as CarteImage end up shared.
 */
using System.Reflection;

namespace Solredex.CC.AppStaticHelper
{
    public static class Generic
    {
        /// <summary> 把 from 的可读属性复制到 to 中同名、类型相符的可写属性
        /// 
        /// </summary>
        public static object copyObject2Vo(object from, object to)
        {
            // When the source is null, the result is null, not the target; the target must not be
            // null.
            if (from == null)
                return null;

            foreach (PropertyInfo source in from.GetType().GetProperties())
            {
                PropertyInfo target = to.GetType().GetProperty(source.Name);
                // Properties missing on the target, read-only ones, or ones with incompatible
                // types are skipped without error.
                if (source.CanRead && target != null && target.CanWrite && target.PropertyType.IsAssignableFrom(source.PropertyType))
                {
                    target.SetValue(to, source.GetValue(from));
                }
            }
            return to;
        }
    }
}
