/*
 * Maps enum members to the text forms used in the XML and looks members up by that text. Each
 * member may carry one or more Representation attributes. Parsing lowercases the input, compares
 * it with every form of every member, and returns the first member that matches.
 */
using System;
using System.Linq;

namespace CCIParser
{
    [AttributeUsage(AttributeTargets.All, Inherited = true, AllowMultiple = true)]
    public class RepresentationAttribute : Attribute
    {
        public string[] Representations { get; private set; }

        /// <summary>
        /// The first form is stored at index 0 and the alternatives follow in order, so a single
        /// argument gives a one-element array.
        /// </summary>
        public RepresentationAttribute(string representation, params string[] alternativeRepresentations)
        {
            Representations = new string[alternativeRepresentations.Length + 1];
            Representations[0] = representation;
            for (int i = 0; i < alternativeRepresentations.Length; i++)
            {
                Representations[i+1] = alternativeRepresentations[i];
            }
        }

        public static string[] GetRepresentations(Enum value)
        {
            // A member without the attribute falls back to its own name, so undecorated enums
            // still parse by name; a member with several attributes gets all their forms joined.
            var attributes = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(RepresentationAttribute), false).Cast<RepresentationAttribute>();
            if (attributes == null || !attributes.Any())
            {
                return new string[] { value.ToString() };
            }
            return attributes.SelectMany(attribute => attribute.Representations).ToArray();
        }

        public static bool TryParseRepresentation<TEnum>(string representation, out TEnum value) where TEnum : struct, IConvertible
        {
            var enumType = typeof(TEnum);
            if (!enumType.IsEnum)
            {
                throw new ArgumentException();
            }

            // A null representation throws here, before any lookup.
            var lowerCaseRepresentation = representation.ToLowerInvariant();

            // Values are boxed so that FirstOrDefault returns null when nothing matches, which
            // cannot be confused with the enum's zero member.
            var foundValue = enumType.GetEnumValues().Cast<object>().FirstOrDefault(possibleValue =>
            {
                var representations = GetRepresentations((Enum)possibleValue).Select(repr => repr.ToLowerInvariant());
                // Example: "hex" matches the lowercased "HEX" and gives Hexadecimal, while
                // "Hexadecimal" does not match, because a decorated member's name is not one of
                // its forms.
                return representations.Any(repr => repr == lowerCaseRepresentation);
            });

            if (foundValue == null)
            {
                value = default(TEnum);
                return false;
            }

            value = (TEnum)foundValue;
            return true;
        }

        public static TEnum ParseRepresentation<TEnum>(string representation) where TEnum : struct, IConvertible
        {
            TEnum value;
            if (!TryParseRepresentation(representation, out value))
            {
                throw new FormatException("'" + representation + "' does not represent a valid " + typeof(TEnum).Name);
            }
            return value;
        }
    }
}
