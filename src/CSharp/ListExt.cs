/*
 * List helpers: a lookup that returns null instead of throwing past the end, and a search
 * returning every position whose Content matches.
 */
using System.Collections.Generic;
using System.Linq;

namespace POPsAPI.CSharp
{
    static class ListExt
    {
        internal static T GetValueOrNull<T>(this System.Collections.IList array, int index)
        {
            // Indexes at or beyond Count give null; for example, with Count 2, index 2 returns
            // null.
            return (T)(array.Count > index ? array[index] : null);
        }

        internal static int[] FindAllIndexesOf(this List<Helper.OrderItemContent> list, Helper.OrderItemContent content)
        {
            List<int> indexeList = new List<int>();
            for (int i = 0; i < list.Count; i++)
            {
                // Matches on Content only, so results are ascending, and the array is empty when
                // nothing matches.
                if (list[i].Content == content.Content)
                    indexeList.Add(i);
            }
            return indexeList.ToArray();
        }
    }
}
