/*
 * Keeps the most recent battle messages in arrival order, up to maxLines, and lets a display page
 * through them or take them one by one from the front.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProjectOne
{
    class Game_BattleLog
    {

        #region private_vars
        private List<string> log = new List<string>();
        private int maxLines = 20;
        #endregion private_vars

        #region public_vars
        /// <summary>
        /// Raised by every accepted AddLine and not reset anywhere in this class.
        /// </summary>
        public bool newline;
        #endregion public_vars

        public void AddLine(string line)
        {
            if (line == null)
                return;
            // At 20 lines, a 21st is appended and the oldest removed, so the count stays 20; null
            // lines are ignored and leave newline alone.
            if (log.Count < maxLines)
                log.Add(line);
            else
            {
                log.Add(line);
                log.RemoveAt(0);
            }
            newline = true;
        }

        public int lines
        {
            get
            {
                return log.Count;
            }
        }

        #region internal_vars
        internal List<string> GetLines(int currentLine, int numberOfLines)
        {
            List<string> Text = new List<string>(numberOfLines);
            // Returns fewer than numberOfLines near the end, and an empty list when currentLine is
            // at or past the count.
            for (int i = currentLine;
                 i < currentLine + numberOfLines && i < log.Count; i++)
            {
                Text.Add(log[i]);
            }
            return Text;
        }

        internal string GetFirstLine()
        {
            if (log.Count > 0)
                return (string)log[0];
            else
                return null;
        }

        internal void removeFirst()
        {
            if (log.Count > 0)
                log.RemoveAt(0);
        }

        internal void Clear()
        {
            log.Clear();
        }
        #endregion internal_vars
    }
}
