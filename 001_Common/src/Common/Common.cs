/*
 * Shared runtime helpers: clocks that Time refreshes only every twentieth Update call, a
 * dictionary of string lines loaded from indented text or a count-prefixed binary form, and fault
 * reporting for tasks. A faulted task wrapped with HandleExceptions reaches
 * UncaughtTaskExceptionHandler. TaskSupport.initialize fills that handler with a default that logs
 * and shows a toast once Activity is set. Call initialize before faults occur; until a handler is
 * set, faults are marked handled and nothing is reported.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime;
using System.IO;


namespace Common {
	public static class Time {
		static Clock _systemClock = new Clock(0);
		static Clock _networkClock = new Clock(0);

		/// <summary>
		/// Counts calls since the last refresh; with refresh_frames at 20, the clocks refresh on
		/// the 20th, 40th and later calls.
		/// </summary>
		static int frames = 0;
		static int refresh_frames = 20;

		public static Clock systemClock {
			get { return _systemClock; }
		}

		public static void Update() {
			frames++;
			if(frames < refresh_frames) return;

			_systemClock.Update();
			_networkClock.Update();
			frames = 0;
		}

		/// <summary>
		/// Local time now, in DateTime ticks; the system clock is refreshed first so a save is
		/// stamped with the current time.
		/// </summary>
		public static long getSystemTicks() {
			_systemClock.Update();
			return _systemClock.Now.Ticks;
		}

		public static string getDateString(long ticks) {
			return new DateTime(ticks).ToShortDateString();
		}

		public static string getTimeString(long ticks) {
			return new DateTime(ticks).ToShortTimeString();
		}

	}


	public class Clock {
		internal double CompensationSeconds;

		public DateTimeOffset Now;

		public Clock(double compensation) {
			CompensationSeconds = compensation;
		}
		public void Update() {
			if(CompensationSeconds == 0) Now = DateTimeOffset.Now;
			// Now is shifted back by the compensation, so with 2.5 seconds a wall time of 12:00:10
			// reads as 12:00:07.5.
			Now = DateTimeOffset.Now - TimeSpan.FromSeconds(CompensationSeconds);
		}
	}		


    //This class provides a replacement for LocalFile, where we use a dictionary+text values instead
 	public class LocalDictionary : Dictionary<string,string[]>, IBinarizable {
        public LocalDictionary() {
        }

        public LocalDictionary(BinaryReader br) {
            binary_read(br);
        }

        /// <summary>
        /// An unindented line is a key with its spaces removed, and the tab-indented lines after it
        /// are its values, so "Main Menu", "\tStart", "\t Quit" gives "MainMenu" -&gt; ["Start",
        /// "Quit"]. Blank lines are skipped, values before the first key are dropped, and a
        /// repeated key keeps its last group.
        /// </summary>
        public LocalDictionary(TextReader tr) {
            string line = tr.ReadLine();
            String key = "";
            List<string> values = new List<string>();
            while (line != null) {
                if (!String.IsNullOrEmpty(line)) {
                    // An eight-space indent gets a tab in front of the leftover spaces, which the
                    // TrimStart below removes, so the line is read as a value.
                    if (line.StartsWith("        ")) { //8 spaces, rather than a tab.
                        line.Remove(0, 8);
                        line = "\t" + line;
                    }
                    if (line[0] == '\t') {
                        line = line.Remove(0, 1).TrimStart(' '); // Remove \t and space. 
                        values.Add(line);
                    }
                    else {
                        // A new key closes the previous group, and the empty-key check stores
                        // nothing for lines seen before the first key.
                        if (key != "") base[key] = values.ToArray();
                        key = line.Replace(" ", "");
                        values.Clear();
                    }
                }
                line = tr.ReadLine();
            }
            // The last group has no key line after it, so it is stored here.
            if (key != "") base[key] = values.ToArray();
        }

        /// <summary>
        /// Layout is an Int32 key count, then for each key its length-prefixed string, an Int32
        /// value count and each value; binary_read expects this order.
        /// </summary>
        public void binary_write(BinaryWriter bw) {
            int keys_count = base.Keys.Count;
            bw.Write(keys_count);
            foreach (var key in base.Keys) {
                bw.Write(key);
                String[] lines = base[key];
                bw.Write(lines.Length);
                for (int i = 0; i < lines.Length; i++) bw.Write(lines[i]);
            }
        }

        /// <summary>
        /// Adds to any entries already present and overwrites a key that is read again.
        /// </summary>
        public void binary_read(BinaryReader br) {
            int keys_count = br.ReadInt32();
            for (int key = 0; key < keys_count; key++) {
                String key2 = br.ReadString();
                String[] lines = new String[br.ReadInt32()];
                for(int line=0;line<lines.Length;line++) lines[line] = br.ReadString();
                base[key2] = lines;
            }
        }
    
    }

	public static class ExceptionSupport {
		public static Action<object> UncaughtTaskExceptionHandler;
		/// <summary>
		/// The activity that shows exceptions to the player.
		/// </summary>
		public static Android.App.Activity Activity;

		/// <summary>
		/// Logs the exception and, once an activity is set, tells the player with a toast.
		/// </summary>
		public static void ShowException(Exception e) {
			MyDebug.WriteLine(e);
			if (Activity != null)
				Android.Widget.Toast.MakeText(Activity, e.GetType().Name + ": " + e.Message, Android.Widget.ToastLength.Long).Show();
		}

		public static void ReportAndExit(Task task)
	    {
	        // Handle calls the lambda once per inner exception; returning true marks each one
	        // handled so nothing is rethrown.
	        task.Exception.Handle(e =>
	        {
	            if (UncaughtTaskExceptionHandler != null) {
					try {
						UncaughtTaskExceptionHandler(e);
					} catch (Exception internalException) {
						// If the handler throws, it is called again with both exceptions together,
						// and a throw from that call escapes Handle.
						UncaughtTaskExceptionHandler(new AggregateException(new[]{e,internalException}));
					}
				}
	            
	            return true;
	        });
		}
		public static Task HandleExceptions(this Task task) {
			// The continuation runs only on a fault and otherwise ends cancelled; it runs on the
			// thread that completes the task.
			return task.ContinueWith(ReportAndExit, TaskContinuationOptions.OnlyOnFaulted|TaskContinuationOptions.ExecuteSynchronously);
		}
	}

	public static class TaskSupport {
		/// <summary>
		/// Faulted tasks passed to HandleExceptions are shown rather than dropped, unless a handler
		/// is already set.
		/// </summary>
		public static void initialize() {
			// Values that are not exceptions are wrapped in a new Exception holding their string
			// form.
			if (ExceptionSupport.UncaughtTaskExceptionHandler == null)
				ExceptionSupport.UncaughtTaskExceptionHandler = e => ExceptionSupport.ShowException(e as Exception ?? new Exception(Convert.ToString(e)));
		}

		public static void Sleep(int millisecond) {
			System.Threading.Thread.Sleep(millisecond);
		}
	}
}
