/*
 * Implements a debug console that parses each line typed into the terminal's entry and runs one
 * command: symbol search, communication statistics, settings listing, log verbosity, file or
 * string encryption and decryption with two ciphers (CrUD and CrUA), and test hooks. The base
 * Terminal raises StringInsertedEvent, and the constructor routes it to StringProcess, which
 * dispatches on the first word. AppSet and Net are public fields that the owner must assign before
 * the settings, symbol or statistics commands run. Two static helpers record crash details, one by
 * appending to a log file and one by e-mail.
 */
using System;
using System.IO;
using System.Text;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;

using Norlania;
using Norlania.Log;
using Norlania.WebServices;
using Symbol;
using Target;


/// <summary>
/// Console that executes typed commands, with results and errors written through LOG rather than
/// returned.
/// </summary>
public class DebugTerminal : Terminal
{
    /// <summary>
    /// Settings object whose Print(filter) output the "s" command logs.
    /// </summary>
    public AppSettings          AppSet;
    public Target.Network       Net;                    // Target Network as in the main form


    // Constructor
    public DebugTerminal()
    {
        // Register Debug window events
        StringInsertedEvent += new StringInsertedEventHandler(StringProcess);
    }




    private void Print(string s)
    {
        if (String.IsNullOrEmpty(s))
        {
            LOG.Info("Searching for all symbols:");
        }
        else
        {
            LOG.Info(String.Format("Searching '{0}' symbols:", s));
        }

        // Placeholder symbol so s2 is always assigned before use; the first loop overwrites it
        // with the last match found.
        Symbol.Symbol s2 = new Symbol.Symbol("", null, 0u, 0u);
        StringBuilder sb = new StringBuilder(1024);

        // Each target is searched on its own, so the header and the count are logged once per
        // target.
        for (int i = 0; i < Net.Targets.Length; i++)
        {
            int count = 0;
            // Clears the shared buffer so one target's listing does not carry into the next.
            sb.Length = 0;
            sb.Append(String.Format("TARGET '{0}':\r\n", Net.Targets[i].Name));

            ISymbolTable ds = Net.Targets[i].SymTable;

            // Need a servicable symbol in case there is only one ocuurence
            foreach (System.Collections.Generic.KeyValuePair<String, Symbol.Symbol> sym in ds)
            {
                // An empty search string matches every name, because Contains("") is true, so "p"
                // alone lists every symbol.
                if (sym.Value.Name.Contains(s))
                {
                    s2 = sym.Value;
                    count++;
                }
            }

            // Found multiple occurences
            if (count > 1)
            {
                // A second pass is needed because the first pass only counted matches; with
                // several matches each one gets its one-line ToString form.
                foreach (System.Collections.Generic.KeyValuePair<String, Symbol.Symbol> sym in ds)
                {
                    if (sym.Value.Name.Contains(s))
                    {
                        sb.AppendFormat(" {0}\r\n", sym.Value.ToString());
                    }
                }
            }

            // Use this symbol
            else if (count == 1)
            {
                // With exactly one match, the symbol kept from the first pass is shown in its
                // fuller Dump form. With zero matches only the header is appended.
                sb.AppendFormat(" {0}\r\n", s2.Dump());
            }

            // Print
            LOG.Info(sb.ToString());
            // Count is per target, so "symbols dumped" reports matches in that target alone.
            LOG.Info(String.Format(" {0} symbols dumped", count));
        }
    }




