/*
 * Returns the text of a named child element, or an empty string when that child is missing, so
 * callers never get null.
 */
using System.Xml.Linq;

namespace SipModificationChecker
{
    static public class Helper
    {
        static public string GetNodeValue(this XElement node, string name)
        {
            string value = "";
            if (node.Element(name) == null)
            {
                value = "";
            }
            else
            {
                value = node.Element(name).Value;
            }
            return value;
        }
    }
}
