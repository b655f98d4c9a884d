namespace Obnevio.QuickFields.Processes.PDF
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Resources;
    using System.Text;

    /// <summary>
    /// Lazily created single instance wrapping this assembly's resource set, used by the attributes
    /// below to turn resource keys into display text. A missing key gives null.
    /// </summary>
    internal sealed class SR
    {
        internal const string XmlElementPDFGroups = "PDFFieldGroups";
        internal const string XmlElementPDFProperties = "PDFProperties";
        internal const string XmlAttributeHasPassword = "HasPassword";

        private static SR instance;
        private string resourceClass;
        private ResourceManager resources;

        private SR()
        {
            // Resolves to the same resource name the generated Resources class uses.
            this.resourceClass = typeof(SR).Namespace + ".Resources";
            this.resources = new ResourceManager(this.resourceClass, this.GetType().Assembly);
        }

        public static object GetObject(string name)
        {
            return ((Instance == null) ? null : Instance.resources.GetObject(name));
        }

        public static string GetString(string name)
        {
            return ((Instance == null) ? null : Instance.resources.GetString(name));
        }

        private static SR Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SR();
                }
                return instance;
            }
        }

        public static ResourceManager Resources
        {
            get
            {
                return Instance.resources;
            }
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    internal sealed class SRCategoryAttribute : CategoryAttribute
    {
        /// <summary>
        /// stringId is a resource key. CategoryAttribute looks it up through GetLocalizedString and
        /// keeps the key when the result is null.
        /// </summary>
        public SRCategoryAttribute(string stringId) : base(stringId)
        {
        }

        protected override string GetLocalizedString(string value)
        {
            return SR.GetString(value);
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    internal sealed class SRDescriptionAttribute : DescriptionAttribute
    {
        private bool replaced;

        public SRDescriptionAttribute(string stringId) : base(stringId)
        {
        }

        public override string Description
        {
            get
            {
                // Looked up only once; a missing key leaves the description null.
                if (!this.replaced)
                {
                    this.replaced = true;
                    base.DescriptionValue = SR.GetString(base.Description);
                }
                return base.Description;
            }
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    internal sealed class SRDisplayNameAttribute : DisplayNameAttribute
    {
        private bool replaced;

        public SRDisplayNameAttribute(string stringId) : base(stringId)
        {
        }

        public override string DisplayName
        {
            get
            {
                if (!this.replaced)
                {
                    this.replaced = true;
                    base.DisplayNameValue = SR.GetString(base.DisplayName);
                }
                return base.DisplayName;
            }
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    internal sealed class SRTabbedCategoryAttribute : CategoryAttribute
    {
        private int tabs;

        public SRTabbedCategoryAttribute(string stringId, int tabs) : base(stringId)
        {
            this.tabs = tabs;
        }

        /// <summary>
        /// Prefixes tabs: tabs 2 and text "Input" give "\t\tInput". The tabs change how category
        /// names compare, and a missing key yields the tabs alone.
        /// </summary>
        protected override string GetLocalizedString(string value)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < this.tabs; i++)
            {
                builder.Append('\t');
            }
            builder.Append(SR.GetString(value));
            return builder.ToString();
        }
    }
}
