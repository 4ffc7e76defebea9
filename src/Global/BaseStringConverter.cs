/*
 * Supplies a fixed drop-down list of values for a property, where each value can be shown under
 * its own display name. AddValue fills two parallel lists, so index i in Values and Names always
 * describes one entry. ConvertTo maps a stored value to its name for display, and ConvertFrom maps
 * a picked or typed name back to its value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Console.Shared
{
    public class BaseStringConverter : StringConverter
    {
        protected List<string> Values = new List<string>();
        protected List<string> Names = new List<string>();
        protected bool Exclusive = true;

        public BaseStringConverter(bool _Exclusive = true)
        {
            Exclusive = _Exclusive;
        }
        public void AddValue(string Value, string Name = null)
        {
            // An empty or null name makes the value its own name, e.g. AddValue("A") stores "A" in
            // both lists.
            if (string.IsNullOrEmpty(Name))
            {
                Name = Value;
            }
            Values.Add(Value);
            Names.Add(Name);
        }
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return Exclusive;
        }
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(Values);
        }
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // The match is exact and case-sensitive and the first equal name wins; text that
            // matches no name comes back unchanged, which is what a non-exclusive list receives
            // for free input.
            int index = Names.FindIndex(delegate(string x) { return x == (string)value; });
            if (index >= 0)
                return Values[index];
            return value;
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            int index = Values.FindIndex(delegate(string x) { return x == (string)value; });
            if (index >= 0)
                return Names[index];
            return value;
        }
    }
}
