// Small working replacement for the UnityScript.Lang script runtime: only what MessagePack.cs calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityScript.Lang
{
    // A growing list; MessagePack tells arrays by their type's name, so the class stays "Array".
    public class Array
    {
        private readonly List<object> items = new List<object>();

        public Array()
        {
        }

        public Array(IEnumerable values)
        {
            foreach (object value in values)
                items.Add(value);
        }

        public int length => items.Count;

        // Setting an index past the end grows the array up to it.
        public object this[int index]
        {
            get => items[index];
            set
            {
                while (items.Count <= index)
                    items.Add(null);
                items[index] = value;
            }
        }

        public void push(params object[] values) => items.AddRange(values);
        public void Push(params object[] values) => items.AddRange(values);

        public void splice(int start, int deleteCount, params object[] values)
        {
            items.RemoveRange(start, deleteCount);
            items.InsertRange(start, values);
        }

        public string join(string separator) => string.Join(separator, items);
        public string Join(string separator) => string.Join(separator, items);
    }

    public static class UnityRuntimeServices
    {
        public static Type GetTypeOf(object value) => value?.GetType();

        public static IEnumerator GetEnumerator(object collection) => ((IEnumerable)collection).GetEnumerator();

        // Writes a changed loop variable back to the collection; MessagePack's loop changes none.
        public static void Update(IEnumerator enumerator, object newValue)
        {
        }
    }
}