    // Processes data sent by the LINE ENTRY
    // USAGE: 
    //      p  - print symbols
    // 
    private void StringProcess(object sender, String s)
    {
        // Ignore empty lines
        if (s.Length <= 0)
        {
            // Blank lines do nothing, so no "unknown command" message appears for them.
            return;
        }

        // Split the command in words
        string[] sp = s.Split(new char[] { ' ' });      // Splitted string

        // Symbols print
        switch (sp[0].ToLower())
        {
            case "p":
                // Skips the "p" and one separator: "p Temp" searches "Temp". "p" or "p " (length
                // at most 2) searches with "" and lists everything.
                if (s.Length > 2) Print(s.Substring(2));
                else Print("");
                break;




            // Overview stats
            // PollOkCounter is equal to received values (must be number of targets)
            // PollKoCounter is equal to received errors (maybe == 0)
            case "z":
                // Only the first target's connection is checked, but counters are then reported
                // for every target.
                if(!Net.Targets[0].Connected)
                {
                    LOG.Error("Offline, cannot access target");
                    break;
                }
                StringBuilder sb = new StringBuilder();
                sb.Append("Com stats: ");

                for (int j = 0; j < Net.Targets.Length; j++)
                {
                    Target.Target t = Net.Targets[j];
                    sb.AppendFormat("{0}: Ok={1}, Error={2}  ", t.Name, t.PollOkCounter, t.PollKoCounter);
                }

                LOG.Info(sb.ToString());
                break;


            // Show settings
            case "s":
                string filter=null;
                // Only the first argument word is used as the filter; with no argument, null is
                // passed and the header omits the match text.
                if(sp.Length>1) filter = sp[1];
                LOG.Info(String.Format("** Settings {0}**", filter != null ? "Match '" + filter + "' " : ""));
                LOG.Info(AppSet.Print(filter));
                break;

            // Log level
            case "d":
                int lvl = 0;
                // Parses everything after the command letter, and TryParse accepts the leading
                // space, so "d 2" sets level 2. A missing or non-numeric value prints usage and
                // the current level instead.
                if (Int32.TryParse(s.Substring(1), out lvl))
                {
                    LOG.VerbLevel = (LOG.Level)lvl;
                    LOG.Info(String.Format("Log verbosity changed to {0}", (LOG.Level)lvl));
                }
                else
                {
                    LOG.Info(String.Format("Usage: d [0,1,2,3] (current verbosity: {0})", LOG.VerbLevel));
                }
                break;


            // Decrypts a file
            case "decrypt":
                // Both a source and a destination path are required; extra words are ignored, and
                // a path containing spaces would be cut at the first space.
                if (sp.Length < 3)
                {
                    LOG.Error("Usage: decrypt <crypted_file> <plain_file>");
                    break;
                }

                string encrypted_filename = sp[1];
                string decrypted_filename = sp[2];

                try
                {
                    // The whole source file is read into memory and passed to CrUD, which receives
                    // the output path; read or decrypt errors are logged, not rethrown.
                    CrUD.Decrypt(File.ReadAllBytes(encrypted_filename), decrypted_filename);
                    LOG.Info("Decrypt: " + encrypted_filename + " -> " + decrypted_filename + " [OK]");
                }
                catch (Exception e)
                {
                    LOG.Error("Decrypt: [Failed]", e);
                }
                break;

            // Encrypt a file
            case "crypt":
                if (sp.Length < 3)
                {
                    LOG.Error("Usage: crypt <plain_file> <encrypted_file>");
                    break;
                }

                string plain_filename = sp[1];
                string encrypted_filename_save = sp[2];

                try
                {
                    CrUD.Encrypt(File.ReadAllBytes(plain_filename), encrypted_filename_save);
                    LOG.Info("Encrypt: " + plain_filename + " -> " + encrypted_filename_save + " [OK]");
                }
                catch (Exception e)
                {
                    LOG.Error("Encrypt: [Failed]", e);
                }
                break;

            // Encrypt a string
            case "crypt_str":
                // Substring(10) drops "crypt_str" plus one space, so the rest of the raw line,
                // inner spaces included, is encrypted.
                string es = CrUD.EncryptString(s.Substring(10));
                LOG.Info(String.Format("Crypt: '{0}' [OK]", es));
                break;

            case "crypt2_str":
                // Offset 11 is "crypt2_str" plus one space.
                string es2 = CrUA.EncryptString(s.Substring(11));
                LOG.Info(String.Format("Crypt2: '{0}' [OK]", es2));
                break;

            // Decrypts a file
            case "decrypt2":
                if (sp.Length < 3)
                {
                    LOG.Error("Usage: decrypt2 <crypted_file> <plain_file>");
                    break;
                }

                // Reuses variables declared in the "decrypt" section, since all switch sections
                // share one scope and a second declaration would not compile.
                encrypted_filename = sp[1];
                decrypted_filename = sp[2];

                try
                {
                    // CrUA.Decrypt reports failure through its boolean result, so a false result
                    // is logged separately from a thrown exception.
                    if (CrUA.Decrypt(File.ReadAllBytes(encrypted_filename), decrypted_filename))
                        LOG.Info("Decrypt2: " + encrypted_filename + " -> " + decrypted_filename + " [OK]");
                    else
                        LOG.Error("Decrypt2: error during decryption");
                }
                catch (Exception e)
                {
                    LOG.Error("Decrypt2: [Failed]", e);
                }
                break;

            // Encrypt a file
            case "crypt2":
                if (sp.Length < 3)
                {
                    LOG.Error("Usage: crypt2 <plain_file> <encrypted_file>");
                    break;
                }

                plain_filename = sp[1];
                encrypted_filename_save = sp[2];

                try
                {
                    CrUA.Encrypt(File.ReadAllBytes(plain_filename), encrypted_filename_save);
                    LOG.Info("Crypt2: " + plain_filename + " -> " + encrypted_filename_save + " [OK]");
                }
                catch (Exception e)
                {
                    LOG.Error("Crypt2: [Failed]", e);
                }
                break;

            // Decrypt a string
            case "decrypt_str":
                // Offset 12 is "decrypt_str" plus one space; offset 13 below is "decrypt2_str"
                // plus one space.
                string ds = CrUD.DecryptString(s.Substring(12));
                LOG.Info(String.Format("Decrypt: '{0}' [OK]", ds));
                break;

            case "decrypt2_str":
                string ds2 = CrUA.DecryptString(s.Substring(13));
                LOG.Info(String.Format("Decrypt2: '{0}' [OK]", ds2));
                break;

            // Print current working directory
            case "pwd":
                LOG.Info("Cwd: " + Environment.CurrentDirectory);
                break;




            // Tests only: force update check
            case "force_update":
                // Each "force_update" flips the static flag, so entering it twice restores the
                // original value.
                MainForm2.ForceUpdate = !MainForm2.ForceUpdate;
                LOG.Info("force_update = " + MainForm2.ForceUpdate);
                break;

            // Tests only: Force crash
            case "crash":
                // Throws deliberately to exercise crash handling; the exception leaves
                // StringProcess and the event that called it.
                throw new Exception("Test exception");

            // Unknown command
            default:
                // Echoes the raw first word, not the lowercased one.
                LOG.Info("Command unknown '" + sp[0] + "'");
                break;
        }
    }



