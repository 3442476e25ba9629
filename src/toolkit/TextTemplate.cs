/*
 * Builds a string by appending the name of each public property of data's runtime type, in
 * reflection order.
 */
using System.Reflection;

namespace torvolin.common.toolkit
{
class TextTemplate
{
    public static string Execute(string text, object data)
    {
        string result = "";
        foreach (var property in data.GetType().GetProperties())
        {
            result += property.Name;
        }
        return result;
    }
}
}
