/*
 * Holds the state of one message window and turns raw event text into display lines. Text enters
 * through add_texts or add_choice. It is looked up in a text dictionary and passed through
 * ReplaceCodes, which turns escape codes into single control characters plus fixed-width payloads.
 * Unless position is 4, lines are then word-wrapped against MeasureLine widths, and the results
 * pile up in texts. A face is queued in next_face_name and applied by update. The choice and main
 * callbacks are raised through the fire methods, and binary_write and binary_read must list the
 * saved fields in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RPG;
using System.Text.RegularExpressions;

namespace ProjectOne
{
    public class Game_Message
    {
        /// <summary>
        /// Splits a line into wrap units: either a brace group such as "{two words}" with trailing
        /// spaces, kept as one unit, or a run of non-space characters followed by spaces or end of
        /// line.
        /// </summary>
        static Regex _word_matcher = new Regex(@"(\{[^\}]+\}(\ |$)*|[^\ $]+(\ |$)+)");
        /// <summary>
        /// Used for the "cn" language, where every single character is its own wrap unit because
        /// the text has no spaces.
        /// </summary>
        static Regex _word_matcher_cn = new Regex(@".");
        /// <summary>
        /// Lines per page; new_page pads texts up to a multiple of this.
        /// </summary>
        public static int MAX_LINE = 4;
        public List<String> texts;

        /// <summary>
        /// Queued face graphic; update copies it into face_name/face_index and clears the name, and
        /// add_texts uses a narrower wrap width while it is set.
        /// </summary>
        public int next_face_index;
        public int face_index;
        public int background;
        /// <summary>
        /// Set to 2 by Clear; process_line and ReplaceItemFound set it to 4, and add_texts skips
        /// wrapping when it is 4.
        /// </summary>
        public int position;

        /// <summary>
        /// Index within texts where the choice lines begin; setup_choices sets it to the number of
        /// lines already used.
        /// </summary>
        public int choice_start;
        public int choice_max;
        public int choice_cancel_type;

        public int num_input_variable_id;
        public int num_input_digits_max;

        public bool visible;
        public bool reverse_face;

        /// <summary>
        /// Raised by fireMainProc, which leaves it subscribed; Clear drops all subscribers.
        /// </summary>
        public event Action main_proc;
        public event Action<int> choice_proc;

        public string next_face_name = "";
        public string face_name = "";

        public bool can_close = true;

        static Regex match = new Regex(@"\\.(\[[0-9]+\])?");

        /// <summary>
        /// Keys of dictionary messages most recently shown; a repeated key is removed and re-added
        /// so it moves to the newest position.
        /// </summary>
        public static FixedList<String> recentMessages = new FixedList<string>(10);

        public static Regex regex_var = new Regex(@"\\V\[([0-9]+)\]", RegexOptions.Compiled);

        public static Regex regex_act = new Regex(@"\\N\[([0-9]+)\]", RegexOptions.Compiled);

        public static Regex regex_col = new Regex(@"\\C\[([0-9]+)\]", RegexOptions.Compiled);

        public static Regex regex_ico = new Regex(@"\\I\[([0-9]+)\]", RegexOptions.Compiled);

        static Regex regex_gold = new Regex(@"\\G", RegexOptions.Compiled);

        static Regex regex_now = new Regex(@"\\\^", RegexOptions.Compiled);

        /// <summary>
        /// Uses the regex octal escape \0, which matches the NUL character.
        /// </summary>
        static Regex regex_nline = new Regex(@"\0", RegexOptions.Compiled);

        private const RegexOptions regexMode = RegexOptions.Compiled;

        public Game_Message()
        {
            // Clear builds the empty texts list, which busy and the add methods rely on.
            Clear();
            visible = false;
        }

        /// <summary>
        /// Resets text, face, position and choice/number-input state. It leaves next_face_name,
        /// visible, reverse_face, can_close and codeControlled untouched.
        /// </summary>
        public void Clear()
        {
            texts = new List<string>();

            face_name = "";
            face_index = 0;
            background = 0;
            position = 2;
            main_proc = null;

            choice_start = 99;
            choice_max = 0;
            choice_cancel_type = 0;
            choice_proc = null;

            num_input_variable_id = 0;
            num_input_digits_max = 0;
        }

        /// <summary>
        /// True while any line is still queued.
        /// </summary>
        public bool busy
        {
            get
            {
                return texts.Count > 0;
            }
        }

        public void update()
        {
            // 顔グラの差し替え
            if (next_face_name != "")
            {
                face_name = next_face_name;
                face_index = next_face_index;
                next_face_name = "";
            }
        }

        /// <summary>
        /// Pads with blank lines so the next text starts on a fresh page; for example 5 queued
        /// lines with MAX_LINE 4 become 8.
        /// </summary>
        public void new_page()
        {
            // 行末調整
            while (texts.Count % Game_Message.MAX_LINE > 0)
                texts.Add("");
        }

        internal void fireMainProc()
        {
            if (this.main_proc != null)
                this.main_proc();
        }

        /// <summary>
        /// Clears the handler after calling it, so each setup_choices registration fires at most
        /// once.
        /// </summary>
        internal void fireChoiceProc(int n)
        {
            if (this.choice_proc != null)
            {
                this.choice_proc(n);
                this.choice_proc = null;
            }
        }

        /// <summary>
        /// Saves face, layout, choice and flag state in a fixed order that binary_read mirrors;
        /// texts, the events and codeControlled are not written.
        /// </summary>
        internal void binary_write(BinaryWriter bw)
        {
            bw.Write(this.next_face_name);
            bw.Write(this.next_face_index);
            bw.Write(this.face_name);
            bw.Write(this.face_index);
            bw.Write(this.background);
            bw.Write(this.position);
            bw.Write(this.choice_start);
            bw.Write(this.choice_max);
            bw.Write(this.choice_cancel_type);
            bw.Write(this.num_input_variable_id);
            bw.Write(this.num_input_digits_max);
            bw.Write(this.visible);
            bw.Write(this.reverse_face);
            bw.Write(this.can_close);
        }

        internal static Game_Message binary_read(BinaryReader br)
        {
            // Built through the constructor, so Clear gives an empty texts list before the saved
            // fields overwrite the defaults.
            Game_Message t = new Game_Message();
            t.next_face_name = br.ReadString();
            t.next_face_index = br.ReadInt32();
            t.face_name = br.ReadString();
            t.face_index = br.ReadInt32();
            t.background = br.ReadInt32();
            t.position = br.ReadInt32();
            t.choice_start = br.ReadInt32();
            t.choice_max = br.ReadInt32();
            t.choice_cancel_type = br.ReadInt32();
            t.num_input_variable_id = br.ReadInt32();
            t.num_input_digits_max = br.ReadInt32();
            t.visible = br.ReadBoolean();
            t.reverse_face = br.ReadBoolean();
            t.can_close = br.ReadBoolean();

            return t;
        }

        /// <summary>
        /// Picks the per-character matcher for "cn" and the word matcher otherwise;
        /// Fit_text_to_width uses this.
        /// </summary>
        private static Regex word_matcher
        {
            get
            {
                // cn
                if (Vocab.lang == "cn")
                    return Game_Message._word_matcher_cn;
                return Game_Message._word_matcher;
            }
        }

        internal void add_texts(string textToAdd)
        {
            this.add_texts(textToAdd, false);
        }

        public bool codeControlled = false;

        /// <summary>
        /// The wrap width is 410 while a face is queued and 480 otherwise. A null text returns
        /// after codeControlled has already been updated, and position 4 from process_line turns
        /// off wrapping.
        /// </summary>
        internal void add_texts(string textToAdd, bool isCodeControlled)
        {
            int MAX_WIDTH = this.next_face_name != "" ? 410 : 480;
            this.codeControlled = isCodeControlled;
            if (textToAdd == null) return;
            var linesToAdd = process_line(textToAdd);
            if (this.position != 4)
                linesToAdd = Fit_text_to_width(MAX_WIDTH, linesToAdd);
            this.texts.AddRange(linesToAdd);
        }

        /// <summary>
        /// Only the first processed line is kept, so each choice takes exactly one line even if its
        /// dictionary entry has more.
        /// </summary>
        internal void add_choice(string textToAdd)
        {
            this.codeControlled = false;
            var linesToAdd = process_line(textToAdd);
            this.texts.Add(linesToAdd[0]);
        }

        /// <summary>
        /// Resolves text into lines. A key found in Globals.event_dictionary expands to its stored
        /// lines and is recorded in recentMessages; otherwise the text itself is the single line.
        /// Tabs become spaces, codes are replaced, and line prefixes are handled.
        /// </summary>
        private List<string> process_line(string textToAdd)
        {
            this.reverse_face = false;
            List<string> linesProcessed;
            List<string> _linesProcessed;
            string[] result = null;

            // With no dictionary loaded, the raw text is used as a single line.
            if (Globals.event_dictionary != null)
            {
                if (Globals.event_dictionary.TryGetValue(textToAdd, out result))
                {

                    if (recentMessages.Contains(textToAdd))
                    {
                        recentMessages.Remove(textToAdd);
                    }
                    recentMessages.Add(textToAdd);

                    linesProcessed = new List<string>(result);
                }
                else
                {
                    linesProcessed = new List<string>(new string[] { textToAdd });
                }
            }
            else
            {
                linesProcessed = new List<string>(new string[] { textToAdd });
            }

            for (int i = 0; i < linesProcessed.Count; i++)
            {
                // Done before code replacement, so any tab left afterwards can only come from code
                // output.
                linesProcessed[i] = linesProcessed[i].Replace('\t', ' ');
            }

            _linesProcessed = ReplaceCodes(linesProcessed);

            for (int ii = 0; ii < _linesProcessed.Count; _linesProcessed = ReplaceCodes(_linesProcessed), ii++)
            {
                // A "^^^" prefix is stripped and switches the window to position 4, which
                // add_texts leaves unwrapped.
                if (_linesProcessed[ii].StartsWith("^^^"))
                {
                    _linesProcessed[ii] = _linesProcessed[ii].Substring(3);
                    this.position = 4;
                }

                ReplaceItemFound(_linesProcessed, ii);
                if (_linesProcessed[ii].StartsWith(@"\*"))
                {
                    _linesProcessed[ii] = _linesProcessed[ii].MyReplace(@"\*", "");
                    // Sets the flag on Globals.game_message rather than on this instance.
                    Globals.game_message.reverse_face = true;
                }
            }
            return _linesProcessed;
        }

        /// <summary>
        /// Handles item-found lines in two forms: a leading item code (AR_, IT_, WE_) or English
        /// text ending in "has been found!". On a match it inserts Vocab.item_found above the line
        /// and replaces the line with the item name wrapped in icon codes. This shifts later
        /// indices by one.
        /// </summary>
        private void ReplaceItemFound(List<string> lines, int i)
        {
            if (lines[i].StartsWith("AR_") || lines[i].StartsWith("IT_") || lines[i].StartsWith("WE_"))
            {
                int index = -1;
                char c = 'a';
                // Scans to the first space, or to the end if there is none; for "IT_005 x" index
                // stops at 6, giving code "IT_005".
                while (c != ' ')
                {
                    index++;
                    if (index >= lines[i].Length) break;
                    c = lines[i][index];
                }
                string code = lines[i].Substring(0, index);
                string[] itemEng;
                string[] item;

                string name = "";
                string name2 = "";

                Globals.item_dictionary.TryGetValue(code, out item);
                Globals.item_dictionary_en.TryGetValue(code, out itemEng);

                if (itemEng != null && itemEng.Length > 0)
                {
                    name = itemEng[0].ToLowerInvariant();
                }
                else
                {
                    // Without an English entry, the lowercased code itself becomes the lookup key,
                    // and this normally misses itemNamesEng.
                    name = code.ToLowerInvariant();
                }
                // The localized name is required; without it the line is left unchanged.
                if (item == null || item.Length == 0) return;
                name2 = item[0];

                if (Globals.itemNamesEng.ContainsKey(name) && name.Length > 2)
                {
                    this.position = 4;

                    lines.Insert(i, Vocab.item_found);

                    int icon = Globals.itemNamesEng[name][2];
                    // Replaces the whole line, so any text after the code is dropped; for example
                    // icon 12 and name "Sword" give "\I[12]Sword\I[12]".
                    lines[i + 1] = string.Format(@"\I[{0}]{1}\I[{0}]", icon, name2);

                }
            }
            else if (lines[i].EndsWith("has been found!"))
            {
                // The name is taken as written; only the lookup lowercases it.
                string name = lines[i].Replace(" has been found!", "");

                if (Globals.itemNames.ContainsKey(name.ToLowerInvariant()) && name.Length > 2)
                {
                    this.position = 4;

                    lines.Insert(i, Vocab.item_found);
                    lines[i + 1] = name;
                    lines[i + 1] =
                        lines[i + 1].Insert(lines[i + 1].Length, @"\I[" + Globals.itemNames[name.ToLowerInvariant()][2] + @"]")
                            .Insert(0, @"\I[" + Globals.itemNames[name.ToLowerInvariant()][2] + @"]");
                }
            }
        }

        /// <summary>
        /// Wraps each line to message_width. Whole trailing wrap units are moved off the end until
        /// MeasureLine fits, and the removed text is inserted as a new following line. Since the
        /// loop reads result.Count each pass, the inserted line is wrapped in turn, so overflow
        /// cascades down. The input list is copied, not changed.
        /// </summary>
        public static List<string> Fit_text_to_width(int message_width, List<string> input)
        {

            List<string> result = new List<string>(input);
            bool chinese = false;

            if (Vocab.lang == "cn")
                chinese = true;

            for (int a = 0; a < result.Count; a++)
            {
                MatchCollection matches = word_matcher.Matches(result[a]);
                if (matches.Count > 0)
                {
                    // Walks matches from the last one backwards, one unit per loop.
                    int whichMatch = matches.Count;

                    Match match = matches[whichMatch - 1];

                    string leftOver = "";

                    int currWidth = MeasureLine(result[a]);

                    while (currWidth > message_width)
                    {
                        // if the end of the current line...
                        if (match.Index <= 0)
                        {
                            int cut = (int)((float)((match.Length - 1) * message_width) / currWidth);
                            leftOver = leftOver.Insert(0, result[a].Substring(cut) + " ");
                            result[a] = result[a].Remove(cut);
                            break;
                        }
                        else
                        {
                            leftOver = leftOver.Insert(0, match.Value);
                            // Non-Chinese cuts at Index-1 to drop the space before the removed
                            // word; Chinese has no separator, so it cuts at Index.
                            if (chinese == true)
                                result[a] = result[a].Substring(0, match.Index);
                            else
                                result[a] = result[a].Substring(0, match.Index - 1);
                            if (whichMatch == 1) break;
                            whichMatch -= 1; match = matches[whichMatch - 1];
                        }
                        currWidth = MeasureLine(result[a]);

                    }


                    if (!string.IsNullOrEmpty(leftOver))
                    {
                        // Drops one leading space so the new line does not start indented.
                        if (leftOver[0] == ' ')
                        {
                            result.Insert(a + 1, leftOver.Remove(0, 1));
                        }
                        else
                        {
                            result.Insert(a + 1, leftOver);
                        }
                    }

                    // Goes through the matches still on this line, from the stop point back to the
                    // first. A "{...}" group loses its opening brace and its "}" is removed while
                    // the spaces after it stay, for example "{two words} " becomes "two words ".
                    // Units moved into leftOver keep their braces until their own line is
                    // processed.
                    while (match != null)
                    {
                        // remove ending bracket and whitespace matched in process above
                        if (match.Groups[1].Value.StartsWith("{"))
                        {
                            result[a] = result[a].Replace(match.Groups[1].Value, ending_whitespace_fitter_matched.Replace(match.Groups[1].Value.Substring(1), "$1"));
                        }


                        if (whichMatch == 1)
                        {
                            match = null;
                        }

                        else
                        {
                            whichMatch -= 1; match = matches[whichMatch - 1];
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Measures display width. It walks the string one character at a time, skips each control
        /// character together with its fixed-length payload, and stops at NUL. Only plain
        /// characters are measured with Fonts[0], and each complete icon adds 26.
        /// </summary>
        public static int MeasureLine(string text)
        {
            int extra_width = 0;
            bool processing = false;
            string result = "";

            while (!processing)
            {
                // if the input is empty string, end the loop
                if (text == "")
                    break;

                char c = text[0];
                text = text.Substring(1);

                switch (c)
                {
                    case '\0':
                        processing = true;
                        break;
                    // other codes
                    case (char)0x01: // Color codes
                        // Colour is "\x01" plus two digits, so two payload characters are skipped;
                        // a shorter tail is left in and measured as text.
                        if (text.Length > 1)
                            text = text.Remove(0, 2);
                        break;

                    case (char)0x02: // gold code
                        if (text.Length > 3)
                            text = text.Remove(0, 4);
                        break;

                    case (char)9: // icon
                        // Icon is char 9 plus four digits, for example "\I[7]" becomes "\t0007":
                        // 26 is added and the digits are skipped.
                        if (text.Length > 3)
                        {
                            extra_width += 26;
                            text = text.Remove(0, 4);
                        }
                        break;
                    // symbol
                    case (char)3:
                        break;
                    case (char)4:
                        break;
                    case (char)5:
                        break;
                    case (char)6:
                        break;
                    case (char)7:
                        break;
                    case (char)8:
                        break;


                    default:
                        result += c.ToString();
                        break;
                }

            }

            return extra_width + (int)Globals.Fonts[0].MeasureString(result).X;
        }

        /// <summary>
        /// Converts the remaining escapes to single control characters. \G becomes "\x02" followed
        /// by "0000", and \^ \. \| \! \&gt; \&lt; map to 8, 3, 4, 5, 6 and 7, which MeasureLine
        /// skips.
        /// </summary>
        public static void ContinueParsing(ref String result)
        {
            result = regex_gold.Replace(result, string.Format("\x02{0:0000}", 0));
            result = result.Replace(@"\^", "\x08");
            result = result.MyReplace(@"\.", "\x03");
            result = result.MyReplace(@"\|", "\x04");
            result = result.MyReplace(@"\!", "\x05");
            result = result.MyReplace(@"\>", "\x06");
            result = result.MyReplace(@"\<", "\x07");
            result = regex_nline.Replace(result, "\x00");
        }

        internal static List<string> ReplaceCodes(List<string> lines)
        {
            // The second ReplaceCode argument is the line index; ReplaceCode's body does not read
            // it.
            List<string> result = new List<string>(lines.Count);
            for (int i = 0; i < lines.Count; i++)
                result.Add(ReplaceCode(lines[i], i));
            return result;
        }

        internal static string ReplaceCode(string result)
        {
            return ReplaceCode(result, 1);
        }

        /// <summary>
        /// Replaces, in order: key-binding placeholders, variables, actor names, colours and icons,
        /// then the escapes in ContinueParsing. Colour and icon codes get fixed-width digit
        /// payloads, which MeasureLine depends on.
        /// </summary>
        internal static string ReplaceCode(string result, int lang)
        {
            // 合体を含む固有コードは最初に置換
            if (Command.RUN.keys.Count > 0)
                result = result.Replace(@"[COMMAND.RUN]", Command.RUN.keys[0].ToString());
            if (Command.CTRL.keys.Count > 0)
                result = result.Replace(@"[COMMAND.CTRL]", Command.CTRL.keys[0].ToString());

            // Replace codes such as \V[10003] with the value of the variable
            result = regex_var.Replace(result, (MatchEvaluator)(m =>
            {
                // Strips "\V[" and the trailing "]": for "\V[12]", Remove(0,3) gives "12]" and
                // Remove(6-4,1) gives "12".
                int id = int.Parse(m.Value.Remove(0, 3).Remove(m.Length - 4, 1));

                return Globals.game_variables[id].ToString();
            }));
            // A second pass resolves nested codes: "\V[\V[3]]" with variable 3 = 5 becomes "\V[5]"
            // after the first pass, then the value of variable 5.
            result = regex_var.Replace(result, m =>
            {
                int id = int.Parse(m.Groups[1].Value);

                return Globals.game_variables[id].ToString();
            });

            result = regex_act.Replace(result, m =>
            {
                int id = int.Parse(m.Groups[1].Value);

                if (Globals.game_actors[id] != null)
                {
                    return Globals.game_actors[id].loc_name;
                }

                // Used when the actor slot is null.
                return "NULL";
            });

            result = regex_col.Replace(result, m =>
            {
                int index = int.Parse(m.Groups[1].Value);

                // Pads the index to two digits, for example "\C[3]" becomes "\x01" followed by
                // "03".
                return "\x01" + string.Format("{0:00}", index);
            });

            result = regex_ico.Replace(result, (MatchEvaluator)(m =>
            {
                int index = int.Parse(m.Groups[1].Value);

                // Pads the icon to four digits so MeasureLine can skip exactly four characters.
                return "\x09" + string.Format("{0:0000}", index);
            }));

            ContinueParsing(ref result);

            return result;
        }

        /// <summary>
        /// Maps type 2 to WE, 1 to IT and any other type to AR, with the id padded to three digits,
        /// for example (1, 5) gives "IT_005".
        /// </summary>
        private static string replace_itncode(Match m)
        {
            int type = int.Parse(m.Groups[1].Value);
            int id = int.Parse(m.Groups[2].Value);

            string prefix;
            switch (type)
            {
                case 2:
                    prefix = "WE_{0:000}";
                    break;
                case 1:
                    prefix = "IT_{0:000}";
                    break;
                default:
                    prefix = "AR_{0:000}";
                    break;
            }

            return string.Format(prefix, id);
        }

        private static string replace_itnname(Match m)
        {
            int type = int.Parse(m.Groups[1].Value);
            int id = int.Parse(m.Groups[2].Value);

            RPG.BaseItem item = Globals.data_baseitem(type, id);

            // A missing item renders as "NULL-type-id" instead of throwing.
            if (item == null) return string.Format("NULL-{0}-{1}", type, id);

            return item.loc_name;
        }

        private static string replace_itnname_icon(Match m)
        {
            int type = int.Parse(m.Groups[1].Value);
            int id = int.Parse(m.Groups[2].Value);

            RPG.BaseItem item = Globals.data_baseitem(type, id);

            if (item == null) return string.Format("NULL-{0}-{1}", type, id);
            // Wraps the name in tab-plus-four-digit markers; tab is char 9, which MeasureLine
            // treats as an icon code.
            return string.Format("\t{0:0000}{1}\t{0:0000}", item.icon_index, item.loc_name);
        }

        private static string advanced_icon(Match m)
        {
            int icon = int.Parse(m.Groups[1].Value);
            string text = m.Groups[2].Value;

            // Icon padded to four digits, then the text right-aligned in a 16-character field.
            return "\x10" + string.Format("{0:0000}{1,16}", icon, text);
        }

        private static string replace_code_first_line(Match m)
        {
            // A code at the very start of the string is left as written.
            if (m.Index == 0) return m.Value;
            return replace_code(m);
        }
        private static Regex code_matcher = new Regex(@"(IT|WE|AR|SK)_([0-9]+)(\[(\d)\])?");

        /// <summary>
        /// The type is the prefix position plus one (IT=1, WE=2, AR=3, SK=4). An optional "[n]"
        /// suffix selects the description instead of the name, for example "WE_12[1]" gives weapon
        /// 12's description.
        /// </summary>
        private static string replace_code(Match m)
        {
            int type = Array.IndexOf(new string[] { "IT", "WE", "AR", "SK" }, m.Groups[1].Value) + 1;
            int id = int.Parse(m.Groups[2].Value);
            int desc = 0;
            // Group 4 is empty when there is no "[n]" suffix, so desc stays 0 and the name is
            // returned.
            if (m.Groups.Count > 4)
                if (!string.IsNullOrEmpty(m.Groups[4].Value))
                    desc = int.Parse(m.Groups[4].Value);

            RPG.BaseItem item = Globals.data_baseitem(type, id);

            if (item == null) return string.Format("NULL-{0}-{1}", type, id);

            if (desc == 0)
                return item.loc_name;
            else
                return item.description;
        }
        private static Regex ending_whitespace_fitter_matched = new Regex(@"\}(\ *)");
        /// <summary>
        /// Removes a backslash, the one character after it and an optional "[digits]", for example
        /// "\C[2]Hi" becomes "Hi".
        /// </summary>
        private static string clear_codes(string p)
        {
            return match.Replace(p, (MatchEvaluator)(m =>
            {
                return "";
            }));
        }

        /// <summary>
        /// Lines are counted with NUL-separated segments counting separately and an empty line
        /// counting as one. If the choices would not fit within a limit of 4 lines, it returns
        /// false and adds nothing; for example 2 used lines and 2 choices fit, with choice_start 2,
        /// while 3 choices do not.
        /// </summary>
        public bool setup_choices(string[] choices, int cancel, System.Action<int> choice_proc)
        {
            int used = 0;
            foreach (var item in this.texts)
            {
                if (!string.IsNullOrEmpty(item))
                    used += item.Split('\x00').Length;
                else
                    used++;
            }
            if (used > 4 - choices.Length) return false;
            this.choice_start = used;
            this.choice_max = choices.Length;
            foreach (var item in choices)
                add_choice(item);
            this.choice_cancel_type = cancel;
            // Adds the handler with += so that earlier subscribers stay, and fireChoiceProc clears
            // them all after one call.
            this.choice_proc += choice_proc;
            return true;
        }

        /// <summary>
        /// Applies the same 4-line capacity check as setup_choices without changing any state.
        /// </summary>
        internal bool can_append_choices(int count)
        {
            int used = 0;
            foreach (var item in this.texts)
            {
                used += item.Split('\x00').Length;
            }
            if (used > 4 - count) return false;
            return true;
        }
    }
}
