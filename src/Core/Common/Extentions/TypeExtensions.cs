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
        /// Checks whether the values are equal, ignoring their types.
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
                // Values of different types are compared as doubles, so no fraction is rounded away
                // and the order of the arguments doesn't matter: 6.EqualsIgnoreType(5.7) is false.
                bool sameType = t.GetType() == other.GetType();
                var newOther = sameType ? other : Convert.ToDouble(other);
                if (newOther.Equals(sameType ? t : Convert.ToDouble(t)))
                    return true;
            }

            var operandAsString = other as string;
            if (tIsNumeric && operandAsString != null && operandAsString.IsNumeric())
            {
                // Convert.ChangeType parses the string with the current culture. Text that the
                // type cannot hold, such as "5.5" or "-" for an int, is not equal.
                try
                {
                    if (Convert.ChangeType(operandAsString, t.GetType()).Equals(t))
                        return true;
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                {
                }
            }

            var tAsString = t as string;
            if (operandIsNumeric && tAsString != null && tAsString.IsNumeric())
            {
                try
                {
                    if (Convert.ChangeType(tAsString, other.GetType()).Equals(other))
                        return true;
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                {
                }
            }

            if (operandAsString != null && tAsString != null && operandAsString.Trim().Equals(tAsString.Trim()))
                return true;

            return false;
        }

        /// <summary>
        /// Checks whether other is less than t, ignoring their types.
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
                // Values of different types are compared as doubles, so no fraction is rounded away
                // and a large value doesn't overflow a narrower type.
                bool sameType = t.GetType() == other.GetType();
                var newOther = sameType ? other as IComparable : Convert.ToDouble(other);
                if (newOther != null && newOther.CompareTo(sameType ? t : Convert.ToDouble(t)) < 0)
                    return true;
            }

            // Text that the type it is converted to cannot hold, such as "5.5" or "-" for an int,
            // gives no result here.
            if (tIsNumeric && operandAsString != null && operandAsString.IsNumeric())
            {
                try
                {
                    IComparable newOperand = Convert.ChangeType(operandAsString, t.GetType()) as IComparable;
                    if (newOperand != null && newOperand.CompareTo(t as IComparable) < 0)
                        return true;
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                {
                }
            }

            if (operandIsNumeric && tAsString != null && tAsString.IsNumeric())
            {
                try
                {
                    IComparable newT = Convert.ChangeType(tAsString, other.GetType()) as IComparable;
                    if (newT != null && newT.CompareTo(other) > 0)
                        return true;
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                {
                }
            }

            // Two strings compare only when both parse as doubles in the current culture; other
            // text gives false.
            double operandNumber, tNumber;
            if (operandAsString != null && tAsString != null
                && double.TryParse(operandAsString, out operandNumber) && double.TryParse(tAsString.Trim(), out tNumber)
                && operandNumber < tNumber)
                return true;

            return false;
        }

        /// <summary>
        /// Checks whether other is greater than t, ignoring their types.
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
                // Values of different types are compared as doubles, so no fraction is rounded away
                // and a large value doesn't overflow a narrower type.
                bool sameType = t.GetType() == other.GetType();
                var newOther = sameType ? other as IComparable : Convert.ToDouble(other);
                if (newOther != null && newOther.CompareTo(sameType ? t : Convert.ToDouble(t)) > 0)
                    return true;
            }

            // Text that the type it is converted to cannot hold, such as "5.5" or "-" for an int,
            // gives no result here.
            if (tIsNumeric && operandAsString != null && operandAsString.IsNumeric())
            {
                try
                {
                    IComparable newOperand = Convert.ChangeType(operandAsString, t.GetType()) as IComparable;
                    if (newOperand != null && newOperand.CompareTo(t as IComparable) > 0)
                        return true;
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                {
                }
            }

            if (operandIsNumeric && tAsString != null && tAsString.IsNumeric())
            {
                try
                {
                    IComparable newT = Convert.ChangeType(tAsString, other.GetType()) as IComparable;
                    if (newT != null && newT.CompareTo(other) < 0)
                        return true;
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                {
                }
            }

            double operandNumber, tNumber;
            if (operandAsString != null && tAsString != null
                && double.TryParse(operandAsString, out operandNumber) && double.TryParse(tAsString.Trim(), out tNumber)
                && operandNumber > tNumber)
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
