using System;
using System.Windows.Forms;//for ToolStripProgressBar
using System.IO; //für die Datei-Zugriffe
using System.Text; //für die Datei-Zugriffe
using System.Collections.Generic;//Listen

namespace DradeTo
{
    /// <summary>
    /// Klasse für die Daten auf der SD-Karte NordaRix XS1
    /// </summary>
    public class SDC
    {
        /// <summary>
        /// Struktur für die Log-Away-Daten
        /// .LOG
        /// </summary>
        public class LogData
        {
            /// <summary>
            /// relative Zeitangabe in Sekunden seit Tagesbeginn
            /// </summary>
            public uint time;
            /// <summary>
            /// Art des Elements
            /// </summary>
            public byte type;
            /// <summary>
            /// interne Nr des Elements
            /// </summary>
            public byte id;
            /// <summary>
            /// letzer Messwert
            /// </summary>
            public float value;
        }

        /// <summary>
        /// Struktur für die Container-Daten
        /// .StA
        /// </summary>
        public class StatPrefix
        {
            /// <summary>
            /// 0 - Sensor, 1 - Aktor
            /// </summary>
            public byte objecttype;
            /// <summary>
            /// 0 - 15
            /// </summary>
            public byte id;
            /// <summary>
            /// 0 = kein Sensor/Aktor
            /// </summary>
            public byte number;
            /// <summary>
            /// siehe Sensor-/Aktorliste
            /// </summary>
            public byte type;
            /// <summary>
            /// Name des Sensors/Aktors
            /// </summary>
            public string name;
            /// <summary>
            /// 0 = kein Standard-Sensor
            /// 1 = Standard-Sensor
            /// </summary>
            public byte standard_sensor;
        }

        /// <summary>
        /// Struktur für die statistischen Daten
        /// .StA
        /// </summary>
        public class StatData
        {
            /// <summary>
            /// relative Zeitangabe in Stunden seit Tagesbeginn
            /// </summary>
            public byte hour;
            /// <summary>
            /// Art des Elements
            /// </summary>
            public byte type;
            /// <summary>
            /// interne Nr des Elements
            /// </summary>
            public byte id;
            /// <summary>
            /// Durchschnittswert
            /// </summary>
            public float average;
            /// <summary>
            /// Minimalwert
            /// </summary>
            public float min;
            /// <summary>
            /// Maximalwert
            /// </summary>
            public float max;
        }

        /// <summary>
        /// Struktur vorhandener Sensoren/Aktoren
        /// </summary>
        public class AktorSensor
        {
            /// <summary>
            /// erstes Auftauchen
            /// </summary>
            public System.DateTime firstDT;
            /// <summary>
            /// letztes Auftauchen
            /// </summary>
            public System.DateTime lastDT;
            /// <summary>
            /// erste Datei
            /// </summary>
            public string first;
            /// <summary>
            /// letzte Datei
            /// </summary>
            public string last;
            /// <summary>
            /// diverse Infos (Name, Art, Nr)
            /// </summary>
            public StatPrefix AS;
        }

        /// <summary>
        /// liste vorhandener Sensoren/Aktoren ohne Duplikate
        /// </summary>
        public List<AktorSensor> ASListe = new List<AktorSensor>();
        /// <summary>
        /// gesamte gefundene Sensoren/Aktoren-Liste
        /// </summary>
        public List<AktorSensor> ASallListe = new List<AktorSensor>();


        /// <summary>
        /// Liste für Log-Away-Daten
        /// </summary>
        public List<LogData> logData = new List<LogData>();
        /// <summary>
        /// Liste für Container-Daten
        /// </summary>
        public List<StatPrefix> statPrefix = new List<StatPrefix>();
        /// <summary>
        /// Liste für statistische Daten
        /// </summary>
        public List<StatData> statData = new List<StatData>();

        /// <summary>
        /// Daten der Log-Away-Datei holen
        /// </summary>
        /// <param name="path">kompletter Pfad</param>
        public void GetLogData(string path)
        {
            // Every read error, including a normal end of file, ends the loop, so the list holds
            // only the complete records read before it.
            bool end = false;
            logData.Clear();
            if (File.Exists(path))
            {
                // Each log record is 16 bytes: time 4, type 1, id 1, padding 2, value 4, filler 4.
                FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                BinaryReader r = new BinaryReader(fs);
                do
                {
                    try
                    {
                        LogData ld = new LogData();
                        ld.time = r.ReadUInt32(); //4 Bytes
                        ld.type = r.ReadByte(); //1 Byte
                        ld.id = r.ReadByte(); //1 Byte
                        r.ReadBytes(2); //Padding
                        ld.value = r.ReadSingle(); //4 Bytes
                        r.ReadUInt32(); //4 Bytes Filler

                        // Add runs only after all reads of the record succeed, so a truncated last
                        // record is dropped rather than half-filled.
                        logData.Add(ld);
                    }
                    catch (System.Exception) //Dateiende oder Datei beschädigt
                    {
                        end = true;
                    }//try
                }
                while (!end);

                r.Close();
            }//if exist
        }

