/*
 * Maps enum members to the text of their Description attribute and back again, falling back to the
 * member name where no attribute is present.
 */
using System;
using System.Reflection;
using System.ComponentModel;

/// <summary>
/// Extract System.ComponentModel.Description from a generic enum type's element.
/// </summary>
public class EnumUtil
{
    /// <summary>
    /// Extract System.ComponentModel.Description from a generic enum type's element.
    /// </summary>
    /// <param name="value">any type of enum type's element.</param>
    /// <returns>the string of value's System.ComponentModel.Description attribute.</returns>
    public static string stringValueOf(Enum value)
    {
        // Looks up the public static field that backs the member, by its name, because the
        // attribute is attached to that field.
        FieldInfo fi = value.GetType().GetField(value.ToString());

        DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

        // Only the first Description attribute is used. A member without one is represented by its
        // name.
        if (attributes.Length > 0)
            return attributes[0].Description;
        else
            return value.ToString();
    }

    public static object enumValueOf(string value, Type enumType)
    {
        string[] names = Enum.GetNames(enumType);
        foreach (string name in names)
        {
            // Matches by description, or by name for members without one. For example, a member
            // Red with Description "Crimson" matches "Crimson" but not "Red". The first match in
            // Enum.GetNames order wins, and a string that matches nothing throws.
            if (stringValueOf((Enum)Enum.Parse(enumType, name)).Equals(value))
            {
                return Enum.Parse(enumType, name);
            }
        }

        throw new ArgumentException("The string is not a description or value of the specified enum.");
    }
}
