/*
 * Builds an options scene out of a series of menus that all reuse one command window: the start
 * menu, cloud save transfer, local backups, performance and input settings, key and button
 * remapping, and developer crash tests. Each menu method disposes the current window, collects
 * matching lists of labels and actions, passes them to compile_command_window, and sets
 * back_action to the parent menu, which returnScene runs. A modal info window shows messages, and
 * its one-shot close callback usually rebuilds the save management menu. Cloud transfers first
 * check the login, with login_completed holding the transfer to run afterwards. A background task
 * then zips and uploads, or downloads and extracts, the local cloud.zip, updating the info
 * window's text as it goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RPG;
using static RPG.FileTools;
using System.Threading;
using System.Threading.Tasks;
using Common;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Java.Lang;
using String = System.String;
using Exception = System.Exception;
using System.IO;

namespace ProjectOne
{
  /// <summary>
  /// Only one command window exists at a time. Moving between menus always goes through
  /// dispose_command_window and compile_command_window, and back_action is reassigned to the parent
  /// menu each time.
  /// </summary>
  class Scene_Extra : Scene_StartupBase
  {
    /// <summary>
    /// back_action is what the back input runs through returnScene. login_completed is the transfer
    /// to run once a login is confirmed. info_window_closed runs once, when the info window is
    /// closed by input.
    /// </summary>
    event Action
      back_action,
      login_completed,
      info_window_closed;
    /// <summary>
    /// When false, ACCEPT and BACK do not close the info window. set_info_window sets it from its
    /// argument, so a transfer keeps it false until the final message.
    /// </summary>
    bool can_close_info = true;

    /// <summary>
    /// While this window is visible, Update skips the return-scene handling, so BACK closes the
    /// message instead of leaving the menu.
    /// </summary>
    Window_Help info_window;
    Window_Action command_window;

    /// <summary>
    /// These are working copies of the key and button bindings that the remap menus edit. Null
    /// means the next opening copies them again from Preferences, and the back actions null them to
    /// discard unsaved edits.
    /// </summary>
    Dictionary<String, Keys> temp_commands = null;
    Dictionary<String, Buttons> temp_buttons = null;

    /// <summary>
    /// last_backup_size appears in the clear-backups label. When last_backup_id is below zero, the
    /// recover and clear entries are disabled. Both are written by tasks started in the constructor
    /// and again after each transfer.
    /// </summary>
    long last_backup_size;
    int last_backup_id;

    public override Screen_Type screen_type
    {
      get { return Screen_Type.FullResolution; }
    }

    public override Scene_Type scene_type
    {
      get { return Scene_Type.Menu; }
    }

    /// <summary>
    /// The backup figures are only requested here and are not awaited, so the start menu is built
    /// at once.
    /// </summary>
    public Scene_Extra() : base()
    {
      refresh_data_variablse();
      start();
    }

    /// <summary>
    /// compile_command_window sets the index to 0, so the cursor is moved to the second entry only
    /// after the window has been built.
    /// </summary>
    public override void start()
    {
      create_start_command_window();
      command_window.index = 1;
      post_start();
    }

    public override void draw()
    {
      base.draw();
    }
    public override void post_start()
    {
      command_window.open();
    }

    public override void pre_terminate()
    {
      command_window.close();
    }

    public override void terminate()
    {
      command_window.Dispose();
      base.terminate();
    }

    protected override void returnScene()
    {
      back_action();
    }

    /// <summary>
    /// The order matters. The info window is handled first, and if input closes it the method
    /// returns, so the same click does not also reach the command window or trigger the back
    /// action. The command window only takes input while no message window is visible.
    /// </summary>
    public override void Update()
    {
      base.Update();
      // if the info window is active then we don't want to do anything else
      if (info_window != null)
      {
        info_window.center();
        info_window.Update();
        if (info_window.visible && can_close_info)
        {
          if(Globals.Input.click(Command.ACCEPT) || Globals.Input.click(Command.BACK))
          {
            close_info_window();
            return;
          }
        }
      }
      if (command_window.visible)
      {
        if (message_window == null || !message_window.visible)
        {
          command_window.Update();
        }
      }
      if (info_window == null || !info_window.visible)
      {
	update_return_scene();
      }
    }

    /// <summary>
    /// The window is disposed and the field is nulled, so Update stops centring and updating it on
    /// the next frame.
    /// </summary>
    void close_info_window()
    {
      info_window.visible = false;
      info_window.Dispose();
      info_window = null;
      // The close callback is cleared before it runs, so a later close cannot repeat it and a
      // window the callback opens keeps its own callback.
      var closed = info_window_closed;
      info_window_closed = null;
      if (closed != null) closed();
    }

    /// <summary>
    /// Both values are read on separate tasks that are started and not awaited. Each one writes its
    /// field directly when it finishes.
    /// </summary>
    void refresh_data_variablse()
    {
      Task get_size = new Task(() => { last_backup_size = LoadSaveUtilities.get_backup_size(); });
      get_size.Start();
      Task get_last_backup = new Task(() => { last_backup_id = LoadSaveUtilities.get_last_backup_id(); });
      get_last_backup.Start();
    }

    void command_logout()
    {
      SkydriveConstants.client.Logout();
    }

    public void command_create_account()
    {
      ApplicationUtilities.open_http("https://signup.live.com/");
    }

    /// <summary>
    /// Shows a waiting message whose close callback returns to save management. It subscribes to
    /// the completion event and starts the login, passing login_timed_out as the callback for a
    /// timeout.
    /// </summary>
    public void command_login()
    {
      create_info_window(Vocab.logging_in, create_save_management_window);
      info_window.visible = true;
      command_window.visible = false;
      SkydriveConstants.client.LoginCompleted += client_LoginCompleted;
      SkydriveConstants.client.Login(login_timed_out);
    }

    /// <summary>
    /// Clears the pending transfer, so nothing runs after the timeout. It also replaces the client
    /// with a new one, so the next attempt starts fresh.
    /// </summary>
    public void login_timed_out(object o)
    {
      create_info_window(Vocab.login_timeout, create_save_management_window);
      info_window.visible = true;
      command_window.visible = false;
      login_completed = null;
      SkydriveConstants.client = new SkydriveClient();
    }

    /// <summary>
    /// The login counts as failed if the result carries an error or the client still reports no
    /// login. In that case a closable message is shown and the pending transfer is dropped. On
    /// success the credentials are stored, the waiting message is hidden, and the transfer set by
    /// command_import or command_export runs.
    /// </summary>
    void client_LoginCompleted(object sender, LoginCompletedResult e)
    {
      if ((e != null && e.Error != null) || !SkydriveConstants.isLoggedIn)
      {
        create_info_window(Vocab.unable_to_connect_to_account, create_save_management_window);
        if (info_window == null) throw new NullReferenceException("info_window");
        info_window.visible = true;
        login_completed = null;
        return;
      }

      SkydriveConstants.SaveCredentials();
      if (info_window != null) info_window.visible = false;
      if (login_completed != null) login_completed();
    }

    /// <summary>
    /// Has three steps: use an existing session, then try the stored credentials, then show the
    /// login menu. login_completed must already be set by the caller.
    /// </summary>
    void check_login_and_continue()
    {
      if (SkydriveConstants.isLoggedIn)
      {
        login_completed();
      }
      else
      {
        SkydriveConstants.LoadCredentials();
        if (SkydriveConstants.isLoggedIn)
        {
          login_completed();
        }
        else
        {
          create_login_window();
        }
      }
    }

    /// <summary>
    /// A new client is created before the menu is shown, so command_login always subscribes to and
    /// starts a fresh client. The format argument is the service name shown in both labels.
    /// </summary>
    void create_login_window()
    {
      dispose_command_window();
      SkydriveConstants.client = new SkydriveClient();

      List<String> new_commands = new List<string>();
      List<Action> new_actions = new List<Action>();

      new_commands.Add(String.Format(Vocab.login_to_, "Onedrive"));
      new_actions.Add(command_login);
      new_commands.Add(String.Format(Vocab.create_cloud_account, "Onedrive"));
      new_actions.Add(command_create_account);

      compile_command_window(new_commands, new_actions);

      back_action = create_save_management_window;
    }

    /// <summary>
    /// The first entry is the warning text itself. Selecting it only plays the buzzer, so it acts
    /// as a heading. Yes continues to the login check, which runs the download that command_import
    /// queued.
    /// </summary>
    void create_confirm_window()
    {
      dispose_command_window();

      List<String> new_commands = new List<string>();
      List<Action> new_actions = new List<Action>();

      new_commands.Add(Vocab.download_saves_warning);
      new_actions.Add(() => Globals.Sound.play_buzzer());
      new_commands.Add(Vocab.Yes);
      new_actions.Add(check_login_and_continue);
      new_commands.Add(Vocab.No);
      new_actions.Add(create_save_management_window);

      compile_command_window(new_commands, new_actions);

      back_action = create_save_management_window;
    }

    /// <summary>
    /// Clearing login_completed here means a flow abandoned through any return to this menu cannot
    /// start a transfer later. Holding CTRL forces a logout and wipes the stored credentials before
    /// the menu is built.
    /// </summary>
    public void create_save_management_window()
    {
      login_completed = null;
      dispose_command_window();
      if (Globals.Input.hold(Command.CTRL))
      {
        if (SkydriveConstants.isLoggedIn) SkydriveConstants.client.Logout();
        SkydriveConstants.clear_saved_credentials();
      }

      // Without a session, the old client is disposed and replaced, so the next login starts on a
      // clean object. With a session, the existing client is only cleared.
      if (!SkydriveConstants.isLoggedIn)
      {
        back_action = null;
        info_window_closed = null;
        if (SkydriveConstants.client != null) SkydriveConstants.client.Dispose();
        SkydriveConstants.client = new SkydriveClient();
      }
      else
      {
        SkydriveConstants.client.Clear();
      }

      List<String> new_commands = new List<string>();
      List<Action> new_actions = new List<Action>();

      // The entry order fixes the indices used below: 0 is cloud upload, 1 is download to device,
      // 2 is create backup, 3 is recover, 4 is clear backups and 5 is copy files. A developer
      // entry can follow at 6.
      new_commands.Add(Vocab.save_to_cloud);
      new_actions.Add(command_export);
      new_commands.Add(Vocab.save_to_device);
      new_actions.Add(command_import);
      new_commands.Add(Vocab.create_backup);
      new_actions.Add(() => {
        dispose_command_window();
        LoadSaveUtilities.backup_saves_extra();
        create_info_window(Vocab.backup_success, create_save_management_window);
      });
      new_commands.Add(Vocab.recover_backup);
      new_actions.Add(create_backup_window);
      // The label is formatted with the size value read when the menu is built, so it only changes
      // after the menu is rebuilt.
      new_commands.Add(string.Format(Vocab.clear_backups, last_backup_size));
      new_actions.Add(() => {
        dispose_command_window();
        LoadSaveUtilities.delete_backups();
        create_info_window(Vocab.delete_backups_success, create_save_management_window);
      });
	  new_commands.Add(Vocab.copy_files_to_internal_folder);
	  new_actions.Add(() => {LoadSaveUtilities.Start_Copy_Files_From_External_Folder();});

      // The developer entry deletes everything in the personal folder, rereads the backup size on
      // this thread, and rebuilds the menu so the label shows the new size.
      if (Constants.developer_mode_enabled)
      {
        // Cleaning up storage.
        new_commands.Add("[D] Clean up Storage");
        new_actions.Add(() => {
          FileManager fileManager = new FileManager_StorageFolder(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), false);
          fileManager.DeleteAll();
          last_backup_size = LoadSaveUtilities.get_backup_size();
          create_save_management_window();
        });
      }

      compile_command_window(new_commands, new_actions);
      // Both cloud entries start disabled and are enabled only when the online check below reports
      // success. This must run after compile_command_window, because that method resets every
      // choice to enabled.
      command_window.enabledChoices[0] = false;
      command_window.enabledChoices[1] = false;
      // For example, with last_backup_id at -1, recover and clear are greyed out, while create
      // backup stays enabled.
      if (last_backup_id < 0)
      {
        command_window.enabledChoices[3] = false;
        command_window.enabledChoices[4] = false;
      }

      back_action = create_start_command_window;
      // The check reports back later through ping_success or ping_fail, after this method has
      // returned.
      ApplicationUtilities.checkOnlineStatusAsync(ping_success, ping_fail);
    }

    /// <summary>
    /// Lists the zip files whose names match backup_reg with a numeric first group. Files that fail
    /// the match or the number parse are skipped. The rest are sorted newest first by last write
    /// time.
    /// </summary>
    void create_backup_window()
    {
      dispose_command_window();

      List<String> new_commands = new List<string>();
      List<Action> new_actions = new List<Action>();

      string[] files = Saves.GetFiles(".", "*.zip");
      List<Tuple<DateTimeOffset, int>> backup_info = new List<Tuple<DateTimeOffset, int>>(files.Length);

      foreach (string relative_file in files)
      {
        Match result = LoadSaveUtilities.backup_reg.Match(relative_file);
        int backup_copy = -1;
        if (result.Success && Int32.TryParse(result.Groups[1].Value, out backup_copy))
        {
          backup_info.Add(new Tuple<DateTimeOffset, int>(Saves.GetLastWriteTime(relative_file), backup_copy));
        }
      }
      // Comparing b with a rather than a with b gives descending order, so the most recent backup
      // is placed at the top.
      backup_info.Sort((Tuple<DateTimeOffset, int> a, Tuple<DateTimeOffset, int> b) => { return b.Item1.CompareTo(a.Item1); });

      // Each entry is labelled with the file's timestamp. Its action restores the backup id parsed
      // from that file's name. A foreach variable is fresh on each iteration, so every closure
      // keeps its own backup.
      foreach (var kvp in backup_info)
      {
        new_actions.Add(() =>
          {
            dispose_command_window();
            restore_backup(kvp.Item2);
            
            create_info_window(Vocab.recover_backup_success, create_save_management_window);
          });

        new_commands.Add(kvp.Item1.ToString());
      }

      back_action = create_save_management_window;
      compile_command_window(new_commands, new_actions);
    }

    /// <summary>
    /// Enables entries 0 and 1, the cloud upload and download. The null check covers a reply that
    /// arrives when no command window exists.
    /// </summary>
    public void ping_success()
    {
      if (command_window != null)
      {
        command_window.enabledChoices[0] = true;
        command_window.enabledChoices[1] = true;
      }
    }

    /// <summary>
    /// Hides the menu behind a closable message. Closing the message shows and reactivates the same
    /// window without rebuilding it, so the cloud entries stay disabled.
    /// </summary>
    public void ping_fail()
    {
      command_window.visible = false;
      create_info_window(Vocab.skydrive_not_reachable,
        () =>
        {
          command_window.visible = true;
          command_window.active = true;
        });
    }


    #region Debug Exceptions

    /// <summary>
    /// A due time of 2 ms with a period of 0 makes the timer fire once, on a thread-pool thread
    /// rather than the UI thread.
    /// </summary>
    void throwJavaTimerException()
     {
       new System.Threading.Timer((object state) => throwJavaException("TimerException"), null, 2, 0);
     }

    /// <summary>
    /// The loop runs ten times at 1000 ms each, so the throw happens about ten seconds later inside
    /// the task, which captures the exception.
    /// </summary>
    void throwJavaTaskException()
      {
        Task.Factory.StartNew(() => {
          for (int ii = 1; ii < 11; ++ii)
            {
              System.Threading.Thread.Sleep(1000);
            }
          throwJavaException("TaskException");			  
		});
      }

	/// <summary>
	/// The same delayed throw as the plain task test, but the task is passed to
	/// ExceptionSupport.HandleExceptions so that it handles the failure.
	/// </summary>
	void throwJavaContinuatedTaskException()
	  {
        ExceptionSupport.HandleExceptions(Task.Factory.StartNew(() => {
          for (int ii = 1; ii < 11; ++ii)
            {
              System.Threading.Thread.Sleep(1000);
            }
          throwJavaException("ContinuatedTaskException");
        }));
      }
	
	/// <summary>
	/// The log is flushed before the throw, so entries written before the crash are not lost. The
	/// message records the result of the UI-thread check.
	/// </summary>
	void throwJavaException(string name)
	  {
 
        Globals.Log.PreCrashFlush();
         throw new Java.Lang.RuntimeException(name + " Java Test : isUIT=" +
		   Microsoft.Xna.Framework.Threading.IsOnUIThread());
      }




    /// <summary>
    /// A one-shot timer, as in the Java variant, which throws a managed exception from a
    /// thread-pool thread instead.
    /// </summary>
    void throwTimerException()
    {
      new System.Threading.Timer((object state) => throwUiThreadException("TimerException"), null, 2, 0);
    }

    /// <summary>
    /// Waits ten one-second TaskSupport.Sleep calls and then throws inside the task.
    /// </summary>
    void throwTaskException()
    {
      Task.Factory.StartNew(() => {
        for (int ii = 1; ii < 11; ++ii)
        {
          TaskSupport.Sleep(1000);
        }
        throwUiThreadException("TaskException");
      });
    }

    /// <summary>
    /// The same delayed throw as throwTaskException, with the task passed to
    /// ExceptionSupport.HandleExceptions.
    /// </summary>
    void throwTaskContinuatedException()
    {
      ExceptionSupport.HandleExceptions(Task.Factory.StartNew(() => {
        for (int ii = 1; ii < 11; ++ii)
        {
          TaskSupport.Sleep(1000);
        }
        throwUiThreadException("ContinuatedTaskException");
      }));
    }

    /// <summary>
    /// Globals.Log is checked before flushing so this can run before logging is set up. The message
    /// appends the result of Game1.isNotUiThread.
    /// </summary>
    void throwUiThreadException(string name)
    {
      if (Globals.Log != null)
      {
        Globals.Log.PreCrashFlush();
      }
      throw new System.Exception(name + " Test : isUIT=" +
	    Game1.isNotUiThread());
    }
    #endregion Debug Exceptions

    /// <summary>
    /// Music is stopped first so the sound-effect entries can be heard on their own. There are
    /// eight exception tests, then one entry per file in the sound-effect content folder.
    /// </summary>
    public void create_debugging_window()
    {
      Globals.Sound.stop_BGM();
      Globals.Sound.stop_BGS();
      dispose_command_window();

      List<String> new_commands = new List<string>();
      List<Action> new_actions = new List<Action>();

      new_commands.Add("UIThread c# exception");
      new_actions.Add(() => throwUiThreadException("Direct"));
      new_commands.Add("Timer c# exception");
      new_actions.Add(throwTimerException);
      new_commands.Add("Task Unhandled c# exception");
      new_actions.Add(throwTaskException);

      new_commands.Add("Task Continuated c# exception");
      new_actions.Add(throwTaskContinuatedException);

      new_commands.Add("UIThread Java exception");
      new_actions.Add(() => throwJavaException("Direct"));
      new_commands.Add("Timer Java exception");
      new_actions.Add(throwJavaTimerException);
      new_commands.Add("Task Unhandled Java exception");
      new_actions.Add(throwJavaTaskException);

      new_commands.Add("Task Continuated Java exception");
      new_actions.Add(throwJavaContinuatedTaskException);




      // The file's name without its extension becomes the asset name under Audio/SE. The foreach
      // variable is captured fresh on each iteration, so each entry plays its own file.
      foreach (string filename in Directory.GetFiles("./Content/Audio/SE"))
      {
        new_commands.Add("Play SE/" + Path.GetFileNameWithoutExtension(filename));
        new_actions.Add(() =>
          Globals.Sound.play_SE("Audio/SE/" + Path.GetFileNameWithoutExtension(filename), 100, 100));
      }

      compile_command_window(new_commands, new_actions);

      // This is set after compile_command_window, because that method creates a new window object.
      command_window.suppress_sound = true;

      back_action = create_start_command_window;
    }

    /// <summary>
    /// Each entry flips one Constants flag, rewrites its own label at a fixed index, and saves. The
    /// indices 0 to 3 must match the order in which the entries are added.
    /// </summary>
    public void create_performance_settings_window()
    {
      dispose_command_window();

      List<String> new_commands = new List<string>();
      List<Action> new_actions = new List<Action>();

      new_commands.Add("Low mem mode " + (Constants.IsLowMemory ? Vocab.Yes : Vocab.No));
      new_actions.Add(() => {
        Constants.IsLowMemory = !Constants.IsLowMemory;
        command_window.commands[0] = "Low mem mode " + (Constants.IsLowMemory ? Vocab.Yes : Vocab.No);
        Constants.Save();
      });
      new_commands.Add("Buffered scaling " + (Constants.FrameBufferScaling ? Vocab.Yes : Vocab.No));
      // After saving, Globals.Initialize(true) runs so the changed scaling setting is applied at
      // once.
      new_actions.Add(() => {
        Constants.FrameBufferScaling = !Constants.FrameBufferScaling;
        command_window.commands[1] = "Buffered scaling " + (Constants.FrameBufferScaling ? Vocab.Yes : Vocab.No);
        Constants.Save();
        Globals.Initialize(true);
      });

      new_commands.Add("Menu Background " + (Constants.MenuBack ? Vocab.Yes : Vocab.No));
      // Turning the menu background off disposes the stored screen texture and nulls it.
      new_actions.Add(() => {
        Constants.MenuBack = !Constants.MenuBack;
        command_window.commands[2] = "Menu Background " + (Constants.MenuBack ? Vocab.Yes : Vocab.No);
        if (Constants.MenuBack == false)
        {
          MC.Dispose(Globals.screenTex);
          Globals.screenTex = null;
        }
        Constants.Save();
      });

      new_commands.Add("Lighting " + (Constants.Lighting ? Vocab.Yes : Vocab.No));
      new_actions.Add(() =>
      {
        Constants.Lighting = !Constants.Lighting;
        command_window.commands[3] = "Lighting " + (Constants.Lighting ? Vocab.Yes : Vocab.No);
        Constants.Save();
      });

      compile_command_window(new_commands, new_actions);
      back_action = create_start_command_window;
    }

    /// <summary>
    /// The first entry rewrites its label at index 0. The silent-mode and refresh-rate entries find
    /// their label by its prefix with FindIndex.
    /// </summary>
    public void create_advanced_settings_window()
    {
      dispose_command_window();

      List<String> new_commands = new List<string>();
      List<Action> new_actions = new List<Action>();

      new_commands.Add(Vocab.notifications + " " + (Preferences.instance.check_online_messages ? Vocab.Yes : Vocab.No));
      // Toggling notifications also clears the ignored-messages list held by Preferences.
      new_actions.Add(() => {
        Preferences.instance.check_online_messages = !Preferences.instance.check_online_messages;
        Preferences.clear_ignore_messages();
        command_window.commands[0] = Vocab.notifications + " " +
            (Preferences.instance.check_online_messages ? Vocab.Yes : Vocab.No);
        Preferences.Save();
      });
      new_commands.Add(Vocab.silent_mode + (Preferences.IsMuted ? Vocab.Yes : Vocab.No));
      // Muting stops the background music and ambient sound at once. Unmuting only saves the
      // setting.
      new_actions.Add(() => {
        Preferences.IsMuted = !Preferences.IsMuted;
        var ii = Array.FindIndex(command_window.commands, (x)=>x.StartsWith(Vocab.silent_mode));
        command_window.commands[ii] = Vocab.silent_mode + (Preferences.IsMuted ? Vocab.Yes : Vocab.No);
        Preferences.Save();
        if (Preferences.IsMuted)
        {
          Globals.Sound.stop_BGM();
          Globals.Sound.stop_BGS();
        }
      });
      // The label is inverted: it shows Yes while fastRefreshMode is false. IsFixedTimeStep is set
      // to the opposite of fastRefreshMode, so a locked rate means a fixed time step.
      new_commands.Add(Vocab.lock_refresh_rate + (Preferences.instance.fastRefreshMode ? Vocab.No : Vocab.Yes));
      new_actions.Add(() => {
        Preferences.instance.fastRefreshMode = !Preferences.instance.fastRefreshMode;
        var ii = Array.FindIndex(command_window.commands, (x)=>x.StartsWith(Vocab.lock_refresh_rate));
        command_window.commands[ii] = Vocab.lock_refresh_rate + (Preferences.instance.fastRefreshMode ? Vocab.No : Vocab.Yes);
        Preferences.Save();
        Game1.Instance1.IsFixedTimeStep = !Preferences.instance.fastRefreshMode;
      });
      new_commands.Add(Vocab.keyboard);
      new_actions.Add(create_command_key_configuration);
      new_commands.Add(Vocab.gamepad);
      new_actions.Add(create_command_button_configuration);

      new_commands.Add("Touch");
      new_actions.Add(() => {
        create_touch_settings_window();
      });
      compile_command_window(new_commands, new_actions);
      back_action = create_start_command_window;
    }

    /// <summary>
    /// Each entry cycles a touch setting, rewrites its own label at a fixed index and saves. Back
    /// returns to the advanced settings menu.
    /// </summary>
    public void create_touch_settings_window()
    {
      dispose_command_window();

      List<String> new_commands = new List<string>();
      List<Action> new_actions = new List<Action>();

      new_commands.Add(String.Format("Input Scale : {0}/10", Preferences.inputScaleX));

      new_actions.Add(() =>
      {
        // x % 15 + 1 cycles through 1 to 15. For example, 10 becomes 11 and 15 becomes 1, even
        // though the label shows the value out of 10.
        Preferences.inputScaleX = Preferences.inputScaleX % 15 + 1;
        command_window.commands[0] = String.Format("Input Scale : {0}/10", Preferences.inputScaleX);
        Preferences.Save();
      });

      new_commands.Add(String.Format("Input Opacity : {0}/10", Preferences.touchOpacityX));

      new_actions.Add(() =>
      {
        // x % 10 + 1 cycles through 1 to 10. For example, 3 becomes 4 and 10 becomes 1.
        Preferences.touchOpacityX = Preferences.touchOpacityX % 10 + 1;
        command_window.commands[1] = String.Format("Input Opacity : {0}/10", Preferences.touchOpacityX);
        Preferences.Save();
      });

      new_commands.Add(String.Format("Input Mode : {0}", Preferences.instance.touchMode == TouchMode.Default ? "Fixed" : "AutoHide"));

      new_actions.Add(() =>
      {
        // Adding one modulo 2 alternates the mode's integer value between 0 and 1. The label shows
        // Fixed for TouchMode.Default and AutoHide otherwise.
        InputHelper.set_touchMode((TouchMode)(( (int)Preferences.instance.touchMode +1 ) % 2));
        command_window.commands[2] =String.Format("Input Mode : {0}", Preferences.instance.touchMode == TouchMode.Default ? "Fixed" : "AutoHide");
        Preferences.Save();
      });

      compile_command_window(new_commands, new_actions);
      back_action = () => {create_advanced_settings_window();};
    }

    /// <summary>
    /// The working copy is made only if none exists, so returning here after a key press keeps
    /// earlier unsaved edits. Save is at index 0, restore at 1, and the key commands start at index
    /// 2.
    /// </summary>
    public void create_command_key_configuration()
    {
      if (temp_commands == null) CreateTempCommands();

      dispose_command_window();

      List<String> new_commands = new List<string>();
      List<Action> new_actions = new List<Action>();

      // The key names are copied into an array, so each entry's action still refers to a stable
      // name after the dictionary is written to.
      string[] names = new string[temp_commands.Count];
      temp_commands.Keys.CopyTo(names, 0);

      new_commands.Add(Vocab.save_and_continue);
      new_actions.Add(save_new_controls);
      new_commands.Add(Vocab.restore_defaults);
      new_actions.Add(restore_default_controls);

      for (int ii = 0; ii < names.Length; ++ii)
      {
        // The for-loop variable is shared across iterations. Without this copy, every action would
        // read ii after the loop ended, which equals names.Length and is past the end of the
        // array.
        int closureVariable = ii;
        string val = temp_commands[names[ii]].ToString();
        new_commands.Add(names[ii] + " - " + val);
        new_actions.Add(() => open_press_key_window(names[closureVariable]));
      }
      compile_command_window(new_commands, new_actions);

      // Leaving without saving drops the working copy, so the next opening starts again from the
      // saved bindings.
      back_action = () => {
        temp_commands = null;
        create_advanced_settings_window();
      };
    }

    /// <summary>
    /// Copies each binding entry by entry, so edits are made to this dictionary until
    /// save_new_controls hands it over.
    /// </summary>
    void CreateTempCommands()
    {
      temp_commands = new Dictionary<string, Keys>();
      foreach (string cmd in Preferences.instance.KKeys.Keys)
      {
        temp_commands[cmd] = Preferences.instance.KKeys[cmd];
      }
    }
    
    /// <summary>
    /// Assigns the working dictionary object itself to Preferences, then saves. Command.Setup runs
    /// afterwards so the new bindings take effect.
    /// </summary>
    void save_new_controls()
    {
      Preferences.instance.new_key_controls = temp_commands;
      Preferences.Save();
      Command.Setup();
    }

    /// <summary>
    /// The working copy is nulled before the menu is rebuilt, so the rebuild copies the restored
    /// defaults instead of the old edits.
    /// </summary>
    void restore_default_controls()
    {
      Preferences.instance.restore_key_controls();
      Preferences.Save();
      Command.Setup();
      temp_commands = null;
      create_command_key_configuration();
    }

    /// <summary>
    /// The message gets no close callback, so can_close_info is false and ACCEPT or BACK cannot
    /// dismiss it while a key is being captured. The captured key is stored, the menu is rebuilt
    /// with a new window and new back_action, and the message is hidden.
    /// </summary>
    void open_press_key_window(string keyname)
    {
      create_info_window(Vocab.press_a_key_to_assign_to + keyname, null);
      info_window.visible = true;
      Globals.Input.GetKeyPress((Keys keycode) => {
        temp_commands[keyname] = keycode;
        create_command_key_configuration();
        info_window.visible = false;
      });
      // While waiting for a key, back only hides the message and shows the same menu again, and
      // the binding is left unchanged.
      back_action = () => {
        info_window.visible = false;
        command_window.visible = true;
        command_window.active = true;
      };
      command_window.visible = false;
      command_window.active = false;
    }

    /// <summary>
    /// Works like the key configuration menu, using button bindings and a working copy that is kept
    /// until the menu is left through back or the defaults are restored.
    /// </summary>
    public void create_command_button_configuration()
    {
      if (temp_buttons == null)
      {
        temp_buttons = new Dictionary<string, Buttons>();
        foreach (string cmd in Preferences.instance.Btns.Keys)
        {
          temp_buttons[cmd] = Preferences.instance.Btns[cmd];
        }
      }

      dispose_command_window();

      List<String> new_commands = new List<string>();
      List<Action> new_actions = new List<Action>();

      string[] names = new string[temp_buttons.Count];
      temp_buttons.Keys.CopyTo(names, 0);

      new_commands.Add(Vocab.save_and_continue);
      new_actions.Add(save_new_buttons);
      new_commands.Add(Vocab.restore_defaults);
      new_actions.Add(restore_default_buttons);

      for (int ii = 0; ii < names.Length; ++ii)
      {
        // The per-iteration copy keeps each action bound to its own name. Without it, every action
        // would read the final value of ii.
        int closureVariable = ii;
        string val = temp_buttons[names[ii]].ToString();
        new_commands.Add(names[ii] + " - " + val);
        new_actions.Add(() => open_press_btn_window(names[closureVariable]));
      }
      compile_command_window(new_commands, new_actions);

      back_action = () => {
        temp_buttons = null;
        create_advanced_settings_window();
      };
    }

    /// <summary>
    /// The working dictionary object is handed to Preferences and saved, and the commands are set
    /// up again.
    /// </summary>
    void save_new_buttons()
    {
      Preferences.instance.new_btn_controls = temp_buttons;
      Preferences.Save();
      Command.Setup();
    }

    /// <summary>
    /// Drops the working copy so the rebuilt menu shows the restored default buttons.
    /// </summary>
    void restore_default_buttons()
    {
      Preferences.instance.restore_btn_controls();
      Preferences.Save();
      Command.Setup();
      temp_buttons = null;
      create_command_button_configuration();
    }

    /// <summary>
    /// As with open_press_key_window, the message cannot be closed by input. The pressed button is
    /// stored, and the menu is rebuilt.
    /// </summary>
    void open_press_btn_window(string keyname)
    {
      create_info_window(Vocab.press_a_button_to_assign_to + keyname, null);
      info_window.visible = true;
      Globals.Input.GetBtnPress((Buttons keycode) => {
        temp_buttons[keyname] = keycode;
        create_command_button_configuration();
        info_window.visible = false;
      });
      back_action = () => {
        info_window.visible = false;
        command_window.visible = true;
        command_window.active = true;
      };
      command_window.visible = false;
      command_window.active = false;
    }

    /// <summary>
    /// The debugging entry only exists in developer mode, so the positions of credits and language
    /// depend on that flag. Index 1, chosen in start, is always the performance menu.
    /// </summary>
    public void create_start_command_window()
    {
      dispose_command_window();
      List<String> new_commands = new List<string>();
      List<Action> new_actions = new List<Action>();
      new_commands.Add(Vocab.cloud_file_management);
      new_actions.Add(create_save_management_window);
      new_commands.Add(Vocab.performances);
      new_actions.Add(create_performance_settings_window);
      new_commands.Add(Vocab.advanced_settings);
      new_actions.Add(create_advanced_settings_window);
      if (Constants.developer_mode_enabled)
      {
        new_commands.Add("Debugging");
        new_actions.Add(create_debugging_window);
      }
      new_commands.Add(Vocab.credits);
      new_actions.Add(command_credits);
      new_commands.Add(Vocab.language);
      // The language scene is pushed on top of this one, so this scene stays underneath on the
      // scene stack.
      new_actions.Add(() => Globals.scene_stack_push(new Scene_Language(false)));

      compile_command_window(new_commands, new_actions);

      back_action = command_to_title;
    }

    public void command_credits()
    {
      Globals.Sound.play_decision();
      Globals.scene_stack_push(new Scene_Credits());
    }


    /// <summary>
    /// Only disposes the window. The field keeps pointing at it until compile_command_window
    /// assigns a new one.
    /// </summary>
    void dispose_command_window()
    {
      if (command_window != null) command_window.Dispose();
    }

    /// <summary>
    /// The width is the widest label plus 24 px padding on each side, clamped between 128 and 544.
    /// For example, a 200 px label gives 248, a 60 px label leaves 128, and a 600 px label is
    /// capped at 544.
    /// </summary>
    void compile_command_window(List<String> commands, List<Action> actions)
    {
      int max_width = 544;
      int min_width = 128;
      foreach (String command in commands)
      {
        int cur_width = System.Math.Min(max_width, Game_Message.MeasureLine(command) + 24 * 2);
        if (cur_width > min_width) min_width = cur_width;
      }

      // At most eight rows are shown at once. With more entries the window shows eight and the
      // rest are reached through it.
      command_window = new Window_Action(min_width, commands.ToArray(),
        actions.ToArray(), 1, System.Math.Min(commands.Count, 8), 4);
      command_window.padding = 1;
      // Centres the window on a 544 by 416 screen. For example, a 248 px wide window is placed at
      // x = 148.
      command_window.rectangle.X = (544-command_window.rectangle.Width) / 2;
      command_window.rectangle.Y = (416-command_window.rectangle.Height) / 2;
      command_window.openness = 255;
      command_window.index = 0;
      // Every choice is reset to enabled, so callers that disable choices must do so after this
      // call.
      command_window.enabledChoices = new bool[commands.Count];
      for (int ii = 0; ii < commands.Count; ++ii)
        command_window.enabledChoices[ii] = true;
    }
    
    /// <summary>
    /// Any previous message window is disposed first. A null on_close makes the message impossible
    /// to close by input, and a non-null one replaces any earlier close callback.
    /// </summary>
    void create_info_window(string text, Action on_close)
    {
      if (info_window != null)
        info_window.Dispose();
      info_window = new Window_Help(new Rectangle(0, 0, 128, 32));
      set_info_window(text, on_close!=null);
      info_window_closed = null;
      info_window_closed += on_close;
    }

    /// <summary>
    /// Wraps the text to 368 px. The width is the widest wrapped line measured with the first font,
    /// plus 24. The height is 24 per line, plus 24. For example, three lines whose widest is 300 px
    /// give a 324 by 96 window. The background transfer tasks also call this to show progress.
    /// </summary>
    void set_info_window(string text, bool can_close)
    {
      const int desired_width = 368;
      List<String> lines = new List<String>();
      lines.Add(text);
      lines = Game_Message.Fit_text_to_width(desired_width, lines);

      if (info_window == null) throw new NullReferenceException("info_window");
      info_window.set_text(String.Join("\n", lines));
      if (lines == null) throw new NullReferenceException("lines");
      Vector2 real_size = Vector2.Zero;
      foreach (string line in lines)
      {
        Vector2 line_size = Globals.Fonts[0].MeasureString(line);
        real_size.X = System.Math.Max(real_size.X, line_size.X);
      }
      real_size.Y = 24*lines.Count;
      info_window.rectangle = new Rectangle(0, 0,
		(int)real_size.X + 24,
		info_window.current_Height = (int)real_size.Y + 24);
      info_window.center();

      can_close_info = can_close;
    }

    /// <summary>
    /// This scene is popped first, so Globals.scene then refers to the scene below, which is cast
    /// to Scene_Title and told to recheck its continue option.
    /// </summary>
    public void command_to_title()
    {
      Globals.Sound.play_decision();
      Globals.scene_stack_pop_last();
      (Globals.scene as Scene_Title).check_continue();
      command_window.close();
    }

    /// <summary>
    /// Plays the decision sound and then goes through command_to_title, which plays it again.
    /// </summary>
    public void command_cancel()
    {
      Globals.Sound.play_decision();
      command_to_title();
    }
    /// <summary>
    /// Left empty on purpose, so this scene draws no back texture of its own.
    /// </summary>
    protected override void DrawBackTex()
    {

    }

    public override void post_draw()
    {
      base.post_draw();
    }
    
    #region Backup & Saves

    /// <summary>
    /// The download overwrites the local saves, so it is queued in login_completed and a
    /// confirmation menu is shown before any login check.
    /// </summary>
    void command_import()
    {
      login_completed = null;
      login_completed += save_to_device;
      create_confirm_window();
    }

    /// <summary>
    /// Runs on a background task. The current saves are backed up and cleared before the try block.
    /// Any failure during the delete, download or extract then restores the backup with the id that
    /// get_last_backup_id reports, and shows the error as a closable message.
    /// </summary>
    void do_save_to_device()
    {
      set_info_window(Vocab.downloading_saves_to_device + Vocab.cleaning_up, false);

      Saves.BeginStorageAccess(StorageAccessRequest.ReadWrite, true);
      // fail safe if everything else fails try and back-up.
      LoadSaveUtilities.backup_saves_extra();

      LoadSaveUtilities.clear_saves();

      try
      {
        // Deleting the file.
        delete_zip_file();
        set_info_window(Vocab.downloading_saves_to_device + Vocab.downloading, false);
        // Downloading the cloud file.
        download_zip_file_to_device();
        set_info_window(Vocab.downloading_saves_to_device + Vocab.extracting_files, false);
        // Expanding the archive to files.
        expand_zip_cloud_file();

        // Updated saved data.
        last_backup_size = LoadSaveUtilities.get_backup_size();
        last_backup_id = LoadSaveUtilities.get_last_backup_id();

        set_info_window(Vocab.downloading_saves_to_device + Vocab.cloud_completed, true);
      }
      catch (Exception e)
      {
        restore_last_backup();
        set_info_window(Vocab.cloud_error + e.GetBaseException().Message, true);
      }
      finally
      {
        // Ending the storage access done.
        Saves.EndStorageAccess(StorageAccessRequest.ReadWrite, true);
      }
    }

    /// <summary>
    /// Runs on a background task. Nothing is uploaded unless at least one save folder exists on the
    /// device. Only the upload and the refresh of the backup figures are inside the try block.
    /// </summary>
    void do_save_to_cloud()
    {
      // Checking if any games saves exist.
      bool saved_games_found = false;
      foreach (string saved_folder in LoadSaveUtilities.get_folder_names())
      {
        if (Saves.DirectoryExists(Saves.getWinPath(saved_folder)))
        {
          saved_games_found = true;
        }
      }

      // With no saves found, a closable error message is shown and the method returns before
      // cloud.zip is touched.
      if (!saved_games_found)
      {
        set_info_window(Vocab.cloud_error + Vocab.no_saved_games_found_to_upload, true);
        return;
      }

      // Deleting the cloud file if it exists.
      set_info_window(Vocab.uploading_saves + Vocab.cleaning_up, false);

      delete_zip_file();

      // Zipping Files
      set_info_window(Vocab.uploading_saves + Vocab.compressing, false);

      zip_saved_games();

      // Uploading Files.
      set_info_window(Vocab.uploading_saves + Vocab.uploading, false);

      try
      {
        upload_saved_games();

        // Updated saved data.
        last_backup_size = LoadSaveUtilities.get_backup_size();
        last_backup_id = LoadSaveUtilities.get_last_backup_id();

        set_info_window(Vocab.uploading_saves + Vocab.cloud_completed, true);
      }
      catch (Exception e)
      {
        set_info_window(Vocab.cloud_error + e.GetBaseException().Message, true);
      }
    }

    /// <summary>
    /// Builds the backup file name from the id that get_last_backup_id currently returns.
    /// </summary>
    void restore_last_backup()
    {
      LoadSaveUtilities.restore_backup_file(String.Format("backup_{0}.zip", LoadSaveUtilities.get_last_backup_id()));
    }

    /// <summary>
    /// The current saves are backed up first, so a restore can itself be undone from the backup
    /// list.
    /// </summary>
    void restore_backup(int id)
    {
      // Just backing up again JIC.
      LoadSaveUtilities.backup_saves_extra();
      LoadSaveUtilities.restore_backup_file(String.Format("backup_{0}.zip", id));
    }

    void expand_zip_cloud_file()
    {
      ZipSaves.extractFile("cloud.zip");
    }

    /// <summary>
    /// The client signals the event when the transfer ends. Error is checked before waiting, for a
    /// failure raised while starting, and again after waiting, for one raised during the transfer.
    /// The thread blocks on WaitOne.
    /// </summary>
    void download_zip_file_to_device()
    {
      AutoResetEvent autoEvent = new AutoResetEvent(false);
     
      SkydriveConstants.client.DownloadFile("Saved Games/Doom and Destiny/Saved_Games.ded", "cloud.zip", autoEvent);

      if (SkydriveConstants.client.Error != null)
      {
        throw SkydriveConstants.client.Error;
      }
      autoEvent.WaitOne();
      if (SkydriveConstants.client.Error != null)
      {
        throw SkydriveConstants.client.Error;
      }
    }

    /// <summary>
    /// Uploading does not overwrite local saves, so the login check runs at once, without the
    /// confirmation menu used for importing.
    /// </summary>
    void command_export()
    {
      login_completed = null;
      login_completed += save_to_cloud;
      check_login_and_continue();
    }

    /// <summary>
    /// The message is created with a close callback, and then can_close_info is forced to false, so
    /// it cannot be dismissed until do_save_to_cloud shows its final closable message. The task
    /// starts last, so info_window exists before the task calls set_info_window.
    /// </summary>
    void save_to_cloud()
    {

      Task t = new Task(do_save_to_cloud);
      command_window.visible = false;
      command_window.active = false;
      create_info_window(Vocab.uploading_saves +
        Vocab.uploading, create_save_management_window);
      can_close_info = false;
      t.Start();
    }

    /// <summary>
    /// Mirrors save_to_cloud: the menu is hidden, the message is locked open until the download
    /// ends, and then the task starts.
    /// </summary>
    void save_to_device()
    {
      Task t = new Task(do_save_to_device);
      command_window.visible = false;
      command_window.active = false;
      create_info_window(Vocab.downloading_saves_to_device +
        Vocab.downloading, create_save_management_window);
      can_close_info = false;
      t.Start();
    }


    /// <summary>
    /// Removes the local cloud.zip staging file, if present, before a new archive is written or
    /// downloaded.
    /// </summary>
    void delete_zip_file()
    {
      if (Saves.FileExists("cloud.zip"))
      {
        Saves.DeleteFile("cloud.zip");
      }
    }

    /// <summary>
    /// Packs every save folder that LoadSaveUtilities lists into the local cloud.zip staging file.
    /// </summary>
    void zip_saved_games()
    {
      ZipSaves.packFolders("cloud.zip",
        LoadSaveUtilities.get_folder_names());
    }

    /// <summary>
    /// Uses the same event pattern as the download, checking Error both before and after waiting
    /// for the upload to end.
    /// </summary>
    void upload_saved_games()
    {
      AutoResetEvent autoEvent = new AutoResetEvent(false);
      SkydriveConstants.client.UploadFile("cloud.zip",
        "Saved Games/Doom and Destiny/saved_games.ded", autoEvent);
      if (SkydriveConstants.client.Error != null)
      {
        throw SkydriveConstants.client.Error;
      }
      autoEvent.WaitOne();
      if (SkydriveConstants.client.Error != null)
      {
        throw SkydriveConstants.client.Error;
      }
    }
    #endregion Backup & Saves
  }
}