        /// <summary>
        /// Daten der Log-Away-Datei holen (.DAT)
        /// </summary>
        /// <param name="path">Pfad</param>
        /// <param name="datum">Datum yyyyMMdd</param>
        public void GetLogData(string path, string datum)
        {
            // The last four characters of the folder are checked, e.g. "E:\LOG" gives "\LOG",
            // where "LOG" sits at index 1. Only then is a year folder inserted, giving
            // "E:\LOG\2011\20110315.dat" for datum "20110315"; other folders get the file
            // directly.
            string s = path.Substring(path.Length-4); //z.B. 2011
            if (s.IndexOf("LOG") > 0)
            {
                path += "\\"+datum.Substring(0, 4);
            }

            path +="\\"+datum;

            // The extension is appended here, so datum must not carry one.
            GetLogData(path + ".dat");
        }

        /// <summary>
        /// Daten der Container-Datei holen (.STA)
        /// </summary>
        /// <param name="filename">kompletter Pfad</param>
        public void GetStatPrefix(string filename)
        {
            bool end = false;
            statPrefix.Clear();
            if (File.Exists(filename))
            {
                // Each container record is 32 bytes: 4 single bytes, a 20-char name, 1 standard
                // flag, 1 padding, 2 position, 4 filler.
                FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                BinaryReader r = new BinaryReader(fs);
                do
                {
                    try
                    {
                        StatPrefix stp = new StatPrefix();

                        stp.objecttype = r.ReadByte(); //1 Byte
                        stp.id = r.ReadByte(); //1 Byte
                        stp.number = r.ReadByte(); //1 Byte
                        stp.type = r.ReadByte(); //1 Byte
                        // The name is NUL-terminated inside its fixed 20-char field.
                        stp.name = new string(r.ReadChars(20));
                        // If none of the 20 chars is a zero char, IndexOf gives -1, Substring
                        // throws and the catch ends reading at this record.
                        stp.name = stp.name.Substring(0, stp.name.IndexOf(Convert.ToChar(0)));
                        stp.standard_sensor = r.ReadByte(); //1 Byte
                        r.ReadBytes(1); //Padding
                        r.ReadUInt16(); //2 Bytes position
                        r.ReadUInt32(); //4 Bytes filler

                        // A record with number 0 marks the end of the container section; it is not
                        // added.
                        if (stp.number>0)
                            statPrefix.Add(stp);
                        else
                            end = true;
                    }
                    catch (System.Exception) //Dateiende oder Datei beschädigt
                    {
                        end = true;
                    }//try
                }
                while (!end);

                r.Close();
            }//if exist
        }


        /// <summary>
        /// Daten der Container-Datei holen (.STA)
        /// </summary>
        /// <param name="path">Pfad</param>
        /// <param name="datum">Datum yyyyMMdd</param>
        public void GetStatPrefix(string path, string datum)
        {
            // Same folder rule as GetLogData: a folder ending in "LOG" gets a year subfolder from
            // the first four characters of datum.
            string s = path.Substring(path.Length - 4); //z.B. 2011
            if (s.IndexOf("LOG") > 0)
            {
                path += "\\" + datum.Substring(0, 4);
            }

            path += "\\" + datum;

            GetStatPrefix(path + ".sta");
        }

        /// <summary>
        /// Daten der Statistik-Datei holen (.STA)
        /// </summary>
        /// <param name="filename">kompletter Pfad</param>
        public void GetStatData(string filename)
        {
            bool end=false;
            statData.Clear();
            if (File.Exists(filename))
            {
                // The statistics file starts with the same 32-byte container records that
                // GetStatPrefix reads; they must be skipped before the hourly data.
                FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
                BinaryReader r = new BinaryReader(fs);
                //Container-Einträge überspringen
                do
                {
                    try
                    {
                        // Bytes 2 + 1 + 29 = 32, one container record. The single byte kept is at
                        // offset 2, the number field, so a 0 here is the same end marker
                        // GetStatPrefix uses.
                        r.ReadBytes(2);
                        byte number = r.ReadByte(); //1 Byte
                        r.ReadBytes(29);

                        if (number==0)
                            end = true;
                    }
                    catch (System.Exception) //Dateiende oder Datei beschädigt
                    {
                        end = true;
                    }//try
                }
                while (!end);

                //Daten holen
                end = false;
                do
                {
                    try
                    {
                        // Each hourly record is 16 bytes: hour, type, id, one unused byte, then
                        // average, min and max as 4-byte floats.
                        StatData st = new StatData();

                        st.hour = r.ReadByte(); //1 Byte
                        st.type = r.ReadByte(); //1 Byte
                        st.id = r.ReadByte(); //1 Byte
                        r.ReadByte();

                        st.average = r.ReadSingle(); //4 Bytes
                        st.min = r.ReadSingle(); //4 Bytes
                        st.max = r.ReadSingle(); //4 Bytes

                        // Hour 0 ends the data section and is not stored, so only hours above 0
                        // appear in statData.
                        if (st.hour > 0)
                            statData.Add(st);
                        else
                            end = true;
                    }
                    catch (System.Exception) //Dateiende oder Datei beschädigt
                    {
                        end = true;
                    }//try
                }
                while (!end);

                r.Close();
            }//if exist
        }

