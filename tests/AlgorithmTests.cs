/*
 * Tests drive Algorithm the way the start does: they make a new instance per lcm, run one search
 * on the instance's thread, and read the public fields once that thread ends. A solved search must
 * satisfy lcm·n1hs·mult = Fgps/n3·n2hs·n2ls = vco, with vco in range. An over-limit lcm or an
 * abort must leave ALG_FAILED. The entry point also runs in-process with the console captured.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace GPSDOcalc.Tests
{
    public class AlgorithmTests
    {
        // Runs a search on the instance's own thread, as the start does; a search still running
        // after 20 s is aborted, so a search that hangs fails its test instead of the whole run.
        private static Algorithm Run(double lcm, bool second)
        {
            Algorithm alg = new Algorithm(lcm);
            alg.thread = new Thread(second ? alg.Algorithm2 : alg.Algorithm1);
            alg.thread.Start();
            if (!alg.thread.Join(20000))
            {
                alg.state = Algorithm.ALG_ABORT;
                alg.thread.Join();
            }
            return alg;
        }

        // The fields left by a solved search must be one real divider and multiplier setting.
        private static void AssertRealSetting(Algorithm alg, double lcm)
        {
            Assert.Equal(Algorithm.ALG_SOLVED, alg.state);
            Assert.InRange(alg.vco, Algorithm.vcomin1, Algorithm.vcomax1);
            // The output side: lcm times n1hs times mult must reproduce vco to within an absolute
            // 0.001.
            Assert.Equal(lcm * alg.n1hs * alg.mult, alg.vco, 1E-03);
            // The cast makes Fgps/n3 a floating division, so a fraction in the quotient is not cut
            // off before the multiply.
            Assert.Equal((double)alg.Fgps / alg.n3 * alg.n2hs * alg.n2ls, alg.vco, 1E-03);
            Assert.InRange((double)alg.Fgps / alg.n3, 2000.0, 2000000.0);
            Assert.True(alg.n2ls == 1.0 || alg.n2ls % 2 == 0, "n2ls " + alg.n2ls);
        }

        [Theory]
        [InlineData(1000000, 1)]
        [InlineData(1000.5, 2)]
        public void Algorithm1SolvesRealSetting(double lcm, long n3)
        {
            Algorithm alg = Run(lcm, false);
            AssertRealSetting(alg, lcm);
            Assert.Equal(n3, alg.n3);
        }

        [Fact]
        public void Algorithm1FailsAboveLimit()
        {
            Assert.Equal(Algorithm.ALG_FAILED, Run(2.5E+06, false).state);
        }

        [Theory]
        [InlineData(10000000)]
        [InlineData(1000.5)]
        public void Algorithm2SolvesRealSetting(double lcm)
        {
            AssertRealSetting(Run(lcm, true), lcm);
        }

        [Fact]
        public void AbortStopsRunningSearch()
        {
            // Algorithm2 finds nothing for lcm 0.1 for a long time.
            Algorithm alg = new Algorithm(0.1);
            alg.thread = new Thread(alg.Algorithm2);
            alg.thread.Start();
            Thread.Sleep(200);
            Assert.True(alg.thread.IsAlive);
            // Setting state from this thread makes the same request as the Ctrl+C handler; the
            // search must notice it within 10 s and leave ALG_FAILED.
            alg.state = Algorithm.ALG_ABORT;
            Assert.True(alg.thread.Join(10000));
            Assert.Equal(Algorithm.ALG_FAILED, alg.state);
        }

        private static int Start(params string[] args)
        {
            // Invokes Main by reflection, with args wrapped as its one parameter, so it writes to
            // the redirected Console.Out.
            return (int)typeof(Algorithm).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        [Fact]
        public void StartPrintsSolvedFields()
        {
            TextWriter stdout = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, Start("1000000"));
                // With no arguments, Main prints the usage line and returns nonzero, so that line
                // ends the captured output.
                Assert.NotEqual(0, Start());
            }
            finally
            {
                Console.SetOut(stdout);
            }
            // Both sides agree: 2000000/1·11·256 = 5632000000 and 1000000·11·512 = 5632000000.
            Assert.Contains("Fgps = 2000000\nn3 = 1\nn2hs = 11\nn2ls = 256\nn1hs = 11\nmult = 512\nvco = 5632000000\n", output.ToString());
            Assert.EndsWith("usage: GPSDOcalc <lcm> [1|2]\n", output.ToString());
        }
    }
}
