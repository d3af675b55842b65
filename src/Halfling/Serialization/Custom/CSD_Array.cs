/*
 * Reads the lengths of a multidimensional array from nested tree List nodes, recursing
 * depth-first, and throws unless every list at one rank has the same count.
 */
using Halfling.TreeData;

namespace Halfling.Serialization.Custom {
   public partial class CSD_Array {
      /// <summary>
      /// Reads each rank's length off the nested lists, which must all agree.
      /// </summary>
      private static void getArrayRankSizes(List curNode, int curRank, int numRanks, int[] curSizes) {
         // A -1 entry means the rank is not sized yet. For example, rank-1 lists of counts 3 then
         // 2 throw at the second.
         if (curSizes[curRank] != -1 && curNode.Count != curSizes[curRank])
            throw new DeserializeException("Array size mismatch at node \"" + curNode.FullPath + "\" for rank " + curRank + ".");
         curSizes[curRank] = curNode.Count;
         // Items at the last rank are element values, so only higher ranks recurse.
         if (curRank < numRanks - 1)
            for (int x = 0; x < curNode.Count; x++) {
               List child = curNode[x] as List;
               if (child == null)
                  throw new DeserializeException("Cannot read array from non-List node at path \"" + curNode[x].FullPath + "\".");
               getArrayRankSizes(child, curRank + 1, numRanks, curSizes);
            }
      }
   }
}
