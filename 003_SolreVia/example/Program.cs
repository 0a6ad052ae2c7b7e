/*
 * Makes one FileTagReaderService and reuses it for every path argument, printing each file's
 * results or "none found". It then prints the service's RunCount and RunTime once and stops it.
 */
using System;

namespace SolreVia.Shell.Example
{
    /// <summary>
    /// Reads the tags, comment and rating of each file named on the command line.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            FileTagReaderService service = new FileTagReaderService();
            foreach (string path in args)
            {
                Console.WriteLine(path + ":");
                if (service.ReadTags(path))
                {
                    Console.WriteLine("  Tags: " + string.Join(", ", service.Tags));
                    Console.WriteLine("  Comment: " + service.Comments);
                    Console.WriteLine("  Rating: " + service.RatingNum + " (" + service.RatingString + ")");
                }
                else
                {
                    Console.WriteLine("  none found");
                }
            }
            Console.WriteLine("RunCount: " + service.RunCount + ", RunTime: " + service.RunTime + " ms");
            // Stopped only after the counters are printed; with no arguments, the run line is the
            // only output.
            service.StopService();
        }
    }
}
