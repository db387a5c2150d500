/*
 * Keeps an ordered list of row modifiers and applies them to one case, each working on the rows
 * left by the previous one. LEAVE keeps the span from the first row whose activity is in the first
 * id list to the last row whose activity is in the second. DELETE drops every row whose activity
 * is in the given list. Apply returns a new Trace, but when there are no modifiers it shares the
 * input's row list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace myPMlib
{
    /// <summary>
    /// изменения строк кейса, применяются в порядке добавления
    /// </summary>
    public class GraphModifiers
    {
        public enum ModifierType { LEAVE_EVENTS_BETWEEN_X_AND_Y, DELETE_EVENTS_BETWEEN_X_AND_Y }

        readonly LogInfo logInfo;
        //тип, значение
        public List<Tuple<ModifierType, object>> modifiers = new List<Tuple<ModifierType, object>>();

        public GraphModifiers(LogInfo logInfo)
        {
            this.logInfo = logInfo;
        }

        public void AddModyfier(ModifierType type, object value)
        {
            // The value must match the cast in Apply: Tuple<List<ushort>, List<ushort>> for LEAVE,
            // List<ushort> for DELETE. Anything else makes Apply throw InvalidCastException.
            modifiers.Add(Tuple.Create(type, value));
        }

        internal Trace Apply(Trace trace)
        {
            var rows = trace.sortedCaseRows;
            foreach (var modifier in modifiers)
            {
                switch (modifier.Item1)
                {
                    case ModifierType.LEAVE_EVENTS_BETWEEN_X_AND_Y:
                        var between = (Tuple<List<ushort>, List<ushort>>)modifier.Item2;
                        // A null first list means "from the first row". FindIndex gives -1 when no
                        // activity matches.
                        var first = between.Item1 == null ? 0 : rows.FindIndex(x => between.Item1.Contains(x.activityId));
                        // A null second list means "to the last row". Otherwise this is the last
                        // matching row, or -1.
                        var last = between.Item2 == null ? rows.Count - 1 : rows.FindLastIndex(x => between.Item2.Contains(x.activityId));
                        // Example: rows A,B,C,D with first list {B} and second list {C} give
                        // first=1 and last=2, keeping B,C. A missing start, a missing end, or an
                        // end at or before the start leaves no rows. This includes a single row
                        // that matches both lists, unless the second list is null.
                        rows = first >= 0 && (last > first || between.Item2 == null) ? rows.GetRange(first, last - first + 1) : new List<Row>();
                        break;
                    case ModifierType.DELETE_EVENTS_BETWEEN_X_AND_Y:
                        var deleted = (List<ushort>)modifier.Item2;
                        // Removes all rows of the listed activities at any position, keeping the
                        // order of the rest.
                        rows = rows.Where(x => !deleted.Contains(x.activityId)).ToList();
                        break;
                }
            }
            return new Trace() { sortedCaseRows = rows };
        }
    }
}
