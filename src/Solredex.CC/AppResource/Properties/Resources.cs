/*
 * Loads the client's icon once, from a resource embedded in this assembly, when the class is first
 * used.
 */
using System.Drawing;

namespace Solredex.CC.AppResource.Properties
{
    /// <summary> 客户端资源。Logo.ico 是空白占位图标
    /// 
    /// </summary>
    public static class Resources
    {
        public static Icon Logo { get; } = new Icon(typeof(Resources).Assembly.GetManifestResourceStream("Solredex.CC.AppResource.Logo.ico"));
    }
}
