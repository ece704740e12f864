using System;
using System.ComponentModel;

namespace Melradex.Core.Common.Extentions
{
    public static class TypeExtensions
    {
        /// <summary>
        /// Determines whether the specified object is numeric.
        /// </summary>
        /// <param name="t">The t.</param>
        /// <returns><c>true</c> if the object, or the given type, is numeric; otherwise, <c>false</c>.</returns>
        public static bool IsNumeric(this object t)
        {
            // Takes either a Type or an instance. A null instance throws from GetType. A boxed
            // int? arrives as its underlying type.
            Type type;
            if (t is Type)
                type = (Type)t;
            else
                type = t.GetType();

            // GetUnderlyingType returns null for non-nullable types, and Type.GetTypeCode(null) is
            // Empty, so that half is then false.
            return IsNumericType(type) || IsNumericType(Nullable.GetUnderlyingType(type));
        }

        private static bool IsNumericType(Type type)
        {
            // Char, Boolean and DateTime are not treated as numeric.
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Check equal of value and is mondotary
        /// </summary>
        /// <param name="t">The t.</param>
        /// <param name="other">The other.</param>
        /// <returns>
        ///   <c>true</c> if [is equal ignore type] [the specified t]; otherwise, <c>false</c>.
        /// </returns>
        public static bool EqualsIgnoreType(this object t, object other)
        {
            //Relaxed comparisons

            if (other == null) return false;
            // A null t throws. Checks run from strict to loose: exact Equals, numeric conversion,
            // numeric string, then trimmed string equality, e.g. " abc " equals "abc".
            if (t.Equals(other)) return true;

            var tIsNumeric = t.IsNumeric();
            var operandIsNumeric = other.IsNumeric();

            if (tIsNumeric && operandIsNumeric)
            {
                // other is converted to t's type, so the result depends on argument order.
                // 6.EqualsIgnoreType(5.7) is true because 5.7 rounds to int 6, while
                // 5.7.EqualsIgnoreType(6) is false.
                var newOther = t.GetType() == other.GetType() ? other : Convert.ChangeType(other, t.GetType());
                if (newOther.Equals(t))
                    return true;
            }

            var operandAsString = other as string;
            if (tIsNumeric && operandAsString != null && operandAsString.IsNumeric())
            {
                // Convert.ChangeType parses the string with the current culture.
                if (Convert.ChangeType(operandAsString, t.GetType()).Equals(t))
                    return true;
            }

            var tAsString = t as string;
            if (operandIsNumeric && tAsString != null && tAsString.IsNumeric())
            {
                if (Convert.ChangeType(tAsString, other.GetType()).Equals(other))
                    return true;
            }

            if (operandAsString != null && tAsString != null && operandAsString.Trim().Equals(tAsString.Trim()))
                return true;

            return false;
        }

        /// <summary>
        ///   Checks less than of value and is mondotary
        /// </summary>
        /// <param name="t">The t.</param>
        /// <param name="other">The other.</param>
        /// <returns>
        ///   <c>true</c> if [is less than ignore type] [the specified t]; otherwise, <c>false</c>.
        /// </returns>
        public static bool LessThanIgnoreType(this object t, object other)
        {
            //Relaxed comparisons

            if (other == null) return false;
            // True when other is less than t. Example: 7.LessThanIgnoreType("3") is true.
            if (t.Equals(other)) return false;

            var tIsNumeric = t.IsNumeric();
            var operandIsNumeric = other.IsNumeric();
            var operandAsString = other as string;
            var tAsString = t as string;

            if (tIsNumeric && operandIsNumeric)
            {
                var newOther = t.GetType() == other.GetType() ? other as IComparable : Convert.ChangeType(other, t.GetType()) as IComparable;
                if (newOther != null && newOther.CompareTo(t as IComparable) < 0)
                    return true;
            }

            if (tIsNumeric && operandAsString != null && operandAsString.IsNumeric())
            {
                IComparable newOperand = Convert.ChangeType(operandAsString, t.GetType()) as IComparable;
                if (newOperand != null && newOperand.CompareTo(t as IComparable) < 0)
                    return true;
            }

            if (operandIsNumeric && tAsString != null && tAsString.IsNumeric())
            {
                IComparable newT = Convert.ChangeType(tAsString, other.GetType()) as IComparable;
                if (newT != null && newT.CompareTo(other) > 0)
                    return true;
            }

            // Both strings must parse as doubles in the current culture here, or double.Parse
            // throws FormatException.
            if (operandAsString != null && tAsString != null
                && double.Parse(operandAsString) < double.Parse(tAsString.Trim()))
                return true;

            return false;
        }

        /// <summary>
        /// Greater than check
        /// </summary>
        /// <param name="t">The t.</param>
        /// <param name="other">The other.</param>
        /// <returns>
        ///   <c>true</c> if [is greater than ignore type] [the specified t]; otherwise, <c>false</c>.
        /// </returns>
        public static bool GreaterThanIgnoreType(this object t, object other)
        {
            //Relaxed comparisons

            if (other == null) return false;
            // True when other is greater than t. Example: 3.GreaterThanIgnoreType("7") is true.
            if (t.Equals(other)) return false;

            var tIsNumeric = t.IsNumeric();
            var operandIsNumeric = other.IsNumeric();
            var operandAsString = other as string;
            var tAsString = t as string;

            if (tIsNumeric && operandIsNumeric)
            {
                var newOther = t.GetType() == other.GetType() ? other as IComparable : Convert.ChangeType(other, t.GetType()) as IComparable;
                if (newOther != null && newOther.CompareTo(t as IComparable) > 0)
                    return true;
            }

            if (tIsNumeric && operandAsString != null && operandAsString.IsNumeric())
            {
                IComparable newOperand = Convert.ChangeType(operandAsString, t.GetType()) as IComparable;
                if (newOperand != null && newOperand.CompareTo(t as IComparable) > 0)
                    return true;
            }

            if (operandIsNumeric && tAsString != null && tAsString.IsNumeric())
            {
                IComparable newT = Convert.ChangeType(tAsString, other.GetType()) as IComparable;
                if (newT != null && newT.CompareTo(other) < 0)
                    return true;
            }

            if (operandAsString != null && tAsString != null
                && double.Parse(operandAsString) > double.Parse(tAsString.Trim()))
                return true;

            return false;
        }

        public static object ConvertStringToNullableType(Type target, string value)
        {
            // A null target returns the string unchanged, whereas ConvertObjectToNullableType
            // throws for one.
            if (target == null) return value;

            if (target.IsGenericType && target.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                if (string.IsNullOrEmpty(value))
                {
                    return null;
                }
                else
                {
                    // The converter of target reads the string. When it cannot convert, null is
                    // returned instead of throwing.
                    var tc = TypeDescriptor.GetConverter(target);
                    if (tc.CanConvertFrom(typeof(string)))
                        return tc.ConvertFrom(value);
                    else
                        return null;
                }
            }
            else
            {
                // Non-nullable targets parse with the current culture and throw on text like ""
                // for int.
                return Convert.ChangeType(value, target);
            }
        }

        public static object ConvertObjectToNullableType(Type target, object value)
        {
            if (target == null) throw new ArgumentException("Cannot convert to null type");

            if (target.IsGenericType && target.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                // A null value or one whose text is empty becomes null, so "" to int? gives null.
                if (value == null || String.IsNullOrEmpty(value.ToString()))
                    return null;

                return Convert.ChangeType(value, target.GetGenericArguments()[0]);
            }
            // A null value with a value-type target throws InvalidCastException from
            // Convert.ChangeType.
            return Convert.ChangeType(value, target);
        }
    }
}
