/*
 * Hands out every integer in a range once, in shuffled order, and then starts a new shuffled
 * cycle. Values holds the current order, and ValuesIterator is the next index, so entries before
 * it are already drawn. ChangeRange must run before NextRandom, because Values is null until then.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace IXRANEX.Algorithm.Random
{
    public class VMRandomWithoutDuplicates : IVMRandom
    {
        private List<int> Values;
        private int ValuesIterator;

        private int? Min;
        private int? Max;
        
        public void ChangeRange(int min, int max)
        {
            List<int> oldValuesList = null;
            // Drawn values that fall inside the new range stay drawn. Example: after
            // ChangeRange(0, 5) draws 3 and then 1, ChangeRange(2, 8) carries only 3, so 3 is not
            // drawn again until the cycle wraps.
            if (Min.HasValue && Min.Value < max && Max.Value > min)
            {
                oldValuesList = Values.GetRange(0, ValuesIterator).Where(v => v < max && v >= min).ToList();
            }

            Min = min;
            Max = max;
            
            // A reversed range collapses to the single value min, because Values always starts
            // with min.
            max = Mathf.Max(min, max);

            Values = new List<int>(max - min)
            {
                min
            };
            
            for (int i = min + 1; i < max; i++)
            {
                Values.Add(i);
            }
            
            Values.Shuffle();
            ValuesIterator = 0;

            if (oldValuesList != null)
            {
                ValuesIterator = oldValuesList.Count;
                
                oldValuesList.AddRange(Values.Except(oldValuesList).ToList());
                Values = oldValuesList;
            }

            if (ValuesIterator >= Values.Count)
            {
                ValuesIterator = 0;
                Values.Shuffle();
            }
        }

        public int NextRandom()
        {
            int result = Values[ValuesIterator];
            
            ValuesIterator++;
            if (ValuesIterator >= Values.Count)
            {
                ValuesIterator = 0;
                Values.Shuffle();
            }
            
            return result;
        }
    }
}
