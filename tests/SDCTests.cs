/*
 * Builds small binary card images in a temporary folder and checks how SDC reads them.
 * BinaryWriter helpers write 16-byte log records, 32-byte containers and 16-byte hour records, and
 * Sta puts containers plus an end mark into a day's .sta file. Each test calls SDC readers and
 * asserts on their public lists. xUnit creates a new instance for every test, so each test gets a
 * fresh folder and a fresh SDC, and Dispose removes the folder recursively.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace DradeTo.Tests
{
    public class SDCTests : IDisposable
    {
        readonly string card = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly string log; //Ordner, der auf LOG endet
        readonly SDC sdc = new SDC();

        public SDCTests()
        {
            Directory.CreateDirectory(card);
            // Only the path is set here; Write creates the LOG folder and any year folder when a
            // file is written.
            log = Path.Combine(card, "LOG");
        }

        public void Dispose()
        {
            Directory.Delete(card, true);
        }

        // The Windows tail "LOG\2011\20110301.dat" is one file name beside the folder under Mono,
        // a real subfolder on Windows.
        static void Write(string file, Action<BinaryWriter> body)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (BinaryWriter w = new BinaryWriter(File.Create(file)))
                body(w);
        }

        static void Log(BinaryWriter w, uint time, byte type, byte id, float value)
        {
            // Record layout is uint time, type, id, two zero bytes, float value and four zero
            // bytes, 16 bytes little-endian.
            w.Write(time); w.Write(type); w.Write(id); w.Write((ushort)0); w.Write(value); w.Write(0u);
        }

        static void Prefix(BinaryWriter w, byte objecttype, byte number, string name)
        {
            // The id byte is number minus one, so number 2 gives id 1, as the Prefix test expects.
            w.Write(objecttype); w.Write((byte)(number - 1)); w.Write(number); w.Write((byte)7);
            // The name fills exactly 20 bytes padded with NUL, and the readers are expected to
            // return it without the padding.
            w.Write(Encoding.ASCII.GetBytes(name.PadRight(20, '\0')));
            w.Write((byte)1); w.Write((byte)0); w.Write((ushort)0); w.Write(0u);
        }

        static void Hour(BinaryWriter w, byte hour, byte id, float average, float min, float max)
        {
            // Each hour takes 16 bytes: four single bytes followed by three floats.
            w.Write(hour); w.Write((byte)7); w.Write(id); w.Write((byte)0);
            w.Write(average); w.Write(min); w.Write(max);
        }

        // Container je Name (Nr = Position + 1, abwechselnd Sensor und Aktor), Endmarke, dann after
        void Sta(string datum, string[] names, Action<BinaryWriter> after = null)
        {
            // The path is LOG\yyyy\yyyyMMdd.sta, with the year taken from the first four
            // characters of the date.
            Write(log + "\\" + datum.Substring(0, 4) + "\\" + datum + ".sta", w =>
            {
                for (int i = 0; i < names.Length; i++)
                    Prefix(w, (byte)(i % 2), (byte)(i + 1), names[i]);
                w.Write(new byte[32]); //Ende der Container
                after?.Invoke(w);
            });
        }

        [Fact]
        public void GetLogData_ReadsTheDaysRecords()
        {
            Write(log + "\\2011\\20110301.dat", w => { Log(w, 3661, 1, 2, 21.5f); Log(w, 7200, 3, 4, -1.25f); });

            // OpenRead lässt anderen nur das Lesen, wie eine schreibgeschützte Karte (root dürfte
            // sonst auch schreibgeschützte Dateien zum Schreiben öffnen).
            using (File.OpenRead(log + "\\2011\\20110301.dat"))
                sdc.GetLogData(log, "20110301");

            Assert.Equal(2, sdc.logData.Count);
            Assert.Equal(3661u, sdc.logData[0].time);
            SDC.LogData d = sdc.logData[1];
            Assert.Equal(new object[] { 7200u, (byte)3, (byte)4, -1.25f }, new object[] { d.time, d.type, d.id, d.value });
        }

        [Fact]
        public void GetStatPrefix_ReadsTheListUpToNumberZero()
        {
            // A third container follows the end mark, and the expected count of two shows that
            // reading stops at the mark.
            Sta("20110301", new[] { "Temperatur", "Heizung" }, w => Prefix(w, 0, 3, "danach"));

            using (File.OpenRead(log + "\\2011\\20110301.sta"))
                sdc.GetStatPrefix(log, "20110301");

            Assert.Equal(2, sdc.statPrefix.Count);
            SDC.StatPrefix a = sdc.statPrefix[1];
            Assert.Equal("Temperatur", sdc.statPrefix[0].name);
            Assert.Equal(new object[] { (byte)1, (byte)1, (byte)2, (byte)7, "Heizung", (byte)1 },
                new object[] { a.objecttype, a.id, a.number, a.type, a.name, a.standard_sensor });
        }

        [Fact]
        public void GetStatData_SkipsTheContainersAndReadsHoursUpToHourZero()
        {
            Sta("20110301", new[] { "Temperatur", "Heizung" }, w =>
            {
                Hour(w, 1, 0, 20f, 19f, 21f);
                Hour(w, 2, 1, 0.5f, 0f, 1f);
                // The record with hour 0 ends the list, so the hour 3 record after it must not
                // appear.
                Hour(w, 0, 0, 0f, 0f, 0f);
                Hour(w, 3, 0, 9f, 9f, 9f);
            });

            using (File.OpenRead(log + "\\2011\\20110301.sta"))
                sdc.GetStatData(log, "20110301");

            // Two entries also show that the two 32-byte containers and the 32-byte end mark were
            // skipped before the hours.
            Assert.Equal(2, sdc.statData.Count);
            SDC.StatData h = sdc.statData[1];
            Assert.Equal(new object[] { (byte)2, (byte)7, (byte)1, 0.5f, 0f, 1f },
                new object[] { h.hour, h.type, h.id, h.average, h.min, h.max });
        }

        [Fact]
        public void GetASfromSD_ScansEveryDayUpToTheToDate()
        {
            // There is no file for 20110303, so the scan must get past a missing day.
            Sta("20110301", new[] { "Temperatur", "Wind" });
            Sta("20110302", new[] { "Temperatur" });
            Sta("20110304", new[] { "Temperatur", "Regen" }); //Regen hat Nr 2 wie Wind
            Sta("20110305", new[] { "Temperatur" }); //nach dem Zeitraum
            ToolStripProgressBar pb = new ToolStripProgressBar();
            List<int> progress = new List<int>();
            sdc.MyCopyProgressChanged += v => progress.Add(v);

            sdc.GetASfromSD(log, new DateTime(2011, 3, 1), new DateTime(2011, 3, 4), pb);

            List<string> found = new List<string>();
            foreach (SDC.AktorSensor a in sdc.ASListe)
                found.Add(a.AS.name + " " + a.AS.number + " " + a.first + "-" + a.last + " " + a.lastDT.Day);
            // Wind and Regen share number 2 yet stay separate entries, and Temperatur keeps its
            // first and last day across the gap.
            Assert.Equal(new[] { "Temperatur 1 20110301-20110304 4", "Wind 2 20110301-20110301 1", "Regen 2 20110304-20110304 4" }, found);
            // All five containers from the three files in range count, repeats of Temperatur
            // included, while the 20110305 file is not read.
            Assert.Equal(5, sdc.ASallListe.Count);
            // Maximum is 3 for the four calendar days 1 to 4, and one progress value arrives per
            // day, the missing day included.
            Assert.Equal(new[] { 0, 3 }, new[] { pb.Minimum, pb.Maximum });
            Assert.Equal(new[] { 0, 1, 2, 3 }, progress);
        }

        [Fact]
        public void GetLogData_DropsATruncatedLastRecord()
        {
            // Ten stray bytes after one full 16-byte record are too short to form a second record.
            Write(log + "\\2011\\20110301.dat", w => { Log(w, 1, 1, 1, 1f); w.Write(new byte[10]); });

            sdc.GetLogData(log, "20110301");

            Assert.Single(sdc.logData);
        }

        [Fact]
        public void AMissingDayEmptiesTheLists()
        {
            Sta("20110301", new[] { "Temperatur" }, w => Hour(w, 1, 0, 1f, 1f, 1f));
            Write(log + "\\2011\\20110301.dat", w => Log(w, 1, 1, 1, 1f));
            sdc.GetLogData(log, "20110301");
            sdc.GetStatPrefix(log, "20110301");
            sdc.GetStatData(log, "20110301");
            Assert.Single(sdc.statData);

            sdc.GetLogData(log, "20110302");
            sdc.GetStatPrefix(log, "20110302");
            sdc.GetStatData(log, "20110302");

            Assert.Empty(sdc.logData);
            Assert.Empty(sdc.statPrefix);
            Assert.Empty(sdc.statData);
        }

        [Fact]
        public void AFolderNotEndingInLOGGetsTheFileWithoutYearFolder()
        {
            // Without a trailing LOG the file is taken straight from the given folder, with no
            // year folder.
            Write(card + "\\20110301.sta", w => { Prefix(w, 0, 1, "Temperatur"); w.Write(new byte[32]); });

            sdc.GetStatPrefix(card, "20110301");

            Assert.Single(sdc.statPrefix);
        }
    }
}
