using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace ContManager.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode, CompilerGenerated]
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;
        internal Resources()
        {
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if(object.ReferenceEquals(resourceMan, null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("ContManager.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
        internal static System.Drawing.Bitmap CheckGrammarHS
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("CheckGrammarHS", resourceCulture);
            }
        }
        internal static System.Drawing.Bitmap CopyHS
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("CopyHS", resourceCulture);
            }
        }
        internal static System.Drawing.Bitmap CutHS
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("CutHS", resourceCulture);
            }
        }
        internal static System.Drawing.Bitmap DeleteHS
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("DeleteHS", resourceCulture);
            }
        }
        internal static System.Drawing.Bitmap DocumentHS
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("DocumentHS", resourceCulture);
            }
        }
        internal static System.Drawing.Bitmap Edit_RedoHS
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("Edit_RedoHS", resourceCulture);
            }
        }
        internal static System.Drawing.Bitmap Edit_UndoHS
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("Edit_UndoHS", resourceCulture);
            }
        }
        internal static System.Drawing.Bitmap NewDocumentHS
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("NewDocumentHS", resourceCulture);
            }
        }
        internal static System.Drawing.Bitmap openHS
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("openHS", resourceCulture);
            }
        }
        internal static System.Drawing.Bitmap OptionsHS
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("OptionsHS", resourceCulture);
            }
        }
        internal static System.Drawing.Bitmap PasteHS
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("PasteHS", resourceCulture);
            }
        }
        internal static System.Drawing.Bitmap saveHS
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("saveHS", resourceCulture);
            }
        }
        internal static System.Drawing.Bitmap unionsigns
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("unionsigns", resourceCulture);
            }
        }
    }
}
