/*
 * Prints every app the searcher reports, one line per index with its seven fields. Then, only when
 * given exactly two arguments, it parses both as integers and prints their sum from the
 * calculator.
 */
using System;

namespace MetroLibrary
{
    /// <summary>
    /// Lists the installed apps with their seven fields and, given two integers, prints their sum.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            IMetroSearcher searcher = new MetroAppSearcher();
            for (int i = 0; i < searcher.GetCount(); i++)
            {
                Console.WriteLine("{0}: {1} | {2} | {3} | {4} | {5} | {6} | {7}", i,
                    searcher.GetMetroName(i), searcher.GetMetroFullName(i), searcher.GetMetroLaunchCode(i),
                    searcher.GetMetroIconPath(i), searcher.GetMetroBackground(i),
                    searcher.GetMetroExecutable(i), searcher.GetMetroEntryPoint(i));
            }
            if (args.Length == 2)
            {
                ICalculator calculator = new ManagedClass();
                // int.Parse throws on text that is not an integer or is outside the int range, so
                // bad arguments end the program.
                Console.WriteLine(calculator.Add(int.Parse(args[0]), int.Parse(args[1])));
            }
        }
    }
}
