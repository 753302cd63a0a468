/*
 * Reads INI text into a NameValueCollection keyed as "section\name". Blank lines, lines starting
 * with '#' and lines before the first section header are skipped. Value throws when a key is
 * missing, Contains reports whether it exists, and ValueInt parses the value as an Int32. The
 * stream constructor leaves filename empty, so ToString then starts with " contents:".
 */
using System;
using System.Collections.Specialized;
using System.IO;

/// INI File Parser
/// Data are stored in a NameValueCollection, '#' lines are ignored.
public class IniFile
{
    //Store data in NameValueCollection.
    private NameValueCollection store = new NameValueCollection();
    private string filename = "";

    public IniFile(string file)
    {
        // Only FileNotFoundException is logged and rethrown wrapped; other I/O errors pass
        // through. filename is set only after a successful read.
        try
        {
            using (var reader = File.OpenText(file))
                Build(reader);
            this.filename = file;
        }
        catch (FileNotFoundException ex)
        {
            LOG.Error("Unable to open " + file);
            throw new FileNotFoundException("Unable to open '" + file + "'", ex);
        }
    }

    public IniFile(Stream stream)
    {
        Build(new StreamReader(stream));
    }

    private void Build(StreamReader r)
    {
        string line;
        string head = null;
        while ((line = r.ReadLine()) != null)
        {
            //Comments are not parsed.
            if ((line.Length < 1) || line[0] == '#')
                continue;

            if (head == null && line[0] != '[')
                continue;

            // "[Main]" makes Main the current section. "[]" keeps the previous section, and a line
            // with no ']' is ignored.
            if (line[0] == '[')
            {
                int close = line.IndexOf(']');
                if (close >= 0)
                {
                    string hs = line.Substring(1, close - 1);
                    if (hs.Length >= 1)
                        head = hs;
                }
                continue;
            }

            // Text is split at the first '=' without trimming, so "a = b" under Main stores key
            // "Main\a " with value " b". Repeated keys are added to the same entry rather than
            // replacing it.
            if (line.IndexOf('=') >= 0)
            {
                //The parameter is valid
                var name = line.Substring(0, line.IndexOf('='));
                string value = line.Substring(line.IndexOf('=') + 1);
                //Key becomes head/name
                store.Add(head + "\\" + name, value);
            }
        }
    }

    public override string ToString()
    {
        string res = this.filename + " contents:\n";
        foreach (string key in store)
        {
            res += key + "=" + store[key] + '\n';
        }
        return res;
    }

    public string Value(string key)
    {
        var val = store[key];
        if (val == null) throw new Exception("key " + key + " not found");
        return val;
    }

    public bool Contains(string key)
    {
        if (store[key] == null) return false;
        else return true;
    }

    public int ValueInt(string key)
    {
        return Int32.Parse(Value(key));
    }
}
