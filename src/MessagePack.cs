/*
 * Converts values to and from a UnityScript Array of byte numbers (0–255) using the type bytes of
 * the MessagePack format. pack walks the input recursively through the object-typed encode, and
 * every nested call appends header and payload bytes to the same array; the typed encode overloads
 * only box their argument and return to it. unpack loads the input into _buf, and decode consumes
 * it by pre-incrementing _idx, recursing for map values and array elements. For that reason _idx
 * starts at -1, and every branch must leave it on the last byte it read. Both directions report
 * failure through the shared _error flag, which each public entry point resets and checks before
 * returning. Strings can be turned into number arrays and back through the one-character tables
 * built in the constructor.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;

/// <summary>
/// Encoding and decoding keep their progress in instance fields, so calls on one instance share
/// _error, and decoding calls also share _buf, _idx and _decodeDepth.
/// </summary>
[Serializable]
public class MessagePack
{
    /// <summary>
    /// Fills the two lookup tables so that each number from 0 to 255 maps to the one-character
    /// string with that code, and each such string maps back; e.g. 65 pairs with "A". The depth
    /// limit of 512 is compared against map nesting in encode and against map plus array nesting in
    /// decode.
    /// </summary>
    public MessagePack()
    {
        _bin2num = new Boo.Lang.Hash();
        _num2bin = new Boo.Lang.Hash();
        _buf = new UnityScript.Lang.Array();
        _MAX_DEPTH = 512;
        for (int i = 0; i < 256; i++)
        {
            _num2bin[i] = ((char)i).ToString();
            _bin2num[((char)i).ToString()] = i;
        }
    }

    /// <summary>
    /// Clears _error before encoding so that a failure from an earlier call does not carry into
    /// this one. With toString true, the byte numbers are joined by commas, so true becomes "195";
    /// otherwise the array itself is returned. Any error during the walk makes the result null and
    /// discards the partial output.
    /// </summary>
    public virtual object pack(object data, bool toString)
    {
        _error = false;
        UnityScript.Lang.Array array = new UnityScript.Lang.Array();
        UnityScript.Lang.Array encoded = encode(array, data, 0);
        object result;
        if (_error)
        {
            result = null;
        }
        else
        {
            if (toString)
            {
                string text = encoded.Join(",");
                result = text;
            }
            else
            {
                result = encoded;
            }
        }

        return result;
    }

    /// <summary>
    /// Short form that returns the byte array instead of the comma-joined text.
    /// </summary>
    public virtual object pack(object data)
    {
        return pack(data, false);
    }

    /// <summary>
    /// A string input is split into one number per character through toByteArray, which matches the
    /// form byteArrayToByteString produces; any other input is coerced to a UnityScript Array.
    /// Because decode advances _idx before reading, _idx starts at -1 so that the first read hits
    /// index 0. Depth and error state are reset on each call, and the decoded value is replaced by
    /// null when _error was set.
    /// </summary>
    public virtual object unpack(object data)
    {
        object buffer;

        if (UnityScript.Lang.UnityRuntimeServices.GetTypeOf(data).Name.ToLower() == "string")
        {
            buffer = toByteArray(data);
        }
        else
        {
            buffer = data;
        }

        if (!(buffer is UnityScript.Lang.Array))
            buffer = Boo.Lang.Runtime.RuntimeServices.Coerce(buffer, typeof(UnityScript.Lang.Array));
        _buf = (UnityScript.Lang.Array)buffer;
        _idx = -1;
        _error = false;
        _decodeDepth = 0;
        object decoded = decode(new object());
        return _error ? null : decoded;
    }

    /// <summary>
    /// Appends the encoding of mix to rv and returns rv. Scalars are written in full at once. For
    /// strings and maps, a one-slot placeholder is pushed first and replaced by the length header
    /// once the payload size is known; arrays write their header up front because their length is
    /// already known. Nested values are appended to the same rv by recursive calls whose return
    /// values are ignored.
    /// </summary>
    protected virtual UnityScript.Lang.Array encode(UnityScript.Lang.Array rv, object mix, int depth)
    {
        if (_debug)
        {
            Debug.Log("=====================\nstart encode");
            Debug.Log("=====================");
            Debug.Log(mix);
        }

        long count = 0L;
        int index = 0;
        int length = 0;
        int code = 0;
        int start = 0;
        long high = 0L;
        long low = 0L;
        // null, false and true are tested before any type lookup and become the single bytes 0xC0,
        // 0xC2 and 0xC3.
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(mix, null))
        {
            rv.push(0xC0);
        }
        else
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(mix, false))
        {
            rv.push(0xC2);
        }
        else
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(mix, true))
        {
            rv.push(0xC3);
        }
        else
        {
            Type type = UnityScript.Lang.UnityRuntimeServices.GetTypeOf(mix);
            if (_debug)
                Debug.Log("is array:" + type.IsArray);
            // Native .NET arrays add nothing at this level. The map and array branches coerce such
            // values to UnityScript Arrays before recursing, and that is the path that encodes
            // their contents.
            if (type.IsArray)
                return rv;

            if (_debug)
            {
                Debug.Log("type detect:" + type.Name.ToLower());
                Debug.Log(mix);
            }

            // Dispatch uses the lower-cased runtime type name, so only the names listed below are
            // encoded. Anything else, such as Int16 or Byte, reaches the final branch and sets
            // _error.
            string text = type.Name.ToLower();
            if (text == "int32" || text == "int64" || text == "long")
            {
                // Negative integers take the smallest signed form that fits: -32..-1 as one byte,
                // then int8, int16, int32 and int64.
                if (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) < 0L)
                {
                    if (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) >= -32L)
                    {
                        // Negative fixint: 224 + mix + 32 equals 256 + mix, so -1 gives 255 and
                        // -32 gives 224.
                        rv.push(224L + Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) + 32L);
                    }
                    else
                    if (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) > -128L)
                    {
                        // int8 stores the two's complement byte, e.g. -100 + 256 = 156. The test
                        // is strict, so -128 itself is written in the int16 form.
                        rv.push(0xD0, Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) + 256L);
                    }
                    else
                    if (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) > -32768L)
                    {
                        // Adding 65536 gives the 16-bit two's complement: -300 becomes 65236,
                        // which is written as 0xFE, 0xD4.
                        mix = Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) + 65536L;
                        rv.push(0xD1, Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) >> 8, Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) & 0xFFL);
                    }
                    else
                    if (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) > -2147483648L)
                    {
                        // Adding 2^32 gives the unsigned 32-bit pattern, and moveRight supplies
                        // the top byte without sign extension; e.g. -70000 becomes 4294897296,
                        // written as 0xFF, 0xFE, 0xEE, 0x90.
                        mix = Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) + 4294967296L;
                        rv.push(0xD2, moveRight(Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix), 24L), Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) >> 16 & 0xFFL, Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) >> 8 & 0xFFL, Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) & 0xFFL);
                    }
                    else
                    {
                        // The int64 form splits mix into an arithmetically shifted high word and
                        // its low 32 bits. Each of the eight bytes is then masked to 0–255, which
                        // drops the sign bits carried in high.
                        high = Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) >> 32;
                        low = Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) & 4294967295L;
                        rv.push(0xD3, high >> 24 & 0xFFL, high >> 16 & 0xFFL, high >> 8 & 0xFFL, high & 0xFFL, low >> 24 & 0xFFL, low >> 16 & 0xFFL, low >> 8 & 0xFFL, low & 0xFFL);
                    }
                }
                else
                if (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) < 128L)
                {
                    // Values 0..127 are their own byte (positive fixint), and the boxed value is
                    // pushed unchanged.
                    rv.push(mix);
                }
                else
                if (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) < 256L)
                {
                    // uint8 covers 128..255, e.g. 200 becomes 0xCC, 200.
                    rv.push(0xCC, mix);
                }
                else
                if (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) < 65536L)
                {
                    // uint16 is written in big-endian order: 300 becomes 0xCD, 0x01, 0x2C.
                    rv.push(0xCD, Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) >> 8, Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) & 0xFFL);
                }
                else
                if (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) < 4294967296L)
                {
                    // uint32 is written as four big-endian bytes, with moveRight extracting the
                    // top byte.
                    rv.push(0xCE, moveRight(Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix), 24L), Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) >> 16 & 0xFFL, Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) >> 8 & 0xFFL, Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) & 0xFFL);
                }
                else
                {
                    // uint64 splits the value into two 32-bit words, each written as four
                    // big-endian bytes.
                    high = Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) >> 32;
                    low = Boo.Lang.Runtime.RuntimeServices.UnboxInt64(mix) & 4294967295L;
                    rv.push(0xCF, moveRight(high, 24L) & 0xFFL, high >> 16 & 0xFFL, high >> 8 & 0xFFL, high & 0xFFL, low >> 24 & 0xFFL, low >> 16 & 0xFFL, low >> 8 & 0xFFL, low & 0xFFL);
                }
            }
            else
            if (text == "single" || text == "float" || text == "double")
            {
                // Floating-point values are not written in a binary float form. They are turned
                // into text with Convert.ToString and encoded as a string, so decoding them yields
                // a string.
                encode(rv, System.Convert.ToString(mix), depth);
            }
            else
            if (text == "string")
            {
                // Each UTF-16 code unit becomes one to three UTF-8 bytes. A char is always below
                // 65536, so every character hits one of the three branches.
                length = ((string)mix).Length;
                // start marks the placeholder slot that the length header will replace.
                start = rv.length;
                rv.push(0);
                index = 0;

                while (index < length)
                {
                    code = ((string)mix)[index];
                    if (code < 128)
                    {
                        rv.push(code & 0x7F);
                    }
                    else
                    if (code < 2048)
                    {
                        // Two-byte form, e.g. 'é' (233) gives (3 | 0xC0, 41 | 0x80) = 0xC3, 0xA9.
                        rv.push(code >> 6 & 0x1F | 0xC0, code & 0x3F | 0x80);
                    }
                    else
                    if (code < 65536)
                    {
                        rv.push(code >> 12 & 0xF | 0xE0, code >> 6 & 0x3F | 0x80, code & 0x3F | 0x80);
                    }

                    index++;
                }

                // count is the number of UTF-8 bytes pushed after the placeholder, not the number
                // of characters. Below 32 it fits in the placeholder itself as fixstr 0xA0 +
                // count. Larger lengths splice out the placeholder and insert 0xDA plus two length
                // bytes, or 0xDB plus four; e.g. 40 bytes give 0xDA, 0, 40.
                count = rv.length - start - 1;
                if (count < 32L)
                {
                    rv[start] = 0xA0L + count;
                }
                else
                if (count < 65536L)
                {
                    rv.splice(start, 1, 0xDA, count >> 8, count & 0xFFL);
                }
                else
                if (count < 4294967296L)
                {
                    rv.splice(start, 1, 0xDB, count >> 24, count >> 16 & 0xFFL, count >> 8 & 0xFFL, count & 0xFFL);
                }
            }
            else
            if (text == "hashtable" || text == "hash")
            {
                // Only map nesting increments depth; arrays pass it through unchanged. Reaching
                // _MAX_DEPTH sets _error and returns early. The local rv is replaced, but the
                // caller's array keeps what was already pushed, and pack discards that output
                // because _error is set.
                if ((depth = depth + 1) >= _MAX_DEPTH)
                {
                    _error = true;
                    rv = new UnityScript.Lang.Array();
                    return rv;
                }

                // Placeholder for the entry-count header. It is filled after enumeration because
                // count is tallied as the entries are visited.
                start = rv.length;
                rv.push(0);
                count = 0L;
                if (_debug)
                    Debug.Log(mix);
                // Each entry is cast to DictionaryEntry, and its key is coerced to a string before
                // encoding, so decode always meets string keys at key positions.
                IEnumerator enumerator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(mix);
                while (enumerator.MoveNext())
                {
                    object entry = enumerator.Current;
                    count++;
                    object key = ((DictionaryEntry)entry).Key;
                    if (!(key is string))
                        key = Boo.Lang.Runtime.RuntimeServices.Coerce(key, typeof(string));
                    encode(rv, (string)key, depth);
                    UnityScript.Lang.UnityRuntimeServices.Update(enumerator, entry);
                    object value = ((DictionaryEntry)entry).Value;
                    UnityScript.Lang.UnityRuntimeServices.Update(enumerator, entry);
                    // When GetTypeOf gives null, typeof(object) is used instead, so the value
                    // reaches the last branch, where the generic call turns null into 0xC0.
                    Type valueType = UnityScript.Lang.UnityRuntimeServices.GetTypeOf(value) ?? typeof(object);
                    if (_debug)
                        Debug.Log("value type" + valueType.Name);
                    // The typed overloads called below each box the value back into the object
                    // encode, so this dispatch only decides which cast or unboxing is applied.
                    if (valueType.IsArray)
                    {
                        object arrayValue = value;
                        if (!(value is UnityScript.Lang.Array))
                            arrayValue = Boo.Lang.Runtime.RuntimeServices.Coerce(arrayValue, typeof(UnityScript.Lang.Array));
                        encode(rv, (UnityScript.Lang.Array)arrayValue, depth);
                    }
                    else
                    {
                        string valueTypeName = valueType.Name.ToLower();

                        if (valueTypeName == "array")
                        {
                            encode(rv, (UnityScript.Lang.Array)value, depth);
                        }
                        else
                        if (valueTypeName == "string")
                        {
                            encode(rv, (string)value, depth);
                        }
                        else
                        if (valueTypeName == "int32" || valueTypeName == "int64")
                        {
                            encode(rv, Boo.Lang.Runtime.RuntimeServices.UnboxInt64(value), depth);
                        }
                        else
                        if (valueTypeName == "single" || valueTypeName == "float")
                        {
                            encode(rv, Boo.Lang.Runtime.RuntimeServices.UnboxSingle(value), depth);
                        }
                        else
                        if (valueTypeName == "double")
                        {
                            encode(rv, Boo.Lang.Runtime.RuntimeServices.UnboxDouble(value), depth);
                        }
                        else
                        if (valueTypeName == "hashtable")
                        {
                            encode(rv, (Hashtable)value, depth);
                        }
                        else
                        if (valueTypeName == "hash")
                        {
                            encode(rv, (Boo.Lang.Hash)value, depth);
                        }
                        else
                        {
                            encode(rv, value, depth);
                        }
                    }
                }

                // Map header: fixmap 0x80 + count below 16, otherwise the placeholder is spliced
                // out for 0xDE with two count bytes or 0xDF with four; e.g. 20 entries give 0xDE,
                // 0, 20.
                if (count < 16L)
                {
                    rv[start] = 0x80L + count;
                }
                else
                if (count < 65536L)
                {
                    rv.splice(start, 1, 0xDE, count >> 8, count & 0xFFL);
                }
                else
                if (count < 4294967296L)
                {
                    rv.splice(start, 1, 0xDF, moveRight(count, 24L), count >> 16 & 0xFFL, count >> 8 & 0xFFL, count & 0xFFL);
                }
            }
            else
            if (text == "array")
            {
                if (_debug)
                    Debug.Log("type array");
                // Array header: fixarray 0x90 + count below 16, otherwise 0xDC with two count
                // bytes or 0xDD with four; e.g. three elements give 0x93.
                count = ((UnityScript.Lang.Array)mix).length;
                if (count < 16L)
                {
                    rv.Push(0x90L + count);
                }
                else
                if (count < 65536L)
                {
                    rv.Push(0xDC, count >> 8, count & 0xFFL);
                }
                else
                if (count < 4294967296L)
                {
                    rv.Push(0xDD, count >> 24, count >> 16 & 0xFFL, count >> 8 & 0xFFL, count & 0xFFL);
                }

                // Elements are dispatched the same way as map values, except that both Hashtable
                // and Hash elements take the Hashtable cast.
                index = 0;
                while (index < count)
                {
                    object element = ((UnityScript.Lang.Array)mix)[index];
                    Type elementType = UnityScript.Lang.UnityRuntimeServices.GetTypeOf(element) ?? typeof(object);
                    if (elementType.IsArray)
                    {
                        object arrayValue = element;
                        if (!(element is UnityScript.Lang.Array))
                            arrayValue = Boo.Lang.Runtime.RuntimeServices.Coerce(arrayValue, typeof(UnityScript.Lang.Array));
                        encode(rv, (UnityScript.Lang.Array)arrayValue, depth);
                    }
                    else
                    {
                        string elementTypeName = elementType.Name.ToLower();
                        if (elementTypeName == "array")
                        {
                            encode(rv, (UnityScript.Lang.Array)element, depth);
                        }
                        else
                        if (elementTypeName == "string")
                        {
                            encode(rv, (string)element, depth);
                        }
                        else
                        if (elementTypeName == "int32" || elementTypeName == "int64")
                        {
                            encode(rv, Boo.Lang.Runtime.RuntimeServices.UnboxInt64(element), depth);
                        }
                        else
                        if (elementTypeName == "single" || elementTypeName == "float")
                        {
                            encode(rv, Boo.Lang.Runtime.RuntimeServices.UnboxSingle(element), depth);
                        }
                        else
                        if (elementTypeName == "double")
                        {
                            encode(rv, Boo.Lang.Runtime.RuntimeServices.UnboxDouble(element), depth);
                        }
                        else
                        if (elementTypeName == "hashtable" || elementTypeName == "hash")
                        {
                            encode(rv, (Hashtable)element, depth);
                        }
                        else
                        {
                            encode(rv, element, depth);
                        }
                    }

                    index++;
                }
            }
            else
            {
                // Any unlisted type name sets _error without writing a byte.
                _error = true;
            }
        }

        return rv;
    }

    /// <summary>
    /// Each typed overload boxes its argument and forwards it to the object encode, which does all
    /// the work. The returned array is dropped because the bytes are already in rv.
    /// </summary>
    protected virtual void encode(UnityScript.Lang.Array rv, long mix, int depth)
    {
        encode(rv, (object)mix, depth);
    }

    protected virtual void encode(UnityScript.Lang.Array rv, int mix, int depth)
    {
        encode(rv, (object)mix, depth);
    }

    protected virtual void encode(UnityScript.Lang.Array rv, string mix, int depth)
    {
        encode(rv, (object)mix, depth);
    }

    protected virtual void encode(UnityScript.Lang.Array rv, UnityScript.Lang.Array mix, int depth)
    {
        encode(rv, (object)mix, depth);
    }

    protected virtual void encode(UnityScript.Lang.Array rv, double mix, int depth)
    {
        encode(rv, (object)mix, depth);
    }

    protected virtual void encode(UnityScript.Lang.Array rv, float mix, int depth)
    {
        encode(rv, (object)mix, depth);
    }

    protected virtual void encode(UnityScript.Lang.Array rv, Boo.Lang.Hash mix, int depth)
    {
        encode(rv, (object)mix, depth);
    }

    protected virtual void encode(UnityScript.Lang.Array rv, Hashtable mix, int depth)
    {
        encode(rv, (object)mix, depth);
    }

    /// <summary>
    /// Peeks at the byte after _idx without moving _idx. Returns 0 for bytes below 192 or from 224
    /// up, and 1 for 192..223.
    /// </summary>
    private int getType()
    {
        UnityScript.Lang.Array buffer = _buf;
        object next = buffer[_idx + 1];

        int result;
        if (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(next) >= 224L ||
            Boo.Lang.Runtime.RuntimeServices.UnboxInt64(next) < 192L)
        {
            result = 0;
        }
        else
        {
            result = 1;
        }

        return result;
    }

    /// <summary>
    /// Reads one value starting at the byte after _idx and leaves _idx on the last byte consumed,
    /// so consecutive calls walk the buffer in order. Fixed-size forms are recognised first and
    /// folded into a base type code, with their embedded size placed in value; the branches below
    /// then read any extra length or payload bytes by pre-incrementing _idx. Results are boxed
    /// longs, doubles, floats, bools, strings, Hashtable or ArrayList, while positive fixints are
    /// returned as the stored element itself.
    /// </summary>
    private object decode(object typeName)
    {
        if (_debug)
        {
            Debug.Log("=====================\nstart decode");
            Debug.Log("=====================");
        }

        long count = 0L;
        int index = 0;
        int end = 0;
        int code = 0;
        long value = 0L;
        long sign = 0L;
        long exponent = 0L;
        long mantissa = 0L;
        ArrayList list = null;
        StringBuilder stringBuilder = null;
        Hashtable hashtable = null;
        UnityScript.Lang.Array array = _buf;
        // The pre-increment consumes the type byte; on entry from unpack, _idx is -1, so this
        // reads index 0.
        object type = array[_idx += 1];
        if (_debug)
        {
            Debug.Log("type" + type);
        }

        object result;
        // Negative fixint: 255 becomes -1 and 224 becomes -32.
        if (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(type) >= 224L)
        {
            result = Boo.Lang.Runtime.RuntimeServices.UnboxInt64(type) - 256L;
            return result;
        }

        if (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(type) < 192L)
        {
            // A positive fixint is returned as the stored buffer element, without conversion.
            if (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(type) < 128L)
            {
                return type;
            }

            // Fixmap, fixarray and fixstr carry their size in the low bits. The size is moved into
            // value, and type is set to the base code so that the branch shared with the 16-bit
            // and 32-bit forms handles it; e.g. 0x93 gives value 3 and type 144.
            if (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(type) < 144L)
            {
                value = Boo.Lang.Runtime.RuntimeServices.UnboxInt64(type) - 128L;
                type = 128;
            }
            else
            if (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(type) < 160L)
            {
                value = Boo.Lang.Runtime.RuntimeServices.UnboxInt64(type) - 144L;
                type = 144;
            }
            else
            {
                value = Boo.Lang.Runtime.RuntimeServices.UnboxInt64(type) - 160L;
                type = 160;
            }
        }

        // For every type byte from 192 up, value is still 0 here, so the length branches below can
        // add into it.
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 192))
        {
            result = null;
        }
        else
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 194))
        {
            result = false;
        }
        else
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 195))
        {
            result = true;
        }
        else
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 202))
        {
            // float32: the big-endian 32-bit word is split into a sign, an 8-bit exponent and a
            // 23-bit mantissa. Zero and negative zero give int 0, exponent 255 gives float
            // infinity or double NaN, and any other word gives ±(mantissa + 2^23) · 2^(exponent −
            // 150) as a double. For example, 0x3F800000 has exponent 127 and mantissa 0, so 2^23 ·
            // 2^−23 = 1.
            value = Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) * 16777216L +
                    (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 16) +
                    (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 8) +
                    Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]);
            sign = value & 2147483648L;
            exponent = (value >> 23) & 255L;
            mantissa = value & 8388607L;
            if ((int)value != 0 && value != 2147483648L)
            {
                if (exponent != 255L)
                {
                    result = ((int)sign == 0 ? 1 : -1) * (mantissa | 8388608L) *
                             System.Math.Pow(2.0, exponent - 127L - 23L);
                }
                else
                {
                    result = (int)mantissa == 0
                        ? (int)sign == 0 ? float.PositiveInfinity : float.NegativeInfinity
                        : double.NaN;
                }
            }
            else
            {
                result = 0;
            }
        }
        else
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 203))
        {
            // float64: the first word holds the sign, an 11-bit exponent and the top 20 mantissa
            // bits. The second word, read only on the normal path, adds the low 32 mantissa bits
            // scaled by 2^(exponent − 1075). For example, 0x3FF00000 00000000 has exponent 1023,
            // so 2^20 · 2^−20 + 0 = 1.
            value = Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) * 16777216L +
                    (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 16) +
                    (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 8) +
                    Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]);
            sign = value & 2147483648L;
            exponent = (value >> 20) & 2047L;
            mantissa = value & 1048575L;
            if ((int)value != 0 && value != 2147483648L)
            {
                if (exponent != 2047L)
                {
                    value = Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) * 16777216L +
                            (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 16) +
                            (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 8) +
                            Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]);
                    result = ((int)sign == 0 ? 1 : -1) *
                             ((mantissa | 1048576L) * System.Math.Pow(2.0, exponent - 1023L - 20L) +
                              value * System.Math.Pow(2.0, exponent - 1023L - 52L));
                }
                else
                {
                    // The special-value path skips the unread low word so that _idx still ends on
                    // the value's last byte.
                    _idx += 4;
                    result = (int)mantissa == 0
                        ? (int)sign == 0 ? float.PositiveInfinity : float.NegativeInfinity
                        : double.NaN;
                }
            }
            else
            {
                // The zero path also skips the four bytes of the low word to keep _idx aligned.
                _idx += 4;
                result = 0;
            }
        }
        else
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 207))
        {
            // uint64 is the high word times 2^32 plus the low word, both read big-endian.
            value = Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) * 16777216L +
                    (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 16) +
                    (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 8) +
                    Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]);
            result = value * 4294967296L +
                     Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) * 16777216L +
                     (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 16) +
                     (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 8) +
                     Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]);
        }
        else
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 206) ||
            Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 205) ||
            Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 204))
        {
            // uint32, uint16 and uint8 share one accumulator. 0xCE adds the top two bytes, every
            // form except 0xCC adds a byte shifted left by 8, and all three add the last byte. For
            // example, 0xCD, 0x01, 0x2C gives 256 + 44 = 300.
            if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 206))
            {
                value += Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) * 16777216L +
                         (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 16);
            }

            if (!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 204))
            {
                value += Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 8;
            }

            result = value + Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]);
        }
        else
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 211))
        {
            // int64: when the top bit of the first byte is set, the value is rebuilt as a two's
            // complement negative by complementing each byte, adding 1 and negating. Eight 0xFF
            // bytes give (0 + 1) · −1 = −1.
            value = Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]);
            if ((int)(value & 128L) != 0)
            {
                result = (
                    (value ^ 255L) * 72057594037927936L +
                    (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) ^ 255L) * 281474976710656L +
                    (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) ^ 255L) * 1099511627776L +
                    (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) ^ 255L) * 4294967296L +
                    (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) ^ 255L) * 16777216L +
                    (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) ^ 255L) * 65536L +
                    (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) ^ 255L) * 256L +
                    (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) ^ 255L) + 1L) * -1L;
            }
            else
            {
                result = value * 72057594037927936L +
                         Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) * 281474976710656L +
                         Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) * 1099511627776L +
                         Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) * 4294967296L +
                         Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) * 16777216L +
                         Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) * 65536L +
                         Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) * 256L +
                         Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]);
            }
        }
        else
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 210))
        {
            value = Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) * 16777216L +
                    (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 16) +
                    (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 8) +
                    Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]);
            // int32: 0xFF, 0xFF, 0xFF, 0xFE reads 4294967294, which is at least 2^31, so 2^32 is
            // subtracted to give −2.
            result = value >= 2147483648L ? value - 4294967296L : value;
        }
        else
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 209))
        {
            value = (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 8) +
                    Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]);
            // int16: 0xFE, 0xD4 reads 65236, and subtracting 65536 gives −300.
            result = value >= 32768L ? value - 65536L : value;
        }
        else
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 208))
        {
            value = Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]);
            // int8: 156 becomes −100.
            result = value >= 128L ? value - 256L : value;
        }
        else
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 219) ||
            Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 218) ||
            Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 160))
        {
            // For fixstr, value already holds the byte length. 0xDB adds the top two length bytes,
            // and both 0xDB and 0xDA add the lower two.
            if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 219))
            {
                value += Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) * 16777216L +
                         (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 16);
            }

            if (!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 160))
            {
                value += (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 8) +
                         Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]);
            }

            // end is the index of the last payload byte. The loop pre-increments index to read
            // each lead byte and advances further inside a multi-byte sequence: a lead byte below
            // 128 stands alone, one below 224 takes one continuation byte, and any other takes
            // two.
            stringBuilder = new StringBuilder();
            index = _idx;
            end = (int)(index + value);
            while (index < end)
            {
                index++;
                code = Boo.Lang.Runtime.RuntimeServices.UnboxInt32(array[index]);
                long charCode;
                if (code < 128)
                {
                    charCode = code;
                }
                else if (code < 224)
                {
                    // For example, 0xC3, 0xA9 gives (3 << 6) | 41 = 233, which is 'é'.
                    charCode = (code & 31) << 6;
                    index++;
                    charCode |= Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[index]) & 63L;
                }
                else
                {
                    charCode = (code & 15) << 12;
                    index++;
                    charCode |= (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[index]) & 63L) << 6;
                    index++;
                    charCode |= Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[index]) & 63L;
                }

                stringBuilder.Append(System.Convert.ToChar(charCode));
            }

            // _idx is left on the last string byte so that the next decode starts right after it.
            _idx = index;
            result = stringBuilder.ToString();
        }
        else
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 223) ||
            Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 222) ||
            Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 128))
        {
            // The map size comes from the header bytes in the same way as the string length.
            if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 223))
            {
                value += Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) * 16777216L +
                         (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 16);
            }

            if (!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 128))
            {
                value += (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 8) +
                         Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]);
            }

            // Depth is checked before any entry is read. Hitting the limit sets _error and returns
            // null, and unpack then returns null as well.
            if (_decodeDepth + 1 >= _MAX_DEPTH)
            {
                _error = true;
                return null;
            }

            _decodeDepth++;
            hashtable = new Hashtable();

            // The post-decrement runs the loop exactly value times, and an error in a nested value
            // stops it early.
            while ((int)value-- != 0 && !_error)
            {
                // Keys are read inline as strings: 0xDB and 0xDA take four or two length bytes,
                // and any other header byte is treated as fixstr with length header − 160.
                count = Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]);
                if (count == 219L)
                {
                    count = Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) * 16777216L +
                            (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 16) +
                            (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 8) +
                            Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]);
                }
                else
                if (count == 218L)
                {
                    count = (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 8) +
                            Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]);
                }
                else
                {
                    count -= 160L;
                }
                stringBuilder = new StringBuilder();
                index = _idx;
                end = (int)(index + count);
                // This is the same UTF-8 walk as the string branch. Continuation bytes are read
                // through ++index in C#'s left-to-right operand order.
                while (index < end)
                {
                    index++;
                    code = Boo.Lang.Runtime.RuntimeServices.UnboxInt32(array[index]);
                    stringBuilder.Append(System.Convert.ToChar(code >= 128
                        ? code >= 224
                            ? ((code & 15) << 12) |
                              ((Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[++index]) & 63L) << 6) |
                              (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[++index]) & 63L)
                            : ((code & 31) << 6) |
                              (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[++index]) & 63L)
                        : code));
                }

                // _idx must sit on the key's last byte before decode() is called, because decode
                // reads the value starting from _idx + 1.
                _idx = index;
                if (_debug)
                {
                    Debug.Log(stringBuilder.ToString());
                    Debug.Log(_buf);
                    Debug.Log(_idx);
                }

                // Hashtable.Add throws ArgumentException on a duplicate key, so a map that repeats
                // a key fails instead of keeping either value.
                hashtable.Add(stringBuilder.ToString(), decode());
            }

            // Depth is released once all entries are read, so sibling containers are measured from
            // the same level.
            _decodeDepth--;
            result = hashtable;
        }
        else
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 221) ||
            Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 220) ||
            Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 144))
        {
            // The array length comes from the header bytes, just as for maps and strings.
            if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 221))
            {
                value += Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) * 16777216L +
                         (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 16);
            }

            if (!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(type, 144))
            {
                value += (Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]) << 8) +
                         Boo.Lang.Runtime.RuntimeServices.UnboxInt64(array[_idx += 1]);
            }

            if (_decodeDepth + 1 >= _MAX_DEPTH)
            {
                _error = true;
                return null;
            }

            _decodeDepth++;
            list = new ArrayList();

            // Each element is decoded recursively, in order, into an ArrayList.
            while ((int)value-- != 0 && !_error)
            {
                list.Add(decode());
            }

            _decodeDepth--;
            result = list;
        }
        else
        {
            // Any other type byte gives null after consuming only that byte, and it leaves _error
            // unset.
            result = null;
        }

        return result;
    }

    /// <summary>
    /// These overloads forward to decode(object). The parameterless form is the one used for map
    /// values and array elements.
    /// </summary>
    private object decode(Boo.Lang.Hash type)
    {
        return decode((object)type);
    }

    private object decode(UnityScript.Lang.Array type)
    {
        return decode((object)type);
    }

    private object decode(int type)
    {
        return decode((object)type);
    }

    private object decode(string type)
    {
        return decode((object)type);
    }

    private object decode()
    {
        return decode((object)"null");
    }

    /// <summary>
    /// Turns each number in byteArray into the one-character string from _num2bin and concatenates
    /// them, one char per byte; e.g. [72, 105] becomes "Hi". toByteArray reverses this.
    /// </summary>
    public virtual string byteArrayToByteString(UnityScript.Lang.Array byteArray)
    {
        UnityScript.Lang.Array array = new UnityScript.Lang.Array();
        int index = 0;
        int length = byteArray.length;
        Boo.Lang.Hash table = _num2bin;
        while (index < length)
        {
            array[index] = table[Boo.Lang.Runtime.RuntimeServices.UnboxInt32(byteArray[index])];
            index++;
        }

        return array.join(string.Empty);
    }

    /// <summary>
    /// Splits the string into one-character strings and looks each up in _bin2num to get its
    /// number. The count % 8 leftover characters are written one at a time first, then the rest in
    /// groups of eight; e.g. 19 characters give 3 single writes and 2 groups. index always points
    /// at the last character used, so both loops share it.
    /// </summary>
    private UnityScript.Lang.Array toByteArray(object data)
    {
        UnityScript.Lang.Array array = new UnityScript.Lang.Array();
        Boo.Lang.Hash table = _bin2num;
        string[] parts = System.Array.ConvertAll(((string)data).ToCharArray(), character => character.ToString());
        int index = -1;

        int count = parts.Length;
        int remaining = count % 8;
        while (remaining-- != 0)
        {
            index++;
            array[index] = table[parts[index]];
        }

        remaining = count >> 3;
        while (remaining-- != 0)
        {
            array.push(
                table[parts[++index]],
                table[parts[++index]],
                table[parts[++index]],
                table[parts[++index]],
                table[parts[++index]],
                table[parts[++index]],
                table[parts[++index]],
                table[parts[++index]]);
        }

        return array;
    }

    public virtual void init()
    {
        // Prints a fixed text and changes no state.
        Boo.Lang.Builtins.print("123123");
    }

    /// <summary>
    /// Shifts x right y times, masking to 31 bits after each step so that no sign bits are carried
    /// in. This yields the top byte of a 32-bit unsigned value even when it is held in a long; e.g.
    /// moveRight(4294967295, 24) gives 255.
    /// </summary>
    public virtual long moveRight(long x, long y)
    {
        long num = 2147483647L;
        for (int i = 0; i < y; i++)
        {
            x >>= 1;
            x &= num;
        }

        return x;
    }

    /// <summary>
    /// Table from one-character strings to numbers 0–255, filled in the constructor and read by
    /// toByteArray.
    /// </summary>
    public Boo.Lang.Hash _bin2num;
    /// <summary>
    /// Table from numbers 0–255 to one-character strings, read by byteArrayToByteString.
    /// </summary>
    public Boo.Lang.Hash _num2bin;
    /// <summary>
    /// The array that decode reads from; unpack replaces it on each call.
    /// </summary>
    public UnityScript.Lang.Array _buf;
    /// <summary>
    /// Position of the last byte decode consumed; it is -1 before the first read.
    /// </summary>
    public int _idx;
    /// <summary>
    /// Turns on Debug.Log tracing in encode and decode.
    /// </summary>
    public bool _debug;
    /// <summary>
    /// Set by encode or decode on failure and reset at the start of pack and unpack, which return
    /// null when it is set.
    /// </summary>
    public bool _error;
    /// <summary>
    /// Limit compared against map depth in encode and against map plus array depth in decode.
    /// </summary>
    public int _MAX_DEPTH;
    /// <summary>
    /// Count of maps and arrays currently open during decode; it is incremented on entry to a
    /// container and decremented when the container finishes.
    /// </summary>
    [NonSerialized]
    private int _decodeDepth;
    [NonSerialized]
    public static bool _init;
    [NonSerialized]
    public static MessagePack _instance;
}
