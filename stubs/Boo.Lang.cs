// Small working replacement for the Boo.Lang script runtime: only what MessagePack.cs calls.
using System;
using System.Collections;

namespace Boo.Lang
{
    // MessagePack tells maps by their type's name, so the class stays "Hash".
    public class Hash : Hashtable
    {
    }

    public static class Builtins
    {
        public static void print(object message)
        {
            Console.WriteLine(message);
        }
    }
}

namespace Boo.Lang.Runtime
{
    public static class RuntimeServices
    {
        // Numbers compare by value whatever their boxed type; a bool is no number, so 0 is never false.
        public static bool EqualityOperator(object lhs, object rhs)
        {
            if (lhs == null || rhs == null)
                return lhs == rhs;
            if (IsNumber(lhs) && IsNumber(rhs))
                return Convert.ToDouble(lhs) == Convert.ToDouble(rhs);
            return lhs.Equals(rhs);
        }

        public static long UnboxInt64(object value) => Convert.ToInt64(value);
        public static int UnboxInt32(object value) => Convert.ToInt32(value);
        public static float UnboxSingle(object value) => Convert.ToSingle(value);
        public static double UnboxDouble(object value) => Convert.ToDouble(value);

        public static object Coerce(object value, Type toType)
        {
            if (value == null || toType.IsInstanceOfType(value))
                return value;
            if (toType == typeof(string))
                return Convert.ToString(value);
            if (toType == typeof(UnityScript.Lang.Array))
                return new UnityScript.Lang.Array((IEnumerable)value);
            return Convert.ChangeType(value, toType);
        }

        private static bool IsNumber(object value)
        {
            TypeCode code = Type.GetTypeCode(value.GetType());
            return code >= TypeCode.SByte && code <= TypeCode.Decimal;
        }
    }
}