    ///
    /// Initialize all but the event handlers that are defined in Terminal.cs
    ///
    private void InitializeComponent()
    {
        this.SuspendLayout();
        // 
        // entry
        // 
        this.entry.Location = new System.Drawing.Point(0, -20);
        this.entry.Size = new System.Drawing.Size(0, 20);
        // 
        // screen
        // 
        this.screen.Size = new System.Drawing.Size(0, 0);
        // 
        // DebugTerminal
        // 
        this.Name = "DebugTerminal";
        this.Size = new System.Drawing.Size(0, 0);
        this.ResumeLayout(false);
        this.PerformLayout();

    }


    ///
    /// Appends an exception to NorlaniaV3_CR_log.txt
    ///
    public static void SaveExceptionToLogFile(DateTime time, string type, string msg, string stack_trace, string infos, bool debug)
    {
        // Builds the time in general "G" format, then the type, then infos with a tab after every
        // newline so its continuation lines are indented, ending in a blank line. The msg and
        // stack_trace arguments do not appear in the text.
        string message = time.ToString("G") + "  Exception type: " + type + Environment.NewLine
                       + infos.Replace(Environment.NewLine, Environment.NewLine + "\t")
                       + Environment.NewLine + Environment.NewLine;
        if (!debug)
        {
            // Outside debug mode the entry is stored encrypted with CrUA, so it must be read back
            // with the matching decrypt2 command rather than as plain text.
            message = CrUA.EncryptString(message);
        }

        try
        {
            // Opens in append mode, and the relative path resolves against the current directory
            // that "pwd" shows; any write error is swallowed so crash logging cannot itself throw.
            System.IO.StreamWriter file = new System.IO.StreamWriter("NorlaniaV3_CR_log.txt", true);
            file.Write(message);
            file.Close();
        }
        catch
        {
        }
    }


    public delegate void IntelliSenseHandler(string symbol_name);

    ///
    /// Sends an exception per email
    ///
    public static void SendExceptionEmail(DateTime time, string type, string msg, string stack_trace, string infos, bool debug)
    {
        // Do not send an e-mail if we are not connected to the internet
        if (!NetworkInterface.GetIsNetworkAvailable())
        {
            return;
        }

        // The body has the same layout as the log-file entry but is never encrypted, whatever the
        // debug flag.
        MailMessage mail = new MailMessage("crashed@crash-reports.example", "reports@crash-reports.example")
        {
            Subject = "[BSIv3] crash report",
            Body = time.ToString("G") + "  Exception type: " + type + Environment.NewLine
                        + infos.Replace(Environment.NewLine, Environment.NewLine + "\t")
                        + Environment.NewLine + Environment.NewLine,
        };


        // Port 587 with EnableSsl upgrades the SMTP session to TLS before the fixed credentials
        // are sent.
        SmtpClient smtp = new SmtpClient("smtp.gmail.com", 587)
        {
            DeliveryMethod = SmtpDeliveryMethod.Network,
            EnableSsl = true,
            UseDefaultCredentials = false,
            Credentials = new NetworkCredential("reports@crash-reports.example", "<SMTP_PASSWORD>")
        };

        try
        {
            // Send failures are swallowed so a crash report never raises a second exception.
            smtp.Send(mail);
        }
        catch
        {
        }
    }

}
