/*
 * Displays text through Globals.game_message, either at once with ShowMessage or later through a
 * FIFO queue that Update drains. Each queued UserMessage can carry text, a choice list with a
 * callback, or just a callback. Each one waits out its delay and is shown only when the message
 * window is idle and fonts are loaded. ShowMessage falls back to the queue whenever the window
 * stays busy or fonts are missing. TerminateMessage closes whatever is showing and removes queued
 * "..." messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Microsoft.Xna.Framework;
using RPG;
using static RPG.FileTools;

namespace ProjectOne
{
    public static class Messages_Manager
    {

        public static int messageQueueSize => messageQueue.Count;

        /// <summary>
        /// Replaced with a new Queue instance by Update and TerminateMessage, so a reference to the
        /// old queue held elsewhere won't see later entries.
        /// </summary>
        private static Queue<UserMessage> messageQueue = new Queue<UserMessage>();

        public class UserMessage
        {
            public List<string> text;
            public int pause_seconds;
            public CloseMode closeMode;
            public string[] choices;
            public Action<int> proc;
            /// <summary>
            /// delay counts Update calls while the window is idle; the message is dequeued once it
            /// drops to 0 or below.
            /// </summary>
            public int delay, position, cancel_def_choice;
        }
        public enum CloseMode{
            AutoClose, // no dismiss needed
            UserClose, // needs ok
            CodeClose, // needs an action to close
        }

        /// <summary>
        /// Shows a message on the message queue, regardless of whether a message is being displayed at the moment.
        /// Possible use cases are displaying S.O.S! messages. Closes any existing messages!
        /// </summary>
        public static void ShowMessage(string text)
        {
            ShowMessage(text, 1, CloseMode.AutoClose);
        }
        /// <summary>
        /// Shows a message on the message queue, regardless of whether a message is being displayed at the moment.
        /// Possible use cases are displaying S.O.S! messages. Closes any existing messages!
        /// </summary>
        public static void ShowMessage(string text, int pause_seconds, CloseMode closeMode)
        {
            var lis = new List<string>(); lis.Add(text);
            ShowMessage(lis, pause_seconds, closeMode, 4);
        }
        /// <summary>
        /// Closes the current message, then waits up to about a second (polls of 100 ms, giving up
        /// after the 11th) for game_message to stop being busy. If it is still busy, or no font is
        /// loaded, the text is queued with position kept and delay 0. Otherwise the text is shown
        /// right away.
        /// </summary>
        public static void ShowMessage(List<string> text, int pause_seconds, CloseMode closeMode, int position)
        {
            TerminateMessage();
            if (Globals.game_message == null)
                Globals.game_message = new Game_Message();
            Int32 W = 0, MaxQueueTime = 10, dt = 100;
            var Ready = true;
            while (Globals.game_message.busy)
            {
                Common.TaskSupport.Sleep(dt);
                W++;
                if (W > MaxQueueTime)
                {
                    Ready = false;
                    break;
                }
            }
            if (Globals.Fonts?.ElementAtOrDefault(0) == null) // this happens if we attempt to draw a message during loading.
                Ready = false;
            if (!Ready)
                EnqueueMessage(text, pause_seconds, closeMode, null, null, position, 0);
            else
            {
                Globals.Input.clear();
                Globals.game_message.Clear();
                Globals.game_message.visible = true;
                Globals.game_message.position = position;
                // Control markers are appended to the last line of the caller's own list. For
                // example, ["Hi"] with pause 1 and CodeClose becomes "Hi\|\!\^". UserClose with
                // pause 0 adds nothing.
                for (int i = 0; i < pause_seconds; i++)
                    text[text.Count - 1] += @"\|";
                if (closeMode == CloseMode.CodeClose)
                    text[text.Count - 1] += @"\!";
                if (closeMode != CloseMode.UserClose)
                    text[text.Count - 1] += @"\^";
                // Message now under control: add texts
                var texts = text;

                // For position 4, existing \0-separated segments are split out and re-wrapped to a
                // width of 544 by Fit_text_to_width.
                if (position == 4) // if it takes the whole screen: add automatic breaks.
                {
                    texts = texts.SelectMany(X => X.Split(new[] { '\0' })).ToList();
                    texts = Game_Message.Fit_text_to_width(544, texts);
                }
                // Lines are joined with \0, any \n becomes another \0 break and \r is dropped.
                // add_texts is told whether the message is CodeClose.
                var text_JOIN = String.Join("\0", texts).Replace("\n", "\0").Replace("\r", ""); // don't permit newlines in messages. they are bad.
                Globals.game_message.add_texts(text_JOIN, closeMode == CloseMode.CodeClose);
            }
        }

        public static UserMessage EnqueueMessage(string text)
        {
            return EnqueueMessage(text, 1, CloseMode.AutoClose);
        }
        public static UserMessage EnqueueMessage(string text, int pause_seconds, CloseMode closeMode)
        {
            var lis = new List<string>(); lis.Add(text);
            return EnqueueMessage(lis, pause_seconds, closeMode, null, null);
        }
        public static UserMessage EnqueueMessage(List<string> tex, int pause, CloseMode mode)
        {
            return EnqueueMessage(tex, pause, mode, null, null, 4, 0);
        }

        public static UserMessage EnqueueMessage(List<string> tex, int pause, CloseMode mode, string[] choices, Action<int> procs)
        {
            return EnqueueMessage(tex, pause, mode, choices, procs, 4, 0);
        }
        /// <summary>
        /// The queued entry always gets pause_seconds 0, CloseMode.UserClose and delay 3. With the
        /// default delay, the message is dequeued on the third idle Update (3 goes to 2, then 1,
        /// then 0).
        /// </summary>
        public static UserMessage EnqueueMessage(List<string> tex, int pause, CloseMode mode, string[] choices, Action<int> procs, int position, int cancel_def_choice)
        {
            var mess = new UserMessage() { text = tex, pause_seconds = 0, closeMode = CloseMode.UserClose, choices = choices, proc = procs, delay = 3, position = position, cancel_def_choice = cancel_def_choice };
            messageQueue.Enqueue(mess);
            return mess;
        }
        /// <summary>
        /// Queues a callback-only entry. Update calls it with 0 once delay runs out, without
        /// showing any text.
        /// </summary>
        public static UserMessage EnqueueMessage(Action<int> procs, int delay)
        {
            var mess = new UserMessage() { proc = procs, delay = delay };
            messageQueue.Enqueue(mess);
            return mess;
        }

        /// <summary>
        /// Called every frame. It decrements the head's delay only while game_message exists and
        /// isn't busy. It shows text, attaches choices or calls the callback once the delay reaches
        /// 0 and a font is loaded.
        /// </summary>
        public static void Update()
        {
            if (Globals.game_message == null) return;
            if (Globals.game_message.busy) return;
            if (messageQueue.Count == 0) return;
            {
                messageQueue.Peek().delay--;
                if (messageQueue.Peek().delay > 0) return;
            }
            if (Globals.Fonts?.ElementAtOrDefault(0) == null) // this happens if we attempt to draw a message during loading.
            {
                return;
            }
            {
                var mess = messageQueue.Dequeue();

                if (mess.text != null)
                    if (mess.text.Count != 0)
                        ShowMessage(mess.text, mess.pause_seconds, mess.closeMode, mess.position);

                // If the window can't take this many choices now, a text-less copy carrying the
                // same choices and callback, with delay 3, is put at the front and the rest of the
                // queue follows. The choices are then retried after three more idle updates.
                if (mess.choices != null)
                {
                    if (Globals.game_message.can_append_choices(mess.choices.Length))
                        Globals.game_message.setup_choices(mess.choices, mess.cancel_def_choice, mess.proc);
                    else
                    {
                        var q = messageQueue;
                        messageQueue = new Queue<UserMessage>();
                        messageQueue.Enqueue(new UserMessage() { text = new List<string>(), pause_seconds = 0, closeMode = CloseMode.UserClose, choices = mess.choices, proc = mess.proc, delay = 3, position = mess.position });
                        while (q.Count > 0)
                            messageQueue.Enqueue(q.Dequeue());
                    }
                }

                // A message without choices calls its callback with 0 right after any text is
                // shown.
                if (mess.choices == null && mess.proc != null)
                    mess.proc(0);
            }
        }

        /// <summary>
        /// If the window is busy but absent or hidden, waits 64 ms first. It then ends the message
        /// through message_window, or clears game_message when no window exists.
        /// </summary>
        public static void TerminateMessage()
        {
            if (Globals.game_message == null) return;
            if (Globals.game_message.busy)
            {
                if (Globals.message_window == null || !Globals.message_window.visible)
                    TaskSupport.Sleep(64);
            }
            if (Globals.message_window != null)
            {
                Globals.message_window.finish_message();
                Globals.message_window.terminate_message();
            }
            else
                Globals.game_message.Clear();


            if (messageQueue != null && messageQueue.Count > 0)
            {
                var q = messageQueue.ToList();
                // Queued messages whose first line is exactly "..." are dropped; the order of the
                // others is kept.
                q.RemoveAll(x => x?.text != null && x.text.Count > 0 && x.text[0] == "...");
                messageQueue = new Queue<UserMessage>(q);
            }
        }

        public static bool AddMessageChoices(string[] choices, Action<int> procs, int cancel_def_choice)
        {
            return Globals.game_message.setup_choices(choices, cancel_def_choice, procs);
        }

        internal static void ShowErrorMessage(string error)
        {
            ShowMessage(error, 0, CloseMode.UserClose);
        }
    }
}
