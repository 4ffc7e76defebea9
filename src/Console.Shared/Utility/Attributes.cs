/*
 * Attributes that tag panel types and properties for the property manager, automation and the New
 * Panel dialog. The localized variants of Category, Description and DisplayName store a resources
 * type and key. They resolve the text through LocalizedText when read, falling back to the key
 * itself. EnumDescriptionConverter shows enum fields by their Description text and parses that
 * text back.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Console.Shared
{
    /// <summary>Reads a text from a strongly typed resources class by key (the *Localized attributes).</summary>
    internal static class LocalizedText
    {
        public static string Get(Type ResourceType, string Key)
        {
            // Strongly typed resource classes expose a static ResourceManager property, often
            // non-public, so both visibilities are searched.
            PropertyInfo pi = ResourceType.GetProperty("ResourceManager", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            ResourceManager rm = pi?.GetValue(null) as ResourceManager;
            // If the type has no ResourceManager or the key is missing, the key itself is shown,
            // e.g. "CATEGORY_DATA".
            return rm?.GetString(Key) ?? Key;
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Field)]
    public class CategoryLocalizedAttribute : CategoryAttribute
    {
        private readonly Type _ResourceType;

        /// <summary>
        /// CategoryAttribute stores the key and passes it to GetLocalizedString when Category is
        /// first read. It keeps that result, so the category text is fixed after the first lookup.
        /// </summary>
        public CategoryLocalizedAttribute(Type ResourceType, string ResourceKey) : base(ResourceKey)
        {
            _ResourceType = ResourceType;
        }

        protected override string GetLocalizedString(string value)
        {
            return LocalizedText.Get(_ResourceType, value);
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Field)]
    public class DescriptionLocalizedAttribute : DescriptionAttribute
    {
        private readonly Type _ResourceType;
        private readonly string _ResourceKey;

        public DescriptionLocalizedAttribute(Type ResourceType, string ResourceKey)
        {
            _ResourceType = ResourceType;
            _ResourceKey = ResourceKey;
        }

        public override string Description
        {
            // Unlike the category, the description is looked up again on every read.
            get { return LocalizedText.Get(_ResourceType, _ResourceKey); }
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Event)]
    public class DisplayNameLocalizedAttribute : DisplayNameAttribute
    {
        private readonly Type _ResourceType;
        private readonly string _ResourceKey;

        public DisplayNameLocalizedAttribute(Type ResourceType, string ResourceKey)
        {
            _ResourceType = ResourceType;
            _ResourceKey = ResourceKey;
        }

        public override string DisplayName
        {
            get { return LocalizedText.Get(_ResourceType, _ResourceKey); }
        }
    }

    /// <summary>Open-file filter of a file or folder path property.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FilterStringLocalizedAttribute : Attribute
    {
        private readonly Type _ResourceType;
        private readonly string _ResourceKey;

        public FilterStringLocalizedAttribute(Type ResourceType, string ResourceKey)
        {
            _ResourceType = ResourceType;
            _ResourceKey = ResourceKey;
        }

        public string FilterString
        {
            // The filter text is looked up on every read, like the localized description.
            get { return LocalizedText.Get(_ResourceType, _ResourceKey); }
        }
    }

    /// <summary>Shows a property in the PropertyManager; the filter there asks for Browsable = true.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConsoleBrowsableAttribute : Attribute
    {
        public ConsoleBrowsableAttribute(bool Browsable, bool Expandable)
        {
            this.Browsable = Browsable;
            this.Expandable = Expandable;
        }

        public bool Browsable { get; }
        public bool Expandable { get; }

        public override bool Match(object obj)
        {
            // Only Browsable is compared, so a filter of ConsoleBrowsable(true, false) also
            // matches a property tagged (true, true).
            return obj is ConsoleBrowsableAttribute other && other.Browsable == Browsable;
        }

        public override bool Equals(object obj)
        {
            // Equals compares both flags, unlike Match.
            return obj is ConsoleBrowsableAttribute other && other.Browsable == Browsable && other.Expandable == Expandable;
        }

        public override int GetHashCode()
        {
            // The shift keeps the two mixed cases apart: (true, false) hashes to 1, and (false,
            // true) to 0 ^ (1 << 1) = 2.
            return Browsable.GetHashCode() ^ (Expandable.GetHashCode() << 1);
        }
    }

    /// <summary>A property whose value (an object or a collection) is shown as child nodes and automated.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConsoleBrowsableObjectsAttribute : Attribute
    {
    }

    /// <summary>A property that automation may get and set by its ID ("APID.Prop").</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AutomationEnabledAttribute : Attribute
    {
    }

    /// <summary>A property whose text editor ignores typing.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class TextEditSuppressedAttribute : Attribute
    {
    }

    /// <summary>A panel type that the New Panel dialog lists.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ConsolePanelAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class HelpIDAttribute : Attribute
    {
        public HelpIDAttribute(string ID)
        {
            this.ID = ID;
        }

        public string ID { get; }
    }

    /// <summary>Preview image of a panel type, from a resources class.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ImageAttribute : Attribute
    {
        private readonly Type _ResourceType;
        private readonly string _ResourceKey;

        public ImageAttribute(Type ResourceType, string ResourceKey)
        {
            _ResourceType = ResourceType;
            _ResourceKey = ResourceKey;
        }

        public Bitmap Image
        {
            get
            {
                PropertyInfo pi = _ResourceType.GetProperty("ResourceManager", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                // The result is null when the type has no ResourceManager, the key is missing or
                // the object is not a Bitmap. Each read fetches the object again.
                return (pi?.GetValue(null) as ResourceManager)?.GetObject(_ResourceKey) as Bitmap;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class LayoutInstanceLimitAttribute : Attribute
    {
        public LayoutInstanceLimitAttribute(int MaxCount)
        {
            this.MaxCount = MaxCount;
        }

        public int MaxCount { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SingleInstanceAttribute : Attribute
    {
        /// <summary>
        /// The default lets a bare [SingleInstance] mean true.
        /// </summary>
        public SingleInstanceAttribute(bool SingleInstance = true)
        {
            this.SingleInstance = SingleInstance;
        }

        public bool SingleInstance { get; }
    }

    /// <summary>Shows enum values by their [Description] (or [DescriptionLocalized]) text and reads them back.</summary>
    public class EnumDescriptionConverter : EnumConverter
    {
        public EnumDescriptionConverter(Type type) : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only values of this enum type converted to string take this path. A value with no
            // named field gives "" from the null name, GetField then finds nothing, and the base
            // converter formats the value.
            if (destinationType == typeof(string) && value != null && EnumType.IsInstanceOfType(value))
            {
                FieldInfo fi = EnumType.GetField(Enum.GetName(EnumType, value) ?? "");
                if (fi != null)
                {
                    // DescriptionLocalizedAttribute derives from DescriptionAttribute, so it is
                    // found here too and gives its localized text. Without either attribute, the
                    // field name is used.
                    DescriptionAttribute da = fi.GetCustomAttribute<DescriptionAttribute>();
                    return da != null ? da.Description : fi.Name;
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                foreach (FieldInfo fi in EnumType.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    DescriptionAttribute da = fi.GetCustomAttribute<DescriptionAttribute>();
                    // The text must equal a field's current description exactly. Anything else,
                    // such as a field name, goes to the base EnumConverter.
                    if (da != null && da.Description == text)
                        return fi.GetValue(null);
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
