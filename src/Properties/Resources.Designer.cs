namespace Soldenix.Tools.SelleTra.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("Soldenix.Tools.SelleTra.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static byte[] Microsoft_Expression_Drawing
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("Microsoft_Expression_Drawing")));
            }
        }

        internal static byte[] Newtonsoft_Json
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("Newtonsoft_Json")));
            }
        }

        internal static byte[] SoldenixToolsUpdater
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("SoldenixToolsUpdater")));
            }
        }

        internal static byte[] spinner
        {
            get
            {
                return ((byte[])(ResourceManager.GetObject("spinner")));
            }
        }
    }
}
