/*
 * Parses a semicolon-separated CSV file that can hold several trace logs in sequence and returns
 * them as a list. The first row, and any row after a '#' separator row, is a header. In a header,
 * column 0 is time and each non-empty later cell names a TraceChannel. Data rows then add one time
 * value and append each parsed cell to its column's channel. After reading, each log's Ts is set
 * to its mean time step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.VisualBasic.FileIO;

public class TraceLog {
    public string Filename;
    public uint Id;
    public double Ts;
    public List<double> Time = new List<double>();
    public List<TraceChannel> Channels = new List<TraceChannel>();

    public TraceLog(string filename, uint id) {
        Filename = filename;
        Id = id;
    }

    public static List<TraceLog> ParseCsv(string csv_filename) {
        List<TraceLog> LL = new List<TraceLog>();
        using (Microsoft.VisualBasic.FileIO.TextFieldParser par = new Microsoft.VisualBasic.FileIO.TextFieldParser(csv_filename)) {
            par.SetDelimiters(";");
            par.HasFieldsEnclosedInQuotes = true;

            bool next_is_header = true;
            TraceLog cur_log = null;
            List<TraceChannel> col_channels = null;

            while (!par.EndOfData) {
                string[] ss = par.ReadFields();
                // A short row starting with '#' is a separator, and the next row begins a new log
                // with its own header.
                if (ss.Length <= 2 && ss[0].StartsWith("#")) {
                    next_is_header = true;
                    continue;
                }
                if (next_is_header) {
                    next_is_header = false;
                    // A log's Id is its position in the returned list, counting from 0.
                    cur_log = new TraceLog(csv_filename, (uint)LL.Count);
                    LL.Add(cur_log);
                    col_channels = new List<TraceChannel>();
                    for (int j = 1; j < ss.Length; j++) {
                        // Empty header cells add no channel; their columns are ignored.
                        if (!string.IsNullOrEmpty(ss[j])) {
                            TraceChannel tc = new TraceChannel(ss[j]);
                            cur_log.Channels.Add(tc);
                            col_channels.Add(tc);
                        }
                        else {
                            // The null placeholder keeps the list aligned with columns, so data
                            // column j always maps to col_channels[j - 1].
                            col_channels.Add(null);
                        }
                    }
                }
                else {
                    // The time is parsed with the invariant culture, so '.' is the decimal
                    // separator.
                    cur_log.Time.Add(double.Parse(ss[0], CultureInfo.InvariantCulture));
                    for (int j = 1; j < ss.Length; ++j) {
                        // Empty cells are skipped, so a channel's Values need not line up with
                        // Time by index.
                        if (!string.IsNullOrEmpty(ss[j])) {
                            double v = 0;
                            if (double.TryParse(ss[j], NumberStyles.Float, CultureInfo.InvariantCulture, out v)) {
                                if (col_channels[j - 1] != null) {
                                    col_channels[j - 1].Values.Add(v);
                                }
                            }
                            else {
                                throw new Exception(string.Format("Cannot convert value {0} - on row {1}", ss[j], par.LineNumber));
                            }
                        }
                    }
                }
            }

        }
        // compute Ts
        for (int i = 0; i < LL.Count; ++i) {
            double sum = 0;
            for (int j = 1; j < LL[i].Time.Count; ++j) {
                sum += (LL[i].Time[j] - LL[i].Time[j - 1]);
            }
            // The sum telescopes to the last time minus the first. For times 0, 0.1 and 0.3, the
            // sum is 0.3 over 2 steps, so Ts is 0.15. A log with a single time gives 0/0, which is
            // NaN.
            LL[i].Ts = sum / (LL[i].Time.Count - 1);
        }
        return LL;
    }
}

public class TraceChannel {
    public string Name;
    public List<double> Values = new List<double>();
    public TraceChannel(string name) { Name = name; }
}