        /// <summary>
        /// Daten der Statistik-Datei holen (.STA)
        /// </summary>
        /// <param name="path">Pfad</param>
        /// <param name="datum">Datum yyyyMMdd</param>
        public void GetStatData(string path, string datum)
        {
            // Same folder rule as the other overloads: a year subfolder is used only when the
            // folder ends in "LOG".
            string s = path.Substring(path.Length - 4); //z.B. 2011
            if (s.IndexOf("LOG") > 0)
            {
                path += "\\" + datum.Substring(0, 4);
            }

            path += "\\" + datum;

            GetStatData(path + ".sta");
        }

        /// <summary>
        /// prüft ob ein == AktorSensor in der Liste steht
        /// </summary>
        /// <param name="item">Vergleichsobjekt</param>
        /// <returns>der Index des Objektes in der Liste oder -1</returns>
        private int CheckItem(SDC.StatPrefix item)
        {
            // Two entries count as the same sensor/actor when name and number are equal; id, type
            // and objecttype are not compared. The first match wins.
            int gefunden = -1;
            for (int i = 0; i < ASListe.Count; i++)
            {
                if (ASListe[i].AS.name==item.name)
                    if (ASListe[i].AS.number == item.number)
                    {
                        gefunden = i;
                        break;
                    }
            }

            return gefunden;
        }

        #region Fortschrittsanzeige
        /// <summary>
        /// The value passed is the zero-based index of the day just finished.
        /// </summary>
        public delegate void ProgressChangeEvent(int newvalue);
        private ProgressChangeEvent OnMyCopyProgressChanged;
        public event ProgressChangeEvent MyCopyProgressChanged
        {
            add { OnMyCopyProgressChanged += value; }
            remove { OnMyCopyProgressChanged -= value; }
        }
        #endregion

        /// <summary>
        /// holt alle AS zwischen start und ende aus den Containern
        /// füllt eine ASliste ohne Duplikate mit dem letzen noch aktiven Tag
        /// </summary>
        /// <param name="path">Ordner der SD-Karte und des Ordners</param>
        /// <param name="start">Datum von</param>
        /// <param name="ende">Datum bis</param>
        /// <param name="pb">Fortschrittsanzeige</param>
        public void GetASfromSD(string path, System.DateTime start, System.DateTime ende, ToolStripProgressBar pb)
        {
            // One file set per day. The loop runs T.Days + 1 times starting at start, so for start
            // 1 March and ende 4 March it reads 1, 2, 3 and 4 March.
            TimeSpan T = ende - start;
            System.DateTime dts=start;
            pb.Minimum = 0;
            // Progress values run from 0 to T.Days, within this range.
            pb.Maximum = T.Days;
            // Both lists are rebuilt on every call; results of an earlier scan are discarded.
            ASListe.Clear();
            ASallListe.Clear();
            for (int j = 0;  j <= T.Days; j++)
            {
                // Builds yyyyMMdd with zero padding, e.g. 5 March 2011 gives "20110305", matching
                // the file names.
                string datum = ""+dts.Year+(dts.Month<10?"0":"")+dts.Month+ (dts.Day<10 ? "0" : "")+dts.Day;
                // statPrefix is overwritten on every call, so its entries must be copied out
                // before the next day is read.
                GetStatPrefix(path, datum);
                for (int i = 0; i < statPrefix.Count; i++)
                {
                    AktorSensor tmp = new AktorSensor();
                    // ASallListe keeps one entry per day and item, so an item present on 10 days
                    // appears 10 times here.
                    tmp.AS = statPrefix[i];
                    tmp.firstDT = dts;
                    tmp.lastDT = dts;
                    tmp.first = tmp.last = datum;
                    ASallListe.Add(tmp);

                    // Days are visited in ascending order, so the first hit sets first/firstDT and
                    // every later hit moves only last/lastDT forward.
                    int as_index = CheckItem(statPrefix[i]);
                    if (as_index == -1)
                    {
                        AktorSensor AS = new AktorSensor();
                        // The StatPrefix object is shared with the matching ASallListe entry; from
                        // the first day seen it stays that object and is not replaced later.
                        AS.AS = statPrefix[i];
                        AS.first = AS.last = datum;
                        AS.firstDT = dts;
                        AS.lastDT = dts;
                        ASListe.Add(AS);
                    }
                    else
                    {
                        ASListe[as_index].last = datum;
                        ASListe[as_index].lastDT = dts;
                    }
                }//for i

                dts = dts.AddDays(1);

                // Raised after the day is fully processed, only when a handler is attached.
                if (OnMyCopyProgressChanged != null)
                    OnMyCopyProgressChanged(j);
            }//for j
        }

    }

}
