/*
 * Holds a parameter group read from a "ParamGroup" XML element: its tree path, optional prompt,
 * description, hint file, moniker and password. ParamGroupData pairs such a description with
 * mutable lock, visibility and target state. Passwords marked encrypted are decrypted on load, so
 * Password holds the decrypted text, or null when neither decryptor returns one.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Linq;

public class ParamGroupDesc
{
    public readonly String[] Path;
    private readonly bool Encrypted;
    public readonly String Password;
    public readonly String Prompt;
    public readonly String Desc;
    public readonly String Moniker;      // belongs to the device profile xml files, indicates it is part of an integrated page
    public readonly String HintFile;

    /// <summary>
    /// Builds a description directly; Desc and HintFile stay null.
    /// </summary>
    public ParamGroupDesc(String[] path, bool encrypted, String password, String prompt, String moniker)
    {
        Path = path;
        Encrypted = encrypted;
        Password = password;
        Prompt = prompt;
        Moniker = moniker;
    }

    public ParamGroupDesc(XElement el)             // construct from Xml element
    {
        if (el.Name != "ParamGroup")
        {
            throw new XmlException(string.Format("Parameter description parsing out of sync, aborting (line {0})", ((IXmlLineInfo)el).LineNumber));
        }
        String path = (String)el.Attribute("Path");                   // format: "dir1\\dir2\\...\\dirn"
        if (!String.IsNullOrEmpty(path))
        {
            Path = path.Split('\\');
        }
        Moniker = (String)el.Attribute("Moniker"); // belongs to the device profile xml files, indicates it is part of an integrated page
        HintFile = (String)el.Attribute("HintFile");
        // Prompt and Desc are the text of child elements, null when those elements are absent.
        Prompt = (String)el.Element("Prompt");
        Desc = (String)el.Element("Desc");
        var pass_el = el.Element("Password");
        if (pass_el != null)
        {
            var pass = pass_el.Value;
            var encr = false;
            var encr_attr = (String)pass_el.Attribute("Encrypted");
            // Any non-zero integer marks the password as encrypted; a missing or unparsable
            // attribute leaves it plain.
            if (encr_attr != null)
            {
                try
                {
                    if (uint.Parse(encr_attr) != 0)
                        encr = true;
                }
                catch
                {
                }
            }
            Encrypted = encr;

            if (encr)
            {
                // The second decryptor is tried only when the first returns null.
                Password = Norlania.CrUA.DecryptString(pass);
                if (Password == null)
                    Password = Norlania.CrUD.DecryptString(pass);
            }
            else
                Password = pass;
        }
    }

    // used for GUI display
    public string FormatPath(bool last_separator)
    {
        // Path is null when the Path attribute is missing or empty.
        if (Path == null)
            return "";

        StringBuilder sb = new StringBuilder();
        for (int ii = 0; ii < Path.Length; ii++)
        {
            sb.Append(Path[ii]);
            if (last_separator)
                sb.Append(" > ");
            else if (ii < Path.Length - 1)
                sb.Append(" > ");
        }

        return sb.ToString();
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append(FormatPath(false));
        return sb.ToString();
    }
}

public class ParamGroupData
{
    public bool Locked = false;
    public bool Visible;
    public ParamGroupDesc Desc;
    public int TargetN;

    /// <summary>
    /// Leaves Visible false, Desc null and TargetN 0 to be filled later.
    /// </summary>
    public ParamGroupData()  // creates empty entry for deserialization
    {
    }

    /// <summary>
    /// Creates an unlocked, visible entry whose description has an empty password, prompt and
    /// moniker and no encryption.
    /// </summary>
    public ParamGroupData(String[] path, int target_n)  // default password entry creation
    {
        var d = new ParamGroupDesc(path, false, "", "", "");
        Locked = false;
        Visible = true;
        TargetN = target_n;
        Desc = d;
    }
}
