/*
 * Declares an empty public class with no fields or methods.
 */
using Common;

namespace XmlToValnetix
{
    public class deneme
    {
    }
}
