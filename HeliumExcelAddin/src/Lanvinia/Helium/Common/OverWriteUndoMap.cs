/*
 * Pairs an integer key with a map from integers to string lists; the parameterless constructor
 * leaves the key 0 and the map null.
 */
using System.Collections.Generic;
using HeliumAddin.Undo;

namespace Lanvinia.Helium.Common
{
    public class OverWriteUndoMap
    {
        public int Key;
        public IDictionary <int, List <string>> OverWriteMap;
        public OverWriteUndoMap()
        {
        }

        public OverWriteUndoMap(int key, IDictionary<int, List<string>> overWriteMap)
        {
            this.Key = key;
            this.OverWriteMap = overWriteMap;
        }
    }
}
