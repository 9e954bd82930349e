/*
 * Loads and saves application settings as XML. AppSetting holds the settings as public fields, and
 * its constructor supplies the defaults. InitFileXML owns one AppSetting instance, replaces it
 * from a file with XmlSerializer, or writes it back to a file. Neither method throws a
 * SystemException: each returns "OK" on success or the exception's message on failure.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DX100Utilities
{
    public class FileStepCal
    {
        public string     aliasName;
        public string     path;
    }

    public class AppSetting
    {
        public string      helpFile;
        public string      pathcfg;
        public string      pathfirmware;

        /// <summary>
        /// The constructor leaves this null, so it holds entries only after a file is loaded or a
        /// caller fills it.
        /// </summary>
        public FileStepCal[] pathATCStep;
        public int        lastSelATC;

        public int        win_posx;
        public int        win_posy;
        public int        win_width;
        public int        win_height;

        public int        protocol;
        public int        model;
        public string     port;
        public string     baudrate;
        public string     databits;
        public string     parity;
        public string     stopbits;
        public string     stationNo;
        public string     production;
        public string     debug;
        public int        timeout;

        /// <summary>
        /// XmlSerializer runs this constructor before it fills in fields, so any element missing
        /// from a loaded file keeps the default set here.
        /// </summary>
        public AppSetting()
        {
            // -1 is never a valid index into pathATCStep.
            lastSelATC   = -1;
            pathcfg      = "";
            pathfirmware = "";
            helpFile     = "help/DX100Utilities.PDF";  // Help file path and name
            win_width    = 800;
            win_height   = 600;
            protocol     = 0;
            model        = 0;
            port         = "";
            baudrate     = "57600";
            databits     = "8";
            parity       = "None";
            stopbits     = "1";
            stationNo    = "1";
            production   = "off";
            debug        = "off";
            timeout      = 1000;
        }
    }

    class InitFileXML
    {
        public AppSetting Setting;

        public InitFileXML()
        {
            Setting = new AppSetting();
        }


        public string OpenInitFileXML(string fname)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(AppSetting));
                // Setting is replaced only after Deserialize succeeds, so a failed load keeps the
                // previous settings, which are the constructor defaults if nothing was loaded
                // before.
                using (StreamReader file = new StreamReader(fname))
                    Setting = (AppSetting)serializer.Deserialize(file);
                return ("OK");
            }
            catch (SystemException e)
            {
                return (e.Message);
            }
        }

        public string SaveInitFileXML(string fname)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(AppSetting));
                // StreamWriter overwrites an existing file, so an error during serialization can
                // leave that file partly written.
                using (StreamWriter file = new StreamWriter(fname))
                    serializer.Serialize(file, Setting);
                return ("OK");
            }
            catch (SystemException e)
            {
                return (e.Message);
            }
        }
    }
}
