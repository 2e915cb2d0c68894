/*
 * Supplies the lookup and typed-read helpers used by all loaders. Every reader follows one
 * pattern: find the attribute or child element by exact, case-sensitive name, then try to convert
 * its text. A missing or unconvertible value either throws a plain Exception with the given
 * message or returns the default. A present but invalid value is handled like an absent one, so
 * passing a message makes a value both required and well formed.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace CCIParser
{
    public static class XmlExtensions
    {
        /// <summary>
        /// Iterates lazily and compares Name exactly, namespace prefix included, yielding only
        /// matching direct children in document order.
        /// </summary>
        public static IEnumerable<XmlNode> GetChildNodesByTagName(this XmlNode node, string name)
        {
            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode.Name == name)
                {
                    yield return childNode;
                }
            }
        }

        /// <summary>
        /// Without a message, a missing child returns null, which optional lookups such as fixData
        /// test for; with a message, it throws.
        /// </summary>
        public static XmlNode GetFirstChildNodeByTagName(this XmlNode node, string name, string exceptionMessage = null)
        {
            foreach (XmlNode childNode in node.ChildNodes)
            {
                if (childNode.Name == name)
                {
                    return childNode;
                }
            }
            if (exceptionMessage != null)
            {
                throw new Exception(exceptionMessage);
            }
            return null;
        }

        /// <summary>
        /// Relies on Attributes being non-null, which holds for element nodes.
        /// </summary>
        public static bool HasAttribute(this XmlNode node, string name)
        {
            return node.Attributes.GetNamedItem(name) != null;
        }

        /// <summary>
        /// An attribute that exists with an empty value returns the empty string, not the default.
        /// </summary>
        public static string GetStringAttribute(this XmlNode node, string name, string defaultValue = null, string exceptionMessage = null)
        {
            var attribute = node.Attributes.GetNamedItem(name);
            if (attribute == null)
            {
                if (exceptionMessage != null)
                {
                    throw new Exception(exceptionMessage);
                }
                return defaultValue;
            }
            return attribute.Value;
        }

        public static bool GetBoolAttribute(this XmlNode node, string name, bool defaultValue = false, string exceptionMessage = null)
        {
            bool value;
            var attribute = node.Attributes.GetNamedItem(name);
            // Boolean.TryParse accepts true and false in any letter case, so "1" or "yes" count as
            // invalid.
            if (attribute == null || !Boolean.TryParse(attribute.Value, out value))
            {
                if (exceptionMessage != null)
                {
                    throw new Exception(exceptionMessage);
                }
                return defaultValue;
            }
            return value;
        }

        public static int GetIntAttribute(this XmlNode node, string name, int defaultValue = 0, string exceptionMessage = null)
        {
            int value;
            var attribute = node.Attributes.GetNamedItem(name);
            // Int32.TryParse accepts decimal digits only, so "0x10" is invalid and gives the
            // default or throws.
            if (attribute == null || !Int32.TryParse(attribute.Value, out value))
            {
                if (exceptionMessage != null)
                {
                    throw new Exception(exceptionMessage);
                }
                return defaultValue;
            }
            return value;
        }

        /// <summary>
        /// Works like GetIntAttribute but defaults to null, so a caller can tell a missing value
        /// apart from zero.
        /// </summary>
        public static int? GetNullableIntAttribute(this XmlNode node, string name, int? defaultValue = default(int?), string exceptionMessage = null)
        {
            int value;
            var attribute = node.Attributes.GetNamedItem(name);
            if (attribute == null || !Int32.TryParse(attribute.Value, out value))
            {
                if (exceptionMessage != null)
                {
                    throw new Exception(exceptionMessage);
                }
                return defaultValue;
            }
            return value;
        }

        public static char GetCharAttribute(this XmlNode node, string name, char defaultValue = default(char), string exceptionMessage = null)
        {
            var attribute = node.Attributes.GetNamedItem(name);
            // Only the first character is kept, so "abc" gives 'a'; an empty value counts as
            // missing.
            if (attribute == null || String.IsNullOrEmpty(attribute.Value))
            {
                if (exceptionMessage != null)
                {
                    throw new Exception(exceptionMessage);
                }
                return defaultValue;
            }
            return attribute.Value[0];
        }

        public static T GetEnumAttribute<T>(this XmlNode node, string name, T defaultValue = default(T), string exceptionMessage = null) where T : struct, IConvertible
        {
            var enumType = typeof(T);
            // The struct and IConvertible constraint does not limit T to enums, so non-enum types
            // are rejected at run time.
            if (!enumType.IsEnum)
            {
                throw new ArgumentException();
            }

            T value;
            var attribute = node.Attributes.GetNamedItem(name);
            if (attribute != null)
            {
                // Representations are tried first, ignoring case, then Enum.TryParse with the
                // member name, which is case-sensitive and also accepts numeric text; for
                // EncryptionType, "aes" matches through "AES" and "TripleDes" only through the
                // member name.
                if (RepresentationAttribute.TryParseRepresentation<T>(attribute.Value, out value)
                    || Enum.TryParse(attribute.Value, out value))
                {
                    return value;
                }
            }

            if (exceptionMessage != null)
            {
                throw new Exception(exceptionMessage);
            }
            return defaultValue;
        }

        /// <summary>
        /// Returns the text of the first matching child, including the text of nested elements; an
        /// empty child gives an empty string.
        /// </summary>
        public static string GetChildNodeContentAsString(this XmlNode node, string name, string defaultValue = null, string exceptionMessage = null)
        {
            var childNode = node.GetFirstChildNodeByTagName(name);
            if (childNode != null)
            {
                return childNode.InnerText;
            }
            if (exceptionMessage != null)
            {
                throw new Exception(exceptionMessage);
            }
            return defaultValue;
        }

        public static bool GetChildNodeContentAsBool(this XmlNode node, string name, bool defaultValue = false, string exceptionMessage = null)
        {
            bool value;
            var childNode = node.GetFirstChildNodeByTagName(name);
            if (childNode != null && Boolean.TryParse(childNode.InnerText, out value))
            {
                return value;
            }
            if (exceptionMessage != null)
            {
                throw new Exception(exceptionMessage);
            }
            return defaultValue;
        }

        public static int GetChildNodeContentAsInt(this XmlNode node, string name, int defaultValue = 0, string exceptionMessage = null)
        {
            int value;
            var childNode = node.GetFirstChildNodeByTagName(name);
            if (childNode != null && Int32.TryParse(childNode.InnerText, out value))
            {
                return value;
            }
            if (exceptionMessage != null)
            {
                throw new Exception(exceptionMessage);
            }
            return defaultValue;
        }

        public static T GetChildNodeContentAsEnum<T>(this XmlNode node, string name, T defaultValue = default(T), string exceptionMessage = null) where T : struct, IConvertible
        {
            var enumType = typeof(T);
            if (!enumType.IsEnum)
            {
                throw new ArgumentException();
            }

            T value;
            var childNode = node.GetFirstChildNodeByTagName(name);
            // Unlike GetEnumAttribute, this tries only representations and has no Enum.TryParse
            // fallback, so numeric text or a decorated member's own name is rejected.
            if (childNode != null && RepresentationAttribute.TryParseRepresentation<T>(childNode.InnerText, out value))
            {
                return value;
            }
            if (exceptionMessage != null)
            {
                throw new Exception(exceptionMessage);
            }
            return defaultValue;
        }
    }
}
