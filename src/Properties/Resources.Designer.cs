namespace IxbeVik.Properties
{
    /// <summary>
    /// Typed access to the images in Resources.resx.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal Resources()
        {
        }

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                    resourceMan = new global::System.Resources.ResourceManager("IxbeVik.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap Active
        {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Active"))); }
        }

        internal static System.Drawing.Bitmap Deactive
        {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Deactive"))); }
        }

        internal static System.Drawing.Bitmap DwnPNG
        {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("DwnPNG"))); }
        }
    }
}
