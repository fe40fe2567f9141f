/*
 * Holds an elastic network model in unmanaged memory and derives mode measures and colours from
 * it. The HDV loader fills positions, chain indices and white colours, and the PPY loader stores
 * one group number per line. The host then sizes, fills and finalizes the eigenvalue buffer. Every
 * measure uses the eigenvalues above 1e-6, in stored order, and R is the sum of their inverses.
 * Each loader or setup step first frees the buffer it replaces, which relies on the zeroed start
 * and on the nulls left by ElnRemoveAllResidues.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace OpenGLForm
{
    // The elastic network model: residues (HDV file), their groups (PPY file) and eigenvalues,
    // lowest first, in unmanaged memory that the model owns.
    public unsafe struct ElasticNetworkModel
    {
        /// <summary>
        /// Number of HDV rows; positions, chains and colours hold this many entries of three, one
        /// and three floats or ints.
        /// </summary>
        public int residueCount;
        public float* positions; // x y z a residue
        public int* chains;
        public float* colours; // r g b a residue
        public float* renderData; // x y z r g b a residue
        public int groupCount;
        /// <summary>
        /// One group number per PPY line, matched to residues by index only.
        /// </summary>
        public int* groups;
        /// <summary>
        /// Size of eigenValues; the data is accepted only when this is three per residue.
        /// </summary>
        public int threeN;
        public double* eigenValues;
        /// <summary>
        /// Stays 0 after ElnInsertThreeN until ElnFinalizeEigenValues sets it.
        /// </summary>
        public int amountRead;
        /// <summary>
        /// Count of non-zero modes, set by ElnCalcMaxPossibleModes; ElnCalculateY reads this many
        /// modes, so it must be recomputed after new eigenvalues.
        /// </summary>
        public int maxModes;
        public double* y; // R of the first k+1 modes
        public int sliderAmount;
        public int selectedModes;
        public int modeState;
    }

    public static unsafe partial class Globals
    {
        // Red, green, blue, yellow, cyan, magenta.
        private static readonly float[] Palette = { 1, 0, 0, 0, 1, 0, 0, 0, 1, 1, 1, 0, 0, 1, 1, 1, 0, 1 };

        /// <summary>
        /// Allocates count * sizeof(T) bytes and leaves them unzeroed.
        /// </summary>
        private static T* Alloc<T>(int count) where T : unmanaged
        {
            return (T*) Marshal.AllocHGlobal(count * sizeof(T));
        }

        private static void Free(void* memory)
        {
            // FreeHGlobal on a null pointer does nothing, so fields that were never set can be
            // passed here.
            Marshal.FreeHGlobal((IntPtr) memory);
        }

        public static void ElnLoadHdvFile(ElasticNetworkModel* m, string path)
        {
            // A null separator splits on any whitespace and blank lines drop out, so field 0 is
            // the chain label and fields 1 to 3 are x, y and z.
            var lines = File.ReadAllLines(path).Select(l => l.Split((char[]) null, StringSplitOptions.RemoveEmptyEntries))
                .Where(f => f.Length > 0).ToArray();
            ElnRemoveAllResidues(m);
            var n = m->residueCount = lines.Length;
            m->positions = Alloc<float>(3 * n);
            m->colours = Alloc<float>(3 * n);
            m->chains = Alloc<int>(n);
            var chain = -1;
            for (var i = 0; i < n; i++)
            {
                // A new chain starts whenever the label differs from the previous row's: A, A, B
                // gives 0, 0, 1, and a label that returns after another gets a fresh index.
                if (i == 0 || lines[i][0] != lines[i - 1][0])
                {
                    chain++;
                }
                m->chains[i] = chain;
                for (var c = 0; c < 3; c++)
                {
                    m->positions[3 * i + c] = float.Parse(lines[i][c + 1], CultureInfo.InvariantCulture);
                    m->colours[3 * i + c] = 1f;
                }
            }
        }

        public static void ElnLoadPpyFile(ElasticNetworkModel* m, string path)
        {
            var groups = File.ReadAllLines(path).Where(l => !string.IsNullOrWhiteSpace(l))
                .Select(l => int.Parse(l, CultureInfo.InvariantCulture)).ToArray();
            // The group count is not checked against the residues; ElnColourGroups takes the
            // smaller of the two.
            Free(m->groups);
            m->groups = Alloc<int>(groups.Length);
            m->groupCount = groups.Length;
            Marshal.Copy(groups, 0, (IntPtr) m->groups, groups.Length);
        }

        public static void ElnInsertThreeN(ElasticNetworkModel* m, int threeN)
        {
            // amountRead goes back to 0, so ElnCheckEigenData fails until the values are
            // finalized.
            Free(m->eigenValues);
            m->eigenValues = Alloc<double>(threeN);
            m->threeN = threeN;
            m->amountRead = 0;
        }

        public static void ElnAddEigenValue(ElasticNetworkModel* m, double value, int index)
        {
            // index must lie in 0 to threeN - 1, the size of the buffer.
            m->eigenValues[index] = value;
        }

        public static void ElnFinalizeEigenValues(ElasticNetworkModel* m, int amountRead)
        {
            m->amountRead = amountRead;
        }

        public static bool ElnCheckEigenData(ElasticNetworkModel* m)
        {
            // With three residues, threeN and amountRead must both be 9; a threeN of 6, or removed
            // residues (count 0), make this false.
            return m->threeN > 0 && m->threeN == 3 * m->residueCount && m->amountRead == m->threeN;
        }

        // The six rigid-body modes have zero eigenvalues; the rest, in their order.
        private static List<double> NonZeroModes(ElasticNetworkModel* m)
        {
            var modes = new List<double>();
            for (var i = 0; i < m->amountRead; i++)
            {
                // Only values above 1e-6 count: 0,0,0,0,0,0,1,2,4 leaves 1, 2 and 4.
                if (m->eigenValues[i] > 1e-6)
                {
                    modes.Add(m->eigenValues[i]);
                }
            }
            return modes;
        }

        // R of the given modes: the sum of their inverse eigenvalues.
        private static double R(IEnumerable<double> modes)
        {
            // For 1, 2 and 4 this gives 1 + 0.5 + 0.25 = 1.75; no modes give 0.
            return modes.Sum(v => 1 / v);
        }

        public static int ElnCalcMaxPossibleModes(ElasticNetworkModel* m, ProgressBar bar)
        {
            bar.Minimum = 0;
            bar.Maximum = m->amountRead;
            bar.Value = 0;
            bar.Step = 1;
            for (var i = 0; i < m->amountRead; i++)
            {
                // One step per eigenvalue read, so the bar ends at amountRead.
                bar.PerformStep();
            }
            return m->maxModes = NonZeroModes(m).Count;
        }

        public static double ElnGetRTotal(ElasticNetworkModel* m)
        {
            return R(NonZeroModes(m));
        }

        public static double ElnGetRM(ElasticNetworkModel* m, int amountOfModes)
        {
            var modes = NonZeroModes(m);
            // Take stops at the end of the list, so any count at or past the number of modes gives
            // 1; getRM(1) on 1, 2, 4 gives 1 / 1.75, about 0.571, and with no modes this is 0 / 0,
            // NaN.
            return R(modes.Take(amountOfModes)) / R(modes);
        }

        public static double ElnGetRMSingle(ElasticNetworkModel* m, int mode)
        {
            var modes = NonZeroModes(m);
            // mode counts from 1: mode 2 of 1, 2, 4 gives 0.5 / 1.75.
            return 1 / modes[mode - 1] / R(modes);
        }

        public static void ElnCalculateY(ElasticNetworkModel* m)
        {
            var modes = NonZeroModes(m);
            double total = R(modes), sum = 0;
            Free(m->y);
            m->y = Alloc<double>(m->maxModes);
            for (var k = 0; k < m->maxModes; k++)
            {
                sum += 1 / modes[k];
                // This is a running fraction of R: for 1, 2, 4 the entries are 1/1.75, 1.5/1.75
                // and 1.
                m->y[k] = sum / total;
            }
        }

        public static void ElnCreateSpreadSheetDiagnostics(ElasticNetworkModel* m)
        {
            // Recomputes y so that the cumulative column follows the current eigenvalues.
            ElnCalculateY(m);
            var modes = NonZeroModes(m);
            var total = R(modes);
            // The relative name writes into the current working directory and overwrites any
            // earlier file.
            using (var w = new StreamWriter("ELN_Diagnostics.csv"))
            {
                w.WriteLine("Mode,Eigenvalue,R single,R cumulative");
                for (var k = 0; k < m->maxModes; k++)
                {
                    // InvariantCulture keeps the decimal separator a dot, since commas separate
                    // the columns.
                    w.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", k + 1, modes[k],
                        1 / modes[k] / total, m->y[k]));
                }
            }
        }

        public static void ElnSelectSliderAmount(ElasticNetworkModel* m, int amount)
        {
            m->sliderAmount = amount;
        }

        public static void ElnSetupSelectedModes(ElasticNetworkModel* m)
        {
            // For example, a slider of 5 with 3 modes selects 3.
            m->selectedModes = Math.Min(m->sliderAmount, m->maxModes);
        }

        public static void ElnSetModeState(ElasticNetworkModel* m, int state)
        {
            m->modeState = state;
        }

        public static void ElnDeselectAll(ElasticNetworkModel* m)
        {
            m->selectedModes = 0;
            m->sliderAmount = 0;
        }

        private static void SetColour(ElasticNetworkModel* m, int residue, float r, float g, float b)
        {
            m->colours[3 * residue] = r;
            m->colours[3 * residue + 1] = g;
            m->colours[3 * residue + 2] = b;
        }

        private static void SetPaletteColour(ElasticNetworkModel* m, int residue, int index)
        {
            // Wraps around the six colours: index 7 gives 7 % 6 = 1, offset 3, green.
            var p = index % (Palette.Length / 3) * 3;
            SetColour(m, residue, Palette[p], Palette[p + 1], Palette[p + 2]);
        }

        public static void ElnColourChains(ElasticNetworkModel* m)
        {
            for (var i = 0; i < m->residueCount; i++)
            {
                SetPaletteColour(m, i, m->chains[i]);
            }
        }

        public static void ElnColourGroups(ElasticNetworkModel* m)
        {
            // Residues past the last group keep their colour; with groups 2, 3 and three residues,
            // only the first two change, to blue and yellow.
            for (var i = 0; i < Math.Min(m->residueCount, m->groupCount); i++)
            {
                SetPaletteColour(m, i, m->groups[i]);
            }
        }

        public static void ElnSetBackboneColour(ElasticNetworkModel* m, Vector3d colour)
        {
            for (var i = 0; i < m->residueCount; i++)
            {
                SetColour(m, i, (float) colour.x, (float) colour.y, (float) colour.z);
            }
        }

        public static void ElnSetRenderingDataUp(ElasticNetworkModel* m)
        {
            // renderData is a snapshot of six floats per residue, position then colour, so later
            // colour changes reach it only when this runs again.
            Free(m->renderData);
            m->renderData = Alloc<float>(6 * m->residueCount);
            for (var i = 0; i < m->residueCount; i++)
            {
                for (var c = 0; c < 3; c++)
                {
                    m->renderData[6 * i + c] = m->positions[3 * i + c];
                    m->renderData[6 * i + 3 + c] = m->colours[3 * i + c];
                }
            }
        }

        public static void ElnRemoveAllResidues(ElasticNetworkModel* m)
        {
            Free(m->positions);
            Free(m->chains);
            Free(m->colours);
            Free(m->renderData);
            // The nulls let a later free or load pass these fields again; groups and eigenvalues
            // are kept.
            m->positions = m->colours = m->renderData = null;
            m->chains = null;
            m->residueCount = 0;
        }

        public static void ElnRelease(ElasticNetworkModel* m)
        {
            ElnRemoveAllResidues(m);
            Free(m->groups);
            Free(m->eigenValues);
            Free(m->y);
            // The struct itself is freed last, so m must not be used after this.
            Free(m);
        }

        public static void ElnWriteNewElasticNetworkData(ElasticNetworkModel* m)
        {
            using (var w = new StreamWriter("ELN_Network.dat"))
            {
                for (var i = 0; i < m->residueCount; i++)
                {
                    var p = m->positions + 3 * i;
                    var c = m->colours + 3 * i;
                    // One row per residue: chain, x y z, then r g b, e.g. 0 1.5 0 0 1 1 1.
                    w.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4} {5} {6}", m->chains[i],
                        p[0], p[1], p[2], c[0], c[1], c[2]));
                }
            }
        }

        public static void ElnPrintData(ElasticNetworkModel* m, OutputStream* fout)
        {
            // Writer is a GCHandle turned into an IntPtr, so the handle must stay allocated while
            // this runs.
            var w = (TextWriter) GCHandle.FromIntPtr(fout->Writer).Target;
            w.WriteLine("residues " + m->residueCount);
            w.WriteLine("threeN " + m->threeN);
            w.WriteLine("eigenvaluesRead " + m->amountRead);
            w.WriteLine("maxModes " + m->maxModes);
            w.WriteLine("sliderAmount " + m->sliderAmount);
            w.WriteLine("selectedModes " + m->selectedModes);
            w.WriteLine("modeState " + m->modeState);
        }
    }
}
