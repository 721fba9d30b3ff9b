/*
 * Loads the drawing named by the first command-line argument, then prints its scale and unit, then
 * each handle with its block name and point, each hatch's loops with their type and numbers, and
 * each clipped reference's outline. Every list comes back as one '|'-joined string that is split
 * with empty entries dropped, so an empty result prints nothing.
 */
using System;
using DWGDimensionBlockRelation;

namespace ReadDrawing
{
    // The host's part: load a drawing and print what the library hands back.
    class Program
    {
        static void Main(string[] args)
        {
            DWGDimBlockRelationInf relation = new DimensionBlockRelation();
            // SetFileInfo has to run before any query. With no command-line argument, args[0]
            // throws IndexOutOfRangeException.
            relation.SetFileInfo(args[0]);

            Console.WriteLine("Scale: {0}", relation.GetAllScale());
            Console.WriteLine("Unit: {0}", relation.GetUnit());

            // Handle and block name pairs, read two tokens at a time.
            string[] tokens = relation.GetRelations().Split('|', StringSplitOptions.RemoveEmptyEntries);
            // The test i + 1 < tokens.Length skips a last handle that has no name after it, so
            // five tokens print two lines.
            for (int i = 0; i + 1 < tokens.Length; i += 2)
            {
                Console.WriteLine("Relation {0} {1} at {2}, {3}", tokens[i], tokens[i + 1],
                    relation.GetDimPointX(tokens[i]), relation.GetDimPointY(tokens[i]));
            }

            foreach (string handle in relation.GetHatchHandles().Split('|', StringSplitOptions.RemoveEmptyEntries))
            {
                Console.WriteLine("Hatch {0}", handle);
                for (int i = 0; i < relation.GetHatchDataCnt(handle); i++)
                {
                    Console.WriteLine("  loop {0} type {1}: {2}", i, relation.GetHatchLoopType(handle, i),
                        string.Join(" ", relation.GetHatchData(handle, i)));
                }
            }

            foreach (string handle in relation.GetHasClipBlockRefHandles().Split('|', StringSplitOptions.RemoveEmptyEntries))
            {
                Console.WriteLine("Clipped {0}: {1}", handle, string.Join(" ", relation.GetClipPtsDataByHandle(handle)));
            }
        }
    }
}
