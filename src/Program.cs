using System;
using System.Globalization;
using System.Threading;

namespace GPSDOcalc
{
    /// <summary>
    /// The start: GPSDOcalc &lt;lcm&gt; [1|2] runs Algorithm1 (the default) or Algorithm2 for the
    /// common frequency lcm and prints the setting it finds. Ctrl+C aborts the search.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            double lcm;

            if (args.Length < 1 || !double.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lcm) || !(lcm > 0))
            {
                Console.WriteLine("usage: GPSDOcalc <lcm> [1|2]");
                return 1;
            }
            Algorithm alg = new Algorithm(lcm);
            if (args.Length > 1 && args[1] == "2")
            {
                alg.thread = new Thread(alg.Algorithm2);
            }
            else
            {
                alg.thread = new Thread(alg.Algorithm1);
            }
            // Ctrl+C does not end the process; it asks the search to stop.
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                alg.state = Algorithm.ALG_ABORT;
            };
            alg.thread.Start();
            alg.thread.Join();
            if (alg.state != Algorithm.ALG_SOLVED)
            {
                Console.WriteLine("No solution found.");
                return 1;
            }
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "Fgps = {0}\nn3 = {1}\nn2hs = {2}\nn2ls = {3}\nn1hs = {4}\nmult = {5}\nvco = {6}",
                alg.Fgps, alg.n3, alg.n2hs, alg.n2ls, alg.n1hs, alg.mult, alg.vco));
            return 0;
        }
    }
}
