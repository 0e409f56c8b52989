/// <summary>
/// Maps enum members to text and back: stringValueOf returns the first Description attribute text
/// or else the member name, and enumValueOf scans the declared names in order for a member whose
/// text equals the input.
/// </summary>
public class EnumUtil{

    public static string stringValueOf(System.Enum value)
    {
        System.Reflection.FieldInfo fi = value.GetType().GetField(value.ToString());

        System.ComponentModel.DescriptionAttribute[] attributes =
        (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(
        typeof(System.ComponentModel.DescriptionAttribute), false);

        if (attributes.Length > 0)
        {
            return attributes[0].Description;
        }
        else
        {
            return value.ToString();
        }
    }

    public static object enumValueOf(string value, System.Type enumType)
    {
        string[] names = System.Enum.GetNames(enumType);
        foreach (string name in names)
        {
            // The match is exact and case-sensitive, so a member with a description matches only
            // that description and not its name.
            if (stringValueOf((System.Enum)System.Enum.Parse(enumType, name)).Equals(value))
            {
                return System.Enum.Parse(enumType, name);
            }
        }

        throw new System.ArgumentException("The string is not a description or value of the specified enum.");
    }

}
