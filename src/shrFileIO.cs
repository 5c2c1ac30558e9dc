using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace WPFPriviRel
{
    /// <summary>
    /// Reads and writes .shr chart files: plain UTF-8 text, one item a line, numbers in invariant
    /// culture, fields split by single spaces. Each line starts with its kind:
    ///   P proof0 ... proof23                     the 24 offsets the poses were saved with
    ///   N number name                            a page name (the rest of the line)
    ///   R number speed delay musicState musicNumber loopStart loopEnd loopTime pos0 ... pos23
    ///                                            one record; loop flags 1 or 0, pos = Position + proof
    /// </summary>
    public static class shrFileIO
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        #region Save
        /// <summary>
        /// Writes the proof, the names and every record that has a Pos, in their order.
        /// </summary>
        public static void SHRFileSaver(FlowChartContent.PosData[] datas, string path, double[] proof, SortedDictionary<int, string> names)
        {
            List<string> lines = new List<string>();
            string line = "P";
            for (int j = 0; j < 24; j++)
            {
                line += " " + proof[j].ToString("R", Inv);
            }
            lines.Add(line);
            foreach (var pair in names)
            {
                lines.Add("N " + pair.Key.ToString(Inv) + " " + pair.Value);
            }
            foreach (FlowChartContent.PosData d in datas)
            {
                // The one-record array of a chart with no connected chain holds no pose
                if (d.Pos == null)
                {
                    continue;
                }
                line = "R";
                foreach (int v in new int[] { d.number, d.Speed, d.Delay, d.Music_State, d.Music_Number,
                    d.Is_Loop_Start ? 1 : 0, d.Is_Loop_End ? 1 : 0, d.Loop_Time })
                {
                    line += " " + v.ToString(Inv);
                }
                for (int j = 0; j < 24; j++)
                {
                    line += " " + d.Pos[j].ToString(Inv);
                }
                lines.Add(line);
            }
            File.WriteAllLines(path, lines);
        }
        #endregion

        #region Load
        /// <summary>
        /// Reads the records back with each Pos less the file's proof; names holds exactly the
        /// record numbers, each with its saved name or else its number as text.
        /// </summary>
        public static FlowChartContent.PosData[] SHRFileLoader(string path, out SortedDictionary<int, string> names)
        {
            double[] proof = new double[24];
            Dictionary<int, string> saved = new Dictionary<int, string>();
            List<FlowChartContent.PosData> datas = new List<FlowChartContent.PosData>();
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.StartsWith("N "))
                {
                    int space = line.IndexOf(' ', 2);
                    saved[int.Parse(line.Substring(2, space - 2), Inv)] = line.Substring(space + 1);
                    continue;
                }
                string[] f = line.Split(' ');
                if (f[0] == "P")
                {
                    for (int j = 0; j < 24; j++)
                    {
                        proof[j] = double.Parse(f[j + 1], Inv);
                    }
                }
                else if (f[0] == "R")
                {
                    FlowChartContent.PosData d = new FlowChartContent.PosData();
                    d.number = int.Parse(f[1], Inv);
                    d.Speed = int.Parse(f[2], Inv);
                    d.Delay = int.Parse(f[3], Inv);
                    d.Music_State = int.Parse(f[4], Inv);
                    d.Music_Number = int.Parse(f[5], Inv);
                    d.Is_Loop_Start = f[6] == "1";
                    d.Is_Loop_End = f[7] == "1";
                    d.Loop_Time = int.Parse(f[8], Inv);
                    d.Pos = new int[24];
                    for (int j = 0; j < 24; j++)
                    {
                        d.Pos[j] = (int)(int.Parse(f[j + 9], Inv) - proof[j]);
                    }
                    datas.Add(d);
                }
            }
            // Set after reading, so a file that fails to parse leaves the caller's names as they were
            names = new SortedDictionary<int, string>();
            foreach (FlowChartContent.PosData d in datas)
            {
                string name;
                names[d.number] = saved.TryGetValue(d.number, out name) ? name : d.number.ToString(Inv);
            }
            return datas.ToArray();
        }
        #endregion
    }
}
