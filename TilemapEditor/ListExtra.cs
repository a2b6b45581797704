/*
 * Resizes a List<T> to exactly sz elements: a smaller sz drops items from the end, and a larger
 * one appends after raising capacity once.
 */
using System.Collections.Generic;

namespace TilemapEditor
{
    public static class ListExtra
    {
        public static void Resize<T>(this List<T> list, int sz, T c)
        {
            int cur = list.Count;
            if (sz < cur)
                list.RemoveRange(sz, cur - sz);
            else if (sz > cur)
            {
                if (sz > list.Capacity)
                    list.Capacity = sz;

                // Every appended slot holds the same c value, so with a reference type all new
                // entries point at one shared object.
                list.AddRange(System.Linq.Enumerable.Repeat(c, sz - cur));
            }
        }

        public static void Resize<T>(this List<T> list, int sz) where T : new()
        {
            int cur = list.Count;
            if (sz < cur)
                list.RemoveRange(sz, cur - sz);
            else if (sz > cur)
            {
                if (sz > list.Capacity)
                    list.Capacity = sz;

                while (sz > cur)
                {
                    // Where default(T) is null, as for classes, each new slot gets its own new T()
                    // instance; otherwise the default value is stored.
                    list.Add(default(T) == null ? new T() : default(T));
                    cur = list.Count;
                }
            }
        }
    }
}
