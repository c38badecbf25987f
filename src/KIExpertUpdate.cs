/*
 * Waits for the process whose id is the first argument to end, then swaps in files marked with
 * "~#$" anywhere under the current directory, and finally starts the second argument as a command
 * if one was given. Failures are recorded by overwriting the first two lines of update.log, so
 * that file must already hold at least two lines.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;

namespace KIExpertUpdate
{
    class KIExpertUpdate
    {
        public void IzvrsiZamjenu(string[] args, Label lblstatus)
        {
            int i = 0;
            int maxBrojPokusaja = 20;
            int pauza = 200;

            string komanda = string.Empty;

            try
            {
                if (args.Length > 1)
                {
                    komanda = args[1];
                }

                if (args.Length > 0)
                {
                    int processId = Convert.ToInt32(args[0]);
                    string procesKojiTrazimo = Process.GetProcessById(processId).ProcessName;

                    // The check goes by process name, not id, so any other process with the same
                    // name keeps the loop running until the cap of 20 tries, 200 ms apart (about 4
                    // seconds).
                    while (Process.GetProcessesByName(procesKojiTrazimo).Length > 0 && (i < maxBrojPokusaja))
                    {
                        try
                        {
                            Process.GetProcessById(processId).Kill();
                        }
                        catch (Exception)
                        {
                            // proces je već završio
                        }

                        i++;
                        Thread.Sleep(pauza);
                    }

                    // Reaching the cap only logs the failure, and the file replacement below still
                    // runs.
                    if (i >= maxBrojPokusaja)
                    {
                        string[] greska = File.ReadAllLines("update.log");
                        greska[0] = "FAIL";
                        greska[1] = "Nije moguće prekopirati sve datoteke, jer se program nije pravilno zatvorio.";
                        File.WriteAllLines("update.log", greska);
                    }
                }

                // traži datoteke s oznakom ~#$ sve obrise
                string[] listaFajlova = Directory.GetFiles(Directory.GetCurrentDirectory(), "*.*", SearchOption.AllDirectories);

                string instalirana = string.Empty;
                foreach (string datoteka in listaFajlova)
                {
                    if (datoteka.Contains("~#$"))
                    {
                        // format datoteka~#$verzija.ekstenzija
                        instalirana = datoteka.Remove(datoteka.IndexOf("~#$"), 3);
                        // A missing target makes File.Replace throw, which jumps to the outer
                        // catch and skips all remaining files and the restart.
                        File.Replace(datoteka, instalirana, instalirana + "backup_", true);
                        File.Delete(datoteka);
                        File.Delete(instalirana + "backup_");
                    }
                }

                // odradi restart ukoliko ga se traži
                if (komanda != string.Empty)
                {
                    lblstatus.Text = "ponovno pokrećem program...";
                    Process.Start(komanda);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the whole update here, and its text replaces the second log
                // line.
                string[] greska = File.ReadAllLines("update.log");
                greska[0] = "FAIL";
                greska[1] = ex.ToString();
                File.WriteAllLines("update.log", greska);
            }
        }
    }
}
