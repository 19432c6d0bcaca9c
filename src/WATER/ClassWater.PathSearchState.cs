/*
 * Holds search state: a current list of ints, a set of visited ints, counters capped at 10 and
 * 1,000,000, and a static list of int lists shared by every instance.
 */
using System.Collections.Generic;

namespace Caldaria.Toolcaz.WATER
{
    public partial class ClassWater
    {
        public ClassWater()
        {
        }


        private List<int> path = new List<int>();

        private static List<List<int>> pathFinal = new List<List<int>>();

        private HashSet<int> visited = new HashSet<int>();

        private int numPath = 0;
        private readonly int numMaxPaths = 10;

        private int numIterations = 0;
        private readonly int numMaxIterations = 1000000;







    }
}
