using System;
using System.Threading;

namespace GPSDOcalc
{
    /// <summary>
    /// This searches divider and multiplier settings for a given common frequency lcm. Results are
    /// left in the public fields when state becomes ALG_SOLVED.
    /// </summary>
    public class Algorithm
    {
        public const int ALG_RUNNING = 0;
        public const int ALG_SOLVED = 1;
        public const int ALG_FAILED = 2;
        public const int ALG_ABORT = 3;

        //	VCXO frequency range.
        public const Single vcomin1 = 4.85E+09f;
        public const Single vcomax1 = 5.67E+09f;
        public const Single vcomin2 = 4.8E+09f;
        public const Single vcomax2 = 5.95E+09f;

        private double lcm;

        // Algorithm results and status

        public double vco;
        public long Fgps;
        public long n3;
        public long n2hs;
        public double n2ls;
        public long n1hs;
        public long mult;

        public System.Threading.Thread thread;
        /// <summary>
        /// The search runs only while this holds ALG_RUNNING (0). Another thread may set it to
        /// ALG_ABORT to stop the loops.
        /// </summary>
        public volatile int state;//Running- 0, Solved- 1, Failed- 2, Abort- 3

        public Algorithm(double LCM)
        {
            lcm = LCM;
        }

        public void Algorithm1()
        {
            long f;
            long n2val;

            // number of combinations we can deal with is limited due to CPU time and memory restrictions
            // anything over 2,000,000 LCM, which gives Fgps of 10,000kHz is excessive in any case	
            if (lcm <= 2E+06)
            {
                // we do not really need 'n1ls' since it is always 1
                for (n3 = 1; (lcm * n3) <= 1E+07 && state == ALG_RUNNING; n3++)
                {
                    // Only n3 that make lcm*n3 whole (within 1E-08) are used, so the Fgps rounded
                    // below is an integer frequency.
                    if ((Math.Abs(lcm * n3 - Math.Round(lcm * n3)) < 1E-08))
                    {
                        long minMult;
                        long maxMult;
                        long FgpsLimit;
                        long n2Limit;
                        // For lcm=1000, n2Limit is 2000 and FgpsLimit is ceil(2.0), which is 2.
                        n2Limit = (Int64)(2E+06 / lcm);
                        FgpsLimit = (Int64)Math.Ceiling(2000.0 / lcm);
                        for (n1hs = 11; n1hs >= 4; n1hs--)
                        {
                            // For lcm=1E+06 and n1hs=11, maxMult=floor(5.67E+09/1.1E+07)=515 and
                            // minMult=ceil(4.85E+09/1.1E+07)=441.
                            maxMult = (long)(vcomax1 / lcm / n1hs);
                            minMult = (long)Math.Ceiling(vcomin1 / lcm / n1hs);
                            // This skips any n1hs for which no whole multiplier keeps the VCO
                            // inside vcomin1..vcomax1.
                            if (((lcm * n1hs) * minMult <= vcomax1) && ((lcm * n1hs) * maxMult >= vcomin1))
                            {
                                for (f = maxMult; f >= minMult; f--)
                                {
                                    // When f exceeds n2Limit, n2ls becomes an even value that
                                    // brings n2val down toward n2Limit. For example, with f=5000
                                    // and n2Limit=2000 this gives n2ls=2 and n2val=2500, which is
                                    // then rejected.
                                    long n2Lower = (n2Limit >= f) ? 0 : f / (2 * n2Limit);
									if ( n2Lower == 0)
									{
										n2ls = 1;
									}
									else
									{
										n2ls = 2 * n2Lower;
									}
                                    n2val = f / (Int64)n2ls;
                                    if (n2val >= FgpsLimit && n2val <= n2Limit)
                                    {
                                        // f is rounded down to a multiple of n2ls, so it can fall
                                        // below minMult. That is why it is checked again.
                                        f = n2val * (Int64)n2ls;
                                        if (f >= minMult && f <= maxMult)
                                        {
                                            Fgps = (long)Math.Round(lcm * n3 * n2val);
                                            n2hs = n1hs;
                                            mult = f;
                                            vco = lcm * n2val * n2hs * n2ls;
                                            state = ALG_SOLVED;
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // This is also reached when the loop stopped because state left ALG_RUNNING, so an
            // abort ends as ALG_FAILED.
            state = ALG_FAILED;
        }

        public void Algorithm2()
        {
            int n1hsCnt;
            int i;
            long val, val1;
            long[] n1hsArray = new long[8];
            long[] minValArr = new long[8];
            long[] maxValArr = new long[8];

            // prepare n1hsArray[] of n1hs values as well as minValArr[] and maxValArr[] 
            // arrays of minimum and maximum multiplier values for given n1hs and n1ls = 1
            i = 0;
            for (n1hs = 11; n1hs >= 4; n1hs--)
            {
                val1 = (long)(vcomax1 / lcm / n1hs);  // maximum Math.Round[VCO/(LCM.n1hs)]
                val = (Int64)Math.Ceiling(vcomin1 / lcm / n1hs);  // minimum Math.Round[VCO/(LCM.n1hs)]
                // Only n1hs values with at least one valid multiplier are stored, so n1hsCnt
                // ranges from 0 to 8.
                if (lcm * n1hs * val <= (vcomax1) && lcm * n1hs * val1 >= (vcomin1))
                {
                    n1hsArray[i] = n1hs;
                    minValArr[i] = val;
                    maxValArr[i] = val1;
                    i++;
                }
            }
            n1hsCnt = i;
            if (n1hsCnt == 0)
            {
                state = ALG_FAILED;
                return;
            }
            for (i = 0; i < n1hsCnt; i++)
            {
                mult = minValArr[i];
                while (mult <= maxValArr[i])
                {
                    n1hs = n1hsArray[i];
                    vco = lcm * n1hs * mult;

                    for (n3 = 1; n3 <= 32768; n3++)
                    {
                        // Fgps starts at 2000000*n3, capped at 10000000, and steps down by one
                        // while Fgps/n3 stays within 2000..2000000.
                        Fgps = 2000000L * n3;
                        if (Fgps > 10000000L)
                        {
                            Fgps = 10000000L;
                        }
                        while (Fgps > 2000L * n3)
                        {
                            double Fgpsx_n3;
                            // Fgps and n3 are both long, so they are divided as doubles to keep
                            // the real quotient. With Fgps=7 and n3=2 it gives 3.5.
                            Fgpsx_n3 = (double)Fgps / n3;
                            if (Fgpsx_n3 < 2000.0 || Fgpsx_n3 > 2000000.0)
                            {
                                break;
                            }
                            for (n2hs = 11; n2hs >= 4; n2hs--)
                            {
                                // The abort request is polled in the innermost loop and reported
                                // as ALG_FAILED.
                                if (state == ALG_ABORT)
                                {
                                    state = ALG_FAILED;
                                    return;
                                }
                                n2ls = vco / (n2hs * Fgpsx_n3);
                                if (n2ls == Math.Truncate(n2ls))
                                {
                                    // A solution needs a whole n2ls that is either 1 or even.
                                    if (n2ls == 1.0 || (n2ls % 2 == 0))
                                    {
                                        state = ALG_SOLVED;
                                        return;
                                    }
                                }
                            }
                            Fgps--;
                        }
                    }
                    mult++;
                }
            }
            state = ALG_FAILED;
        }
    }
}
