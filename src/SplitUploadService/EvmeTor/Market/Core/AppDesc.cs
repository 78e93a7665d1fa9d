using System.Reflection;

namespace EvmeTor.Market.Core
{
    /// <summary>
    /// 程序的名称、版本、说明 (读自程序集的属性)
    /// </summary>
    public class AppDesc
    {
        public static AppDesc Instance { get; } = new AppDesc();

        public string Name { get; private set; }
        public string Version { get; private set; }
        public string Description { get; private set; }
        public string Copyright { get; private set; }

        public void Load(Assembly assembly)
        {
            // Falls back to the assembly's simple name when no product attribute is present.
            Name = assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? assembly.GetName().Name;
            Version = assembly.GetName().Version.ToString();
            Description = assembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description;
            Copyright = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
        }
    }
}
