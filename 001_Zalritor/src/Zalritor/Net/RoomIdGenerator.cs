/*
 * The short number a room is listed under in the lobby ("displayId" room property). A host picks one
 * no listed room uses; readers coerce the property, which may arrive as any number type or as text
 * depending on the transport, and get null for anything that is not a whole number in range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Zalritor.Net
{
    public static class RoomIdGenerator
    {
        const int MinDisplayId = 100, MaxDisplayId = 999;

        public static int? CoerceDisplayId(object value)
        {
            switch (value)
            {
                case int i: return i;
                case long l: return l >= int.MinValue && l <= int.MaxValue ? (int)l : (int?)null;
                case short sh: return sh;
                case byte b: return b;
                case double d: return fromReal(d);
                case float f: return fromReal(f);
                case decimal m: return fromReal((double)m);
                case string s: return int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed) ? parsed : (int?)null;
                default: return null;
            }
        }

        static int? fromReal(double d) => d == System.Math.Floor(d) && d >= int.MinValue && d <= int.MaxValue ? (int)d : (int?)null;

        /// A random id in [MinDisplayId, MaxDisplayId] not in used; past the range once every id there is taken.
        public static int PickDisplayId(HashSet<int> used)
        {
            used = used ?? new HashSet<int>();
            var free = new List<int>();
            for (int id = MinDisplayId; id <= MaxDisplayId; id++)
                if (!used.Contains(id)) free.Add(id);
            if (free.Count > 0) return free[UnityEngine.Random.Range(0, free.Count)];
            int next = MaxDisplayId + 1;
            while (used.Contains(next)) next++;
            return next;
        }
    }
}
