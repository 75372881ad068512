/*
 * Holds one log entry: a timestamp, its text and a LogType. The shorter constructors chain down to
 * the full one, filling in DateTime.Now; the parameterless one also uses empty text and
 * LogType.Unknown.
 */
using CaltaLor.Enum;
using System;

namespace CaltaLor.VO
{
    public class LogInfo
    {
        private DateTime datetime;
        private string text;
        private LogType type;

        public LogInfo()
            : this("", LogType.Unknown)
        {
        }

        public LogInfo(string text, LogType type)
            : this(DateTime.Now, text, type)
        {
        }

        public LogInfo(DateTime datetime, string text, LogType type)
        {
            this.datetime = datetime;
            this.type = type;
            this.text = text;
        }          

  

        public DateTime Datetime
        {
            get { return datetime; }
            set { datetime = value; }
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        public LogType Type
        {
            get { return type; }
            set { type = value; }
        }

        public override string ToString()
        {
            // Renders the timestamp, a tab, the text and a newline; Type is left out.
            return datetime.ToString() +  "\t" + text + "\n";
        }
    }
}
