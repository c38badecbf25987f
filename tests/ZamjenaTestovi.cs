/*
 * xUnit tests that run KIExpertUpdate.exe under Mono, each in a fresh temporary folder. The
 * constructor fills that folder with update.log, a.txt, its replacement a~#$.txt, and a randomly
 * named copy of /bin/sleep that plays the running program; Dispose deletes the folder. The tests
 * check that each ~#$ file replaces its counterpart, that a given process is ended and a script
 * rerun, and that failures write FAIL and a message into the log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace KIExpertUpdate.Testovi
{
    // svaki test pokreće KIExpertUpdate.exe pod Monom u svojoj mapi sa svojim update.log
    public class ZamjenaTestovi : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets its own folder.
        /// </summary>
        string mapa = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        /// <summary>
        /// A random 9-character name, so GetProcessesByName finds only this test's copy.
        /// </summary>
        string ime = "P" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public ZamjenaTestovi()
        {
            // Tests check that only the first two lines are rewritten and "ostalo" stays last.
            File.WriteAllLines(mapa + "/update.log", new[] { "OK", "poruka", "ostalo" });
            File.WriteAllText(mapa + "/a.txt", "staro");
            File.WriteAllText(mapa + "/a~#$.txt", "novo");
            // glavni program glumi kopija /bin/sleep
            File.Copy("/bin/sleep", mapa + "/" + ime);
        }

        public void Dispose()
        {
            Directory.Delete(mapa, true);
        }

        Process Pokreni(string program, string argumenti)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, argumenti);
            info.UseShellExecute = false;
            info.WorkingDirectory = mapa;
            return Process.Start(info);
        }

        void Update(string argumenti)
        {
            // Fails the test if the updater runs longer than 60000 ms.
            Assert.True(Pokreni("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KIExpertUpdate.exe") + " " + argumenti).WaitForExit(60000));
        }

        [Fact]
        public void BezArgumenataZamjenjujeSveDatoteke()
        {
            Directory.CreateDirectory(mapa + "/pod");
            File.WriteAllText(mapa + "/pod/b.dll", "staro");
            File.WriteAllText(mapa + "/pod/b~#$.dll", "novo");
            Update("");
            Assert.Equal("novo", File.ReadAllText(mapa + "/a.txt"));
            Assert.Equal("novo", File.ReadAllText(mapa + "/pod/b.dll"));
            // Six files shrink to four (update.log, a.txt, pod/b.dll and the sleep copy), so the
            // ~#$ files were moved, not left behind.
            Assert.Equal(4, Directory.GetFiles(mapa, "*", SearchOption.AllDirectories).Length);
        }

        [Fact]
        public void ZatvaraProgramZamjenjujeIPonovnoPokrece()
        {
            File.WriteAllText(mapa + "/r.sh", "#!/bin/sh\necho > pokrenut");
            Pokreni("chmod", "+x r.sh").WaitForExit();
            // Sleeping 60 s outlasts the updater, so it must end the process by its id.
            Process program = Pokreni(mapa + "/" + ime, "60");
            Update(program.Id + " " + mapa + "/r.sh");
            Assert.True(program.HasExited);
            Assert.Equal("novo", File.ReadAllText(mapa + "/a.txt"));
            // The script starts asynchronously, so this polls up to 50 × 100 ms = 5 s.
            for (int i = 0; i < 50 && !File.Exists(mapa + "/pokrenut"); i++) Thread.Sleep(100);
            Assert.True(File.Exists(mapa + "/pokrenut"));
        }

        // greške: FAIL i poruka u update.log, ostali redovi ostaju
        [Fact]
        public void DatotekaBezInstaliraneUpisujeGresku()
        {
            // No c.txt exists to replace, which triggers the error.
            File.WriteAllText(mapa + "/c~#$.txt", "novo");
            Update("");
            string[] log = File.ReadAllLines(mapa + "/update.log");
            Assert.Equal("FAIL", log[0]);
            Assert.Contains("c.txt", log[1]);
            Assert.Equal("ostalo", log[log.Length - 1]);
        }

        [Theory]
        [InlineData("exec sleep 30")]
        [InlineData("./$0 30 & wait")]
        public void ProgramKojiSeNeZatvoriUpisujeGresku(string ostatak)
        {
            // ime ostaje na popisu: roditelj ne pokupi ubijeno dijete, ili drugo radi
            Process roditelj = Pokreni("sh", "-c './" + ime + " 30 & " + ostatak + "' " + ime);
            // Gives the shell time to start the child before it is looked up by name.
            Thread.Sleep(500);
            Update(Process.GetProcessesByName(ime)[0].Id.ToString());
            roditelj.Kill();
            Assert.Equal(new[] { "FAIL", "Nije moguće prekopirati sve datoteke, jer se program nije pravilno zatvorio.", "ostalo" }, File.ReadAllLines(mapa + "/update.log"));
            // The replacement still happens even though the program did not close.
            Assert.Equal("novo", File.ReadAllText(mapa + "/a.txt"));
        }
    }
}
