/*
 * Loads a semicolon-separated trace file that can hold several blocks, each with its own header,
 * into one TraceLog per block. ParseCsv reads rows in order: a short row starting with # opens a
 * new block, and the next row names the channels. Later rows add a time and channel values. After
 * reading, each log gets its mean sampling period.
 */
using System.Collections.Generic;

    public class TraceLog
    {
        public TraceLog(string filename, uint id)
        {
            Filename = filename;
            Id = id;
        }

        public static List<TraceLog> ParseCsv(string csv_filename)
        {
            List<TraceLog> tls = new List<TraceLog>();

            using (Microsoft.VisualBasic.FileIO.TextFieldParser csv = new Microsoft.VisualBasic.FileIO.TextFieldParser(csv_filename))
            {
                // Quoted fields may contain the ';' delimiter.
                csv.SetDelimiters(new string[] { ";" });
                csv.HasFieldsEnclosedInQuotes = true;
                // Starts true, so the first row of a file without a leading # line is taken as a
                // header.
                bool next_is_columns = true;
                TraceLog t = null;
                List<TraceChannel> col_channels = null;

                while (!csv.EndOfData)
                {
                    string[] fields = csv.ReadFields();
                    // New block detected
                    if (fields.Length <= 2 && fields[0].StartsWith("#"))
                    {
                        next_is_columns = true;
                    }
                    else if (next_is_columns)
                    {
                        next_is_columns = false;

                        // Id is the block's position in the returned list, 0 for the first, and
                        // every block shares the file name.
                        t = new TraceLog(csv_filename, (uint)tls.Count);
                        tls.Add(t);
                        col_channels = new List<TraceChannel>();

                        // Skip the first column "Time"
                        for (int i = 1; i < fields.Length; i++)
                        {
                            // col_channels keeps one slot per header column after Time, null for
                            // blank names. Data column i therefore finds its channel at i - 1 even
                            // when blank headers sit between channels.
                            if (!string.IsNullOrEmpty(fields[i]))
                            {
                                TraceChannel tc = new TraceChannel(fields[i]);
                                t.Channels.Add(tc);
                                col_channels.Add(tc);
                            }
                            else
                                col_channels.Add(null);
                        }
                    }
                    else
                    {
                        // First column is time
                        t.Time.Add(double.Parse(fields[0], System.Globalization.CultureInfo.InvariantCulture));

                        // Skip the first column "Time"
                        for (int i = 1; i < fields.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(fields[i]))
                            {
                                double d = 0;
                                // Numbers use the invariant culture, so 1.5 parses, while 1,5
                                // throws with the text and the parser's line number.
                                if (double.TryParse(fields[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d))
                                {
                                    // Data column i goes to the channel of header column i; columns
                                    // with an empty header are ignored. Empty cells
                                    // are skipped, so a channel can hold fewer values than Time.
                                    TraceChannel ch = col_channels[i - 1];
                                    if (ch != null)
                                        ch.Values.Add(d);
                                }
                                else
                                    throw (new System.Exception(string.Format("Cannot convert value {0} - on row {1}", fields[i], csv.LineNumber)));
                            }
                        }
                    }
                }
            }

            // Compute log sampling period
            for (int i = 0; i < tls.Count; i++)
            {
                // Summing successive differences telescopes to last minus first, so the result is
                // the mean step: times 0, 0.5, 1.0 give 1.0 / 2 = 0.5. A block with a single
                // sample gives 0/0, NaN, and one with none gives 0 / -1, negative zero.
                double sum = 0;
                for (int j = 1; j < tls[i].Time.Count; j++)
                {
                    sum += (tls[i].Time[j] - tls[i].Time[j - 1]);
                }

                tls[i].Ts = sum / (tls[i].Time.Count - 1);
            }

            return tls;
        }

        public string Filename;
        public uint Id;

        public double Ts;

        public List<double> Time = new List<double>();
        public List<TraceChannel> Channels = new List<TraceChannel>();
    }

    public class TraceChannel
    {
        public TraceChannel(string name)
        {
            Name = name;
        }

        public string Name;

        public List<double> Values = new List<double>();
    }
