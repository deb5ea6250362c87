/*
 * Reflection helpers that translate between enum members and the text of their
 * DescriptionAttribute, in either direction.
 */
namespace Valnenix.PowerControls.Types.SharePoint.Enumerations
{
    using System;
    using System.Reflection;
    using System.ComponentModel;

    public class EnumUtils<T>
    {
        public static string GetDescription(T enumValue, string defDesc)
        {
            string desc = defDesc;
            // GetField looks up the name produced by ToString, so a combined flags value such as
            // "A, B" or an undefined number finds no field, and defDesc is returned.
            FieldInfo fld = enumValue.GetType().GetField(enumValue.ToString());

            if (fld != null)
            {
                object[] attrs = fld.GetCustomAttributes(typeof(DescriptionAttribute), true);

                if (attrs != null && attrs.Length > 0)
                {
                    return ((DescriptionAttribute)attrs[0]).Description;
                }
            }
            return desc;
        }

        public static string GetDescription(T enumValue)
        {
            return GetDescription(enumValue, string.Empty);
        }

        public static T FromDescription(string description)
        {
            FieldInfo[] flds = typeof(T).GetFields();
            foreach (FieldInfo fld in flds)
            {
                object[] attrs = fld.GetCustomAttributes(typeof(DescriptionAttribute), true);
                if (attrs != null && attrs.Length > 0)
                {
                    foreach(DescriptionAttribute attr in attrs)
                    {
                        // The match is exact and case-sensitive, and the first field in reflection
                        // order wins. With no match, default(T) is returned, which cannot be told
                        // apart from a real match on the zero-valued member.
                        if (attr.Description.Equals(description))
                        {
                            return (T)fld.GetValue(null);
                        }
                    }
                }
            }
            return default(T);
        }
    }
}
