/*
 * Runs SDC from the command line against a card folder. It parses two yyyyMMdd dates and collects
 * the sensors and actors seen in that range, with a ToolStripProgressBar following the progress
 * event. It then prints the hourly statistics and the log records of the start day only.
 */
using System;
using System.Globalization;
using System.Windows.Forms;//for ToolStripProgressBar

namespace DradeTo
{
    /// <summary>
    /// Beispiel: nutzt SDC wie das aufrufende Programm
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Example <Ordner der SD-Karte> <von yyyyMMdd> <bis yyyyMMdd>");
                return 1;
            }
            string folder = args[0];
            // ParseExact with the invariant culture accepts only the exact yyyyMMdd shape and
            // throws a FormatException for input such as 2011-03-01.
            DateTime von = DateTime.ParseExact(args[1], "yyyyMMdd", CultureInfo.InvariantCulture);
            DateTime bis = DateTime.ParseExact(args[2], "yyyyMMdd", CultureInfo.InvariantCulture);

            SDC sdc = new SDC();
            // Der Aufrufer erzeugt die Fortschrittsanzeige und bewegt sie im Handler.
            ToolStripProgressBar pb = new ToolStripProgressBar();
            // The handler is attached before GetASfromSD so the progress values raised during the
            // scan reach the bar.
            sdc.MyCopyProgressChanged += value =>
            {
                pb.Value = value;
                Console.WriteLine(pb.Value + "/" + pb.Maximum);
            };
            sdc.GetASfromSD(folder, von, bis, pb);

            foreach (SDC.AktorSensor a in sdc.ASListe)
                Console.WriteLine((a.AS.objecttype == 0 ? "Sensor" : "Aktor") + " " + a.AS.number + " " + a.AS.name
                    + " Typ " + a.AS.type + " " + a.first + " - " + a.last);

            // Both day readers take the raw args[1] string, not the parsed DateTime, so the end
            // date only bounds the sensor scan.
            sdc.GetStatData(folder, args[1]);
            foreach (SDC.StatData st in sdc.statData)
                Console.WriteLine("Stunde " + st.hour + " Id " + st.id + ": " + st.average + " (" + st.min + " - " + st.max + ")");

            sdc.GetLogData(folder, args[1]);
            // time is treated as seconds since midnight, so 3661 prints as 01:01:01.
            foreach (SDC.LogData ld in sdc.logData)
                Console.WriteLine(TimeSpan.FromSeconds(ld.time).ToString(@"hh\:mm\:ss") + " Typ " + ld.type + " Id " + ld.id + ": " + ld.value);
            return 0;
        }
    }
}
