/*
 * Runs lists of event commands for the map or for battle. Each call to update loops, running one
 * EventCommand per pass through execute_command, which dispatches on the command code to a
 * command_NNN method. A command that returns true lets update advance index and continue in the
 * same frame. A command that returns false ends the frame, having either left index alone to retry
 * or moved it itself. Branching commands record outcomes in branch, keyed by indent, for later
 * branch headers to test; common events run in a child interpreter one depth deeper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common;
using RPG;
using System.IO;

namespace ProjectOne
{
    public class Game_Interpreter
    {
        /// <summary>
        /// Callback table shared by every interpreter and indexed by the mode value of command 802.
        /// A null table, a table too short for the mode, or a null entry makes that command do
        /// nothing.
        /// </summary>
        public static Action[] actions;

        /// <summary>
        /// Set only through initialize, which throws above 100. command_117 creates each child with
        /// depth + 1, so common events that keep calling one another fail with an exception when
        /// the 101st nested level is created.
        /// </summary>
        int depth;            // 抜けるべき呼び出しスタックの数
        /// <summary>
        /// Only a main interpreter pulls new starting events in update, drops a queued menu request
        /// in cancel_menu_call and unlocks its map event in command_end.
        /// </summary>
        bool main;            // メインフラグ
        /// <summary>
        /// execute_command copies this from the current command before dispatching. Every branch
        /// command uses it as its key into branch, and command_skip skips lines nested deeper than
        /// it.
        /// </summary>
        int indent;           // インデント
        /// <summary>
        /// Maps an indent level to a pending outcome. The outcome is 1 or 0 from command_111, a
        /// choice number from the message callback, or a battle result from battle_proc. The
        /// branch-header commands read each entry and remove it when they enter their body.
        /// </summary>
        SDictionary<int, int> branch;   // 分岐データ
        /// <summary>
        /// Captured from the current map in setup. When the map changes, update compares against
        /// this value and clears event_id, and self-switch keys use it as their map part.
        /// </summary>
        int map_id;           // マップ ID (イベント実行時)
        int common_event_id;  // 実行中コモンイベント ID
        /// <summary>
        /// setup sets this equal to event_id, but update's map check never clears it. Self-switch
        /// reads and writes use it, so they still address the starting event after a map change.
        /// </summary>
        int original_event_id;// When in a common event - the id of event that made the original call
        int event_id;         // イベント ID (イベント実行時)
        /// <summary>
        /// A null value means the interpreter is idle. running() reports exactly this, and
        /// command_end sets it back to null.
        /// </summary>
        EventCommand[] list;  // 実行内容
        int index;            // イベントコマンドカーソル
        /// <summary>
        /// Set by set_message_waiting and cleared only by the callback that method adds to
        /// game_message.main_proc. While it is true, update returns before running any command.
        /// </summary>
        bool message_waiting; // メッセージ終了待ち
        /// <summary>
        /// Set by command_205 when the forced route asks to wait. update holds while this
        /// character's move_route_forcing stays true, then drops the reference.
        /// </summary>
        Game_Character moving_character; // ウェイト移動中のキャラクター
        /// <summary>
        /// The number of frames still to hold. update takes one off per call and returns, so the
        /// next command runs only after the count reaches zero.
        /// </summary>
        int wait_count;       // ウェイトカウント
        /// <summary>
        /// Holds the interpreter for a common event started by command_117. update runs it first
        /// and resumes this list only once the child's list is null.
        /// </summary>
        Game_Interpreter child_interpreter; // 子イベントインタプリタ実体

        /// <summary>
        /// Cursor for the COMBAT_ALL script hook. It holds the 1-based enemy id of the battle last
        /// prepared and goes back to 0 after the last enemy in data_enemies.
        /// </summary>
        int combat_all_enemy_id;

        //helper method for crash logs, they tend to be complicated due to search functions and calling of sub Game_Interpreters
        internal void AppendCrashInfos(StringBuilder sb)
        {
            // Writes one block per interpreter. The recursion at the end appends each nested
            // common-event interpreter after its parent, so the deepest call comes last.
            sb.AppendLine("Interpreter:");
            sb.AppendLine(string.Format("EvId:{0} Indx:{1} Depth:{2} Indent:{3}", event_id, index, depth, indent));
            // A value of 0 means the list was not a common event, or came from setup(list) without
            // an id, so the line is left out.
            if(common_event_id > 0)
            {
                sb.AppendLine(string.Format("CommonEvId:{0}", common_event_id));
            }
            if(child_interpreter != null)
            {
                sb.AppendLine("Child:");
                // The child writes into the same StringBuilder, so its block directly follows this
                // one.
                child_interpreter.AppendCrashInfos(sb);
            }
        }
        #region Save
        // Creates a Data object that is the serializable version of this class
        public Data_Interpreter get_data()
        {
            // Only branch, depth, indent and main are copied into the data object. The command
            // list, index, event ids and all wait state are left out.
            var result = new Data_Interpreter();
            // Keys and values go into two parallel lists in the dictionary's own enumeration
            // order, and set_data pairs them back by position.
            result.branch_keys = branch.Keys.ToList();
            // The values are boxed to object because set_data also accepts bool entries in this
            // list and converts them.
            result.branch_values = branch.Values.ToList().ConvertAll(item => (object)item);
            result.depth = depth;
            result.indent = indent;
            result.main = main;
            return result;
        }
        // Loads a Data object that is the serializable version of this class
        public void set_data(Data_Interpreter data)
        {
            //Branch values stored as booleans are converted to 1 / 0
            for (int i = 0; i < data.branch_keys.Count; ++i)
            {
                // A bool value is rewritten in the caller's data list as 1 for true and 0 for
                // false before the int unbox. A boxed value of any other non-int type makes the
                // cast throw InvalidCastException.
                if (data.branch_values[i] is bool)
                {
                    var x = (bool)data.branch_values[i];
                    data.branch_values[i] = x == true ? 1 : 0;
                }
                // Entries are added to whatever branch already holds; it is not cleared here. An
                // interpreter from the first three constructors starts with an empty one from
                // clear.
                branch.Add(data.branch_keys[i], (int)data.branch_values[i]);
            }
            // Only these fields come back. list stays as it was, so the interpreter is restored
            // idle and runs nothing until a later setup.
            depth = data.depth;
            indent = data.indent;
            main = data.main;
        }
        #endregion

        #region binary read ctor
        /// <summary>
        /// A non-main interpreter at depth 0, through initialize, which also runs clear.
        /// </summary>
        public Game_Interpreter()
        {
            initialize(0, false);
        }
        /// <summary>
        /// A non-main interpreter at the given nesting depth. initialize throws if depth is above
        /// 100.
        /// </summary>
        public Game_Interpreter(int depth)
        {
            initialize(depth, false);
        }
        /// <summary>
        /// The form that allows main, which makes this interpreter pull starting events by itself
        /// in update.
        /// </summary>
        public Game_Interpreter(int depth, bool main)
        {
            initialize(depth, main);
        }
        /// <summary>
        /// Reads the fields in the same order binary_write writes them: depth, main, indent,
        /// branch. It calls neither initialize nor clear, so the depth limit is not checked and
        /// list and the other fields keep their default values.
        /// </summary>
        public Game_Interpreter(BinaryReader br)
        {
            this.depth = br.ReadInt32();
            this.main = br.ReadBoolean();
            this.indent = br.ReadInt32();
            this.branch = br.ReadDictionaryInt32Int32();
        }
        #endregion

        /// <summary>
        /// The depth test comes after depth and main are stored but before clear. A call over the
        /// limit therefore throws with the interpreter's previous list still in place.
        /// </summary>
        public void initialize(int depth, bool main)
        {
            this.depth = depth;
            this.main = main;
            // A depth of exactly 100 is allowed; 101 throws.
            if (depth > 100)
            {
                throw new Exception("Common event call has exceeded maximum limit.");
            }
            clear();
        }

        /// <summary>
        /// Resets execution state but keeps depth, main, indent and common_event_id. setup assigns
        /// common_event_id right after calling this.
        /// </summary>
        public void clear()
        {
            map_id = 0;

            original_event_id = 0;
            event_id = 0;

            list = null;
            index = 0;
            message_waiting = false;
            moving_character = null;
            wait_count = 0;
            // Dropping the child here means a common event that is still running is abandoned, not
            // finished.
            child_interpreter = null;
            // A new dictionary replaces the old one, so branch outcomes still pending from a
            // previous list cannot be matched by the new list's headers.
            branch = new SDictionary<int, int>();
        }

        /// <summary>
        /// Starts a list with event id 0 and no common event id. Self-switch commands then do
        /// nothing, and 'this event' lookups search the map for key 0.
        /// </summary>
        public void setup(EventCommand[] list)
        {
            setup(list, 0, 0);
        }

        /// <summary>
        /// Must be called before update can run anything. It clears first so waits, children and
        /// branches from the last list do not carry over, then stamps the current map id.
        /// </summary>
        public void setup(EventCommand[] list, int event_id, int cevent_id)
        {
            clear();
            map_id = Globals.game_map.map_id;
            this.common_event_id = cevent_id;
            original_event_id = event_id;
            this.event_id = event_id;
            this.list = list;
            this.index = 0;
            // Called last, after the new list is in place, so a main interpreter starting an event
            // drops a menu request that is still queued.
            cancel_menu_call();
        }

        /// <summary>
        /// Clears a queued "menu" scene only when menu_beep is also set. command_351 clears
        /// menu_beep when it queues the menu, so a menu opened by an event command is not removed
        /// here.
        /// </summary>
        public void cancel_menu_call()
        {
            if (main && Globals.game_temp.next_scene == "menu" && Globals.game_temp.menu_beep)
            {
                Globals.game_temp.next_scene = null;
                Globals.game_temp.menu_beep = false;
            }
        }

        /// <summary>
        /// True from setup until command_end sets list to null, including while waiting on a
        /// message, a wait count or a child.
        /// </summary>
        public bool running()
        {
            return (list != null);
        }

        /// <summary>
        /// Chooses at most one list to start, in priority order: a pending common event id in
        /// game_temp, then the first map event flagged starting, then the first common event with
        /// trigger 1 whose switch is on. If none qualifies, list stays null.
        /// </summary>
        public void setup_starting_event()
        {
            // コモンイベントを継続している場合
            if (Globals.game_map.need_refresh)
            {
                // The map is refreshed first so event pages and starting flags reflect switches
                // changed by the list that just ended.
                Globals.game_map.refresh();
            }
            if (Globals.game_temp.common_event_id > 0)
            {
                // The id is 1-based into data_common_events: id 3 reads element 2.
                CommonEvent event_ = Globals.data_common_events[Globals.game_temp.common_event_id - 1];
                if (event_ == null)
                {
                    throw new Exception(string.Format("Invalid common_event_id {0} in map {1} event {2}",
                        Globals.game_temp.common_event_id, map_id, event_id));
                }
                setup(event_.list, 0, event_.id);
                // The pending id is consumed, so the same request does not start again when this
                // list ends.
                Globals.game_temp.common_event_id = 0;
                return;
            }
            // マップイベントのページを検査するメソッドへ
            var events = Globals.game_map.events;
            // Events are visited in the dictionary's key order, and the first one with starting
            // set wins. The others keep their flag for a later call.
            foreach (var id in events.Keys)
            {
                var ev = events[id];
                if (ev == null)
                {
                    throw new Exception(string.Format("Invalid event in map {0} event {1}", map_id, event_id));
                }
                if (ev.starting)
                {
                    // The flag is cleared before setup so the same event does not start again the
                    // next time the interpreter goes idle.
                    ev.clear_starting();
                    setup(ev.list, ev.id, 0);
                    return;
                }
            }
            // コモン・イベントを検査するメソッドへ
            foreach (CommonEvent i in Globals.data_common_events)
            {
                if (i == null)
                {
                    throw new Exception(string.Format("Invalid common event in map {0} event {1}", map_id, event_id));
                }
                // The switch is left unchanged here. While it stays on, this common event is set
                // up again each time the interpreter goes idle and no earlier candidate is found.
                if (i.trigger == 1 && Globals.game_switches[i.switch_id])
                {
                    // Uses the short setup, so the common event runs with event id 0 and
                    // common_event_id 0.
                    setup(i.list);
                    return;
                }
            }
        }

        public void update()
        {
            // Each pass either returns, which ends this frame, or runs one command and loops.
            // Several instant commands can therefore finish in a single frame.
            while (true)
            {

                /*
                  マップが初期化されたのに、マップ ID がインタープリタの
                  イベント ID と一致しない場合は、イベント ID を無効にする。
                */
                if (Globals.game_map.map_id != map_id)
                {
                    // With event_id at 0, command_end unlocks nothing, and get_character(0) looks
                    // for key 0 on the new map.
                    event_id = 0;
                }
                // 子イベントが設定されている場合
                if (child_interpreter != null)
                {
                    // The child is updated before any of this interpreter's own wait checks, so a
                    // nested common event keeps running while the parent waits.
                    child_interpreter.update();
                    if (child_interpreter.running())
                    {
                        return;
                    }
                    // A finished child is dropped, and the parent goes on with the line after its
                    // 117 command in the same frame.
                    child_interpreter = null;
                }
                // メッセージ終了待ちの場合
                if (message_waiting)
                {
                    // set_message_waiting set this, and only the game_message callback clears it.
                    return;
                }
                // キャラクター移動中の場合
                if (moving_character != null)
                {
                    // The character is held only while its forced route is active. Once forcing
                    // ends, the reference is dropped and execution continues in the same frame.
                    if (moving_character.move_route_forcing)
                    {
                        return;
                    }
                    moving_character = null;
                }
                // ウェイトが設定されている場合は 1 フレーム分減らして戻る
                if (wait_count > 0)
                {
                    // command_230 with 60 sets the count and returns true, so this branch takes it
                    // to 59 in the same frame. The following 59 updates bring it to 0, and the
                    // next command runs 60 frames after the wait began.
                    wait_count--;
                    return;
                }
                // 戦闘に関係する魔法強制態の場合
                if (Globals.game_troop.forcing_battler != null)
                {
                    // command_339 sets this battler and ends the frame. Commands stay held until
                    // forcing_battler is cleared outside this code.
                    return;
                }
                // シーン遷移が指定されている場合
                if (Globals.game_temp.next_scene != null)
                {
                    // Any queued scene change stops execution here. Commands that queue a scene
                    // rely on this to pause the list until the change is made.
                    return;
                }
                // リストがない場合
                if (list == null)
                {
                    // メインの場合
                    if (main)
                    {
                        // Only the main interpreter looks for a new list. A child or other
                        // non-main interpreter just stays idle.
                        setup_starting_event();
                    }
                    // Still null if setup_starting_event found nothing to start.
                    if (list == null)
                    {
                        return;
                    }
                }
                // コマンドの実行を失敗した場合
                if (!execute_command())
                {
                    // A false result ends the frame without advancing, so the same line runs again
                    // next time unless the command already moved index.
                    return;
                }
                // Moves to the next line after each command that returned true. Commands that jump
                // set index one before their target to allow for this step.
                index++;
            }
        }
        /// <summary>
        /// イテレータ、アクター ID 指定時の対象リストを作る
        /// </summary>
        public IEnumerable<Game_Actor> iterate_actor_id(int param)
        {
            // With 0, this walks the current party and yields only members that are Game_Actor.
            // With any other value, it looks up game_actors by actor id, so the actor is yielded
            // even when it is not in the party.
            if (param == 0)
            {
                /*
                    全員
                    アクターはプロパティを読んで都度取得するので、イテレータ使うと処理が
                    重くなる為、こんな形になっている。アクターリストをメソッド呼び出し時
                    のスナップショットにすれば、このメソッドの戻り値も List かなんかで
                    良くなる。
                */
                foreach (var item in Globals.game_party.members().Where(m => m is Game_Actor))
                {
                    // Being an iterator, this runs lazily and reads party members as the caller
                    // enumerates, not when the method is called.
                    yield return (Game_Actor)item;
                }
            }
            else
            {
                // 指定 ID のアクター
                // game_troop.members は配列なので IndexOutOfBound の恐れがある
                var member = Globals.game_actors[param];
                // A null entry from game_actors yields nothing, so the command using the iterator
                // simply skips it.
                if (member != null)
                {
                    yield return member;
                }
            }
        }
        /// <summary>
        /// Uses party positions instead of actor ids: -1 yields every party member, and another
        /// value yields members()[param]. For example, 0 yields the first member.
        /// </summary>
        public IEnumerable<Game_Actor> iterate_actor_index(int param)
        {
            if (param == -1)
            {
                // The foreach casts each member to Game_Actor, so a member of another type would
                // throw InvalidCastException.
                foreach (Game_Actor item in Globals.game_party.members())
                {
                    yield return item;
                }
            }
            else
            {
                // 指定 ID のアクター
                // game_troop.members は配列なので IndexOutOfBound の恐れがある
                var member = (Game_Actor)Globals.game_party.members()[param];
                // Checks the cast result for null. A position outside the list throws before this
                // check is reached.
                if (member != null)
                {
                    yield return member;
                }
            }
        }
        /// <summary>
        /// The troop version of iterate_actor_index: -1 yields every troop member, and another
        /// value yields the member at that 0-based troop position.
        /// </summary>
        public IEnumerable<Game_Enemy> iterate_enemy_index(int param)
        {
            if (param == -1)
            {
                foreach (Game_Enemy item in Globals.game_troop.members())
                {
                    yield return item;
                }
            }
            else
            {
                // 指定 ID のアクター
                // game_troop.members は配列なので IndexOutOfBound の恐れがある
                var member = (Game_Enemy)Globals.game_troop.members()[param];
                if (member != null)
                {
                    yield return member;
                }
            }
        }
        public IEnumerable<Game_Battler> iterate_battler(int param1, int param2)
        {
            // Yields nothing outside battle, so the commands using it do nothing on the map.
            if (Globals.game_temp.in_battle)
            {
                // param1 0 selects enemies and any other value selects party actors. param2 is the
                // position, or -1 for all of them.
                if (param1 == 0)
                {
                    // 敵キャラ
                    foreach (var item in iterate_enemy_index(param2))
                    {
                        yield return item;
                    }
                }
                else
                {
                    // アクター
                    foreach (var item in iterate_actor_index(param2))
                    {
                        yield return item;
                    }
                }
            }
        }
        /// <summary>
        /// スクリーンオブジェクトを取得
        /// @screen → 当インタプリタの Screen オブジェクト
        /// </summary>
        public Game_Screen screen
        {
            // Tone, flash, shake, picture and weather commands reach their target through this
            // property, so in battle they act on the troop's screen and elsewhere on the map's.
            get
            {
                // 戦闘中の場合
                if (Globals.game_temp.in_battle)
                {
                    return Globals.game_troop.screen;
                    // それ以外
                }
                else
                {
                    return Globals.game_map.screen;
                }
            }
        }
        /// <summary>
        /// イベントコマンドの実行
        /// </summary>
        public bool execute_command()
        {
            // 最後まで実行完了している場合
            if (index >= list.Length)
            {
                // コマンド終了共通処理
                command_end();
                return true;
            }
            // 各コマンドに応じて分岐
            var parameters = list[index].parameters;
            // Set before dispatch, so every branch command reads the indent of its own line.
            indent = list[index].indent;
            // Each case returns the command's result, which tells update whether to advance index
            // and keep going in the same frame.
            switch (list[index].code)
            {
                case 101:
                    return command_101(parameters); // 文章の表示
                case 102:
                    return command_102(parameters); // 選択肢の表示
                case 402:
                    return command_402(parameters); // 選択肢
                case 403:
                    return command_403(parameters); // キャンセルの場合
                case 103:
                    return command_103(parameters); // 数値入力の処理
                case 111:
                    return command_111(parameters); // 條件分岐
                case 411:
                    return command_411(parameters); // そうでない場合
                case 112:
                    return command_112(parameters); // ループ
                case 413:
                    return command_413(parameters); // 繰り返し
                case 113:
                    return command_113(parameters); // ループを抜ける
                case 115:
                    return command_115(parameters); // イベント処理の終了
                case 117:
                    return command_117(parameters); // コモンイベントの処理
                case 118:
                    return command_118(parameters); // ラベル
                case 119:
                    return command_119(parameters); // ラベルジャンプ
                case 121:
                    return command_121(parameters); // スイッチの操作
                case 122:
                    return command_122(parameters); // 変数の操作
                case 123:
                    return command_123(parameters); // セルフスイッチの操作
                case 124:
                    return command_124(parameters); // タイマーの操作
                case 125:
                    return command_125(parameters); // お金の増減
                case 126:
                    return command_126(parameters); // アイテムの増減
                case 127:
                    return command_127(parameters); // 武器の増減
                case 128:
                    return command_128(parameters); // 防具の増減
                case 129:
                    return command_129(parameters); // パーティメンバーの入れ替え
                case 132:
                    return command_132(parameters); // 戦闘BGM の変更
                case 133:
                    return command_133(parameters); // 戦闘終了 ME の変更
                case 134:
                    return command_134(parameters); // セーブ禁止の設定
                case 135:
                    return command_135(parameters); // メニュー禁止
                case 136:
                    return command_136(parameters); // エンカウント禁止
                case 201:
                    return command_201(parameters); // 場所移動
                case 202:
                    return command_202(parameters); // 乗り物の位置設定
                case 203:
                    return command_203(parameters); // イベントの位置設定
                case 204:
                    return command_204(parameters); // マップのスクロール
                case 205:
                    return command_205(parameters); // 移動ルートの設定
                case 206:
                    return command_206(parameters); // 乗り物の GET/OFF
                case 211:
                    return command_211(parameters); // 透明状態の設定
                case 212:
                    return command_212(parameters); // アニメーションの表示
                case 213:
                    return command_213(parameters); // 吹き出しアイコン
                case 214:
                    return command_214(parameters); // イベントの一時消去
                case 221:
                    return command_221(parameters); // 画面のフェードアウト
                case 222:
                    return command_222(parameters); // 画面のフェードイン
                case 223:
                    return command_223(parameters); // 画面の色調変更
                case 224:
                    return command_224(parameters); // 画面のフラッシュ
                case 225:
                    return command_225(parameters); // 画面のシェイク
                case 230:
                    return command_230(parameters); // ウェイト
                case 231:
                    return command_231(parameters); // ピクチャの表示
                case 232:
                    return command_232(parameters); // ピクチャの移動
                case 233:
                    return command_233(parameters); // ピクチャの回転
                case 234:
                    return command_234(parameters); // ピクチャの色調変更
                case 235:
                    return command_235(parameters); // ピクチャの削除
                case 236:
                    return command_236(parameters); // 天候の設定
                case 241:
                    return command_241(parameters); // BGM の演奏
                case 242:
                    return command_242(parameters); // BGM のフェードアウト
                case 245:
                    return command_245(parameters); // BGS の演奏
                case 246:
                    return command_246(parameters); // BGS のフェードアウト
                case 249:
                    return command_249(parameters); // ME の演奏
                case 250:
                    return command_250(parameters); // SE の演奏
                case 251:
                    return command_251(parameters); // SE の停止
                case 301:
                    return command_301(parameters); // バトルの処理
                case 601:
                    return command_601(parameters); // 勝利の場合
                case 602:
                    return command_602(parameters); // 逃走の場合
                case 603:
                    return command_603(parameters); // 敗北の場合
                case 302:
                    return command_302(parameters); // ショップの処理
                case 303:
                    return command_303(parameters); // 名前入力の処理
                case 311:
                    return command_311(parameters); // HP の増減
                case 312:
                    return command_312(parameters); // MP の増減
                case 313:
                    return command_313(parameters); // ステートの変更
                case 314:
                    return command_314(parameters); // HP/MP の全回復
                case 315:
                    return command_315(parameters); // EXP の増減
                case 316:
                    return command_316(parameters); // レベルの増減
                case 317:
                    return command_317(parameters); // パラメータの増減
                case 318:
                    return command_318(parameters); // 技の増減
                case 319:
                    return command_319(parameters); // 装備の変更
                case 320:
                    return command_320(parameters); // 名前の変更
                case 321:
                    return command_321(parameters); // 職業の変更
                case 322:
                    return command_322(parameters); // アクターのグラフィック変更
                case 323:
                    return command_323(parameters); // 乗り物のグラフィック変更
                case 331:
                    return command_331(parameters); // 敵キャラの HP 増減
                case 332:
                    return command_332(parameters); // 敵キャラの MP 増減
                case 333:
                    return command_333(parameters); // 敵キャラのステート変更
                case 334:
                    return command_334(parameters); // 敵キャラの全回復
                case 335:
                    return command_335(parameters); // 敵キャラの出現
                case 336:
                    return command_336(parameters); // 敵キャラの変身
                case 337:
                    return command_337(parameters); // 戦闘アニメーションの表示
                case 339:
                    return command_339(parameters); // 強制戦闘行動
                case 340:
                    return command_340(parameters); // 戦闘の中断
                case 351:
                    // The only command called without its parameters.
                    return command_351(); // メニュー画面を開く
                case 352:
                    return command_352(parameters); // セーブ画面を開く
                case 353:
                    return command_353(parameters); // ゲームオーバー
                case 354:
                    return command_354(parameters); // タイトル画面へ戻す
                case 355:
                    return command_355(parameters); // スクリプト
                case 801:
                    //Browser and Google play store
                    return command_801(parameters);
                case 802:
                    //Extra stuff not supported by common instructions
                    return command_802(parameters);
                // Any code without a case is a no-op that advances. This includes 401, 605 and 655
                // lines reached on their own, because the commands that normally read them step
                // over them.
                default:
                    return true;
            }
        }

        bool command_801(object[] parameters)
        {
            // The first parameter is passed to open_http as a string, and the command always
            // advances.
            var url = (string)parameters[0];
            ApplicationUtilities.open_http(url);
            return true;
        }

        bool command_802(object[] parameters)
        {
            // Selects an entry in the static actions table by position.
            var mode = (int)parameters[0];

            // Also covers a table that is too short: with three entries, mode 3 gives 3 < 4 and
            // the command is skipped.
            if (actions == null || actions.Length < mode + 1 || actions[mode] == null)
            {
                return true;
            }

            // The callback runs synchronously before this command returns true, so the next
            // command can already see its effects in the same frame.
            actions[mode]();
            
            return true;
        }

        //コマンド［終了］の実行
        public void command_end()
        {
            // Marks the interpreter idle. For a main interpreter, the next update can then pick
            // another starting event in the same frame.
            list = null;
            // メインの場合
            if (main && event_id > 0)
            {
                // イベントロックを解除
                Globals.game_map.events[event_id].unlock();
            }
        }

        //次に生成されたインデントまでスキップ
        public bool command_skip()
        {
            // Moves index forward while the next line is nested deeper than the current indent. It
            // stops on the last nested line, so update's increment lands on the next line at the
            // same level.
            while (list[index + 1].indent > indent)
            {
                index++;
            }
            // Returns true so update advances past the skipped block and keeps going in the same
            // frame.
            return true;
        }
        //キャラクターの取得
        //param : -1、0、1 以上のキャラクターのパラメーター
        public Game_Character get_character(int param)
        {
            // Maps -1 to the player, 0 to this interpreter's event_id, and any other value to the
            // map event with that key. It returns null when the map has no event dictionary or no
            // such key.
            switch (param)
            {
                case -1://プレーヤー
                    return Globals.game_player;
                case 0://このイベント
                    SDictionary<int, Game_Event> events = Globals.game_map.events;
                    // When a map change has cleared event_id, this looks for key 0 and normally
                    // returns null.
                    if (events != null && events.ContainsKey(event_id))
                    {
                        return events[event_id];
                    }
                    return null;
                default://固定イベント
                    events = Globals.game_map.events;
                    if (events != null && events.ContainsKey(param))
                    {
                        return events[param];
                    }
                    return null;
            }
        }
        // 変数値 operate_toggle 操作値 operand と operand_type から操作値を求める
        public int operate_value(int operation, int operand_type, int operand)
        {
            // operand_type 0 uses the operand itself, and any other type reads the game variable
            // with that id.
            int value;
            if (operand_type == 0)
            {
                value = operand;
            }
            else
            {
                value = Globals.game_variables[operand];
            }
            // Only operation 1 negates the value. For example, operation 1, type 1, operand 5,
            // with variable 5 at 12, gives -12.
            if (operation == 1)
            {
                value = -value;
            }
            return value;
        }
        #region 各イベントロジック
        //文章の表示
        public bool command_101(params object[] paramList)
        {
            // 他のメッセージが表示されている場合
            if (Globals.game_message.busy)
            {
                // Returns false without advancing, so update retries this line each frame until
                // the message window is free.
                return false;
            }
            // メッセージの設定
            Globals.game_message.next_face_name = (string)paramList[0];// 顔グラフィック ファイル名
            Globals.game_message.next_face_index = (int)paramList[1]; //* 顔グラフィック 番号
            Globals.game_message.background = (int)paramList[2];     //* 背景
            Globals.game_message.position = (int)paramList[3];       //* 表示位置
            // Steps past the 101 line itself. The loop below then consumes the 401 continuation
            // lines that follow.
            index++;
            // 2 行目 (101) 以降の文章を取得
            while (list[index].code == 401)
            {
                // Each continuation line's first parameter is one more line of message text.
                Globals.game_message.add_texts((string)((object[])list[index].parameters)[0]);
                index++;
            }
            // 文章の次の行が選択肢だった場合
            if (list[index].code == 102)
            {
                // 選択肢の表示
                setup_choices((object[])list[index].parameters);
            }
            // 文章の次の行が数値入力だった場合
            else if (list[index].code == 103)
            {
                // 数値入力の処理
                setup_num_input((object[])list[index].parameters);
            }
            // メッセージ終了待ちの設定
            set_message_waiting();
            // Returns false with index on the first line after the text, or after the choices or
            // number input. update does not advance, and that line runs once the message closes.
            return false;
        }
        //メッセージ終了待ちの設定
        public void set_message_waiting()
        {
            // メッセージ終了待ち
            message_waiting = true;
            // メッセージ終了時の処理を設定
            Globals.game_message.main_proc += new Action(() => { message_waiting = false; });
        }
        //選択肢の表示
        public bool command_102(params object[] paramList)
        {
            // 他のメッセージが表示されている場合
            if (!Globals.game_message.busy)
            {
                // 選択肢の表示
                setup_choices(paramList);
                // メッセージ終了待ちの設定
                set_message_waiting();
            }
            // Always false. setup_choices has moved past this line when the choices fit, and the
            // frame ends until the message closes.
            return false;
        }
        // 選択肢の設定
        public void setup_choices(params object[] paramList)
        {
            // 選択肢の文字列配列
            string[] choices = (string[])paramList[0];
            // キャンセルの選択
            int cancel_type = (int)paramList[1];
            // 選択肢の文字列配列の長さを上限文章行数と比較
            if (Globals.game_message.texts.Count <= 4 - choices.Length)
            {
                // 選択肢の解決結果をブランチ情報に記録するメソッドを引数にして、選択
                Globals.game_message.setup_choices(choices, cancel_type, (int n) => branch[indent] = n);
                // インデックス更新
                index++;
            }
        }
        //［選択肢］
        public bool command_402(params object[] paramList)
        {
            // 現在のインデントのブランチ番号が一致する場合
            if (branch.ContainsKey(indent) && (branch[indent] == (int)paramList[0]))
            {
                // ブランチ情報を削除
                branch.Remove(indent);
                return true;
            }
            // そうでなければ次のブランチ
            return command_skip();
        }
        //［キャンセルの場合］
        public bool command_403(params object[] paramList)
        {
            // 現在のインデントのブランチ番号がキャンセル（4）だった場合
            if (branch.ContainsKey(indent) && (branch[indent] == 4))
            {
                // ブランチ情報を削除
                branch.Remove(indent);
                return true;
            }
            // そうでなければ次のブランチ
            return command_skip();
        }
        //数値入力の処理
        public bool command_103(params object[] paramList)
        {
            // 他のメッセージが表示されてない場合
            if (!Globals.game_message.busy)
            {
                // 数値入力の処理
                setup_num_input(paramList);
                // メッセージ終了待ちの設定
                set_message_waiting();
            }
            return false;
        }
        // 数値入力の設定
        public void setup_num_input(params object[] paramList)
        {
            // メッセージの文章行数が4の場合
            if (Globals.game_message.texts.Count < 4)
            {
                // メッセージ終了時に数値入力処理をする設定
                Globals.game_message.num_input_variable_id = (int)paramList[0];
                // The entered number is stored in num_input_variable_id when the message closes;
                // that happens inside game_message, not here.
                Globals.game_message.num_input_digits_max = (int)paramList[1];
                // インデックス更新
                index++;
            }
        }

        //条件分岐
        public bool command_111(params object[] paramList)
        {
            // 格納したカーソルを初期化
            int new_index = index;
            // 条件判定
            bool result = false;
            if (paramList == null)
            {
                // The log is flushed before throwing so the crash report includes recent entries.
                Globals.Log.PreCrashFlush();
                throw new NullReferenceException(String.Format("paramlist eid:{0} lindex:{1}", event_id, index));
            }

            if (paramList[0] == null)
            {
                Globals.Log.PreCrashFlush();
                throw new NullReferenceException(String.Format("paramlist[0] eid:{0} lindex:{1}", event_id, index));
            }

            try
            {
                Game_Actor actor;
                Game_Enemy enemy;
                Game_Character character;
                // 条件分岐の種類の判定
                int vdword;
                // The first parameter selects the kind of condition. An unknown kind leaves result
                // false, and the body is skipped.
                switch ((int)paramList[0])
                {
                    case 0: // スイッチの条件判定
                        // The third parameter 0 means the switch is expected ON. With switch 7 on
                        // and a third parameter of 1, true == false gives false.
                        result = (Globals.game_switches[(int)paramList[1]] == ((int)paramList[2] == 0));
                        break;
                    case 1: // 変数の条件判定
                        int value1 = Globals.game_variables[(int)paramList[1]];
                        // 比較対象を五決定
                        if ((int)paramList[2] == 0)
                        {
                            // Compares against a literal when the third parameter is 0, or against
                            // another variable's value otherwise.
                            vdword = (int)paramList[3];
                        }
                        else
                        {
                            vdword = Globals.game_variables[(int)paramList[3]];
                        }
                        // 比較方法で判定
                        switch ((int)paramList[4])
                        {
                            case 0: //と一致
                                result = (value1 == vdword);
                                break;
                            case 1: //以上
                                result = (value1 >= vdword);
                                break;
                            case 2: //以下
                                result = (value1 <= vdword);
                                break;
                            case 3: //超
                                result = (value1 > vdword);
                                break;
                            case 4: //未満
                                result = (value1 < vdword);
                                break;
                            case 5: //と一致しない
                                result = (value1 != vdword);
                                break;
                        }
                        break;
                    case 2: // セルフスイッチの条件判定
                        // Without an originating event, result stays false whatever the expected
                        // state is.
                        if (original_event_id > 0)
                        {
                            var selfSwitchKey = new SelfSwitchKey();
                            selfSwitchKey.mapId = map_id;
                            selfSwitchKey.eventId = original_event_id;
                            // Only the first character of the string parameter forms the key.
                            selfSwitchKey.character = ((string)paramList[1])[0];

                            if ((int)paramList[2] == 0)
                            {
                                result = Globals.game_self_switches.getData(selfSwitchKey);
                            }
                            else
                            {
                                result = !(Globals.game_self_switches.getData(selfSwitchKey));
                            }
                        }
                        break;
                    case 3: // タイマーの条件判定
                        // タイマー起動中の場合
                        if (Globals.game_system.timer_working)
                        {
                            // タイマー残り時間を取得
                            int sec = (int)(Globals.game_system.timer / Globals.Graphics.frame_rate);
                            // 比較方法で判定
                            if ((int)paramList[2] == 0)
                            {
                                result = (sec >= (int)paramList[1]);
                            }
                            else
                            {
                                result = (sec <= (int)paramList[1]);
                            }
                        }
                        break;
                    case 4: // アクターの条件判定
                        // アクターの取得
                        actor = Globals.game_actors[(int)paramList[1]];
                        if (actor != null)
                        {
                            // 条件の種類で判定
                            switch ((int)paramList[2])
                            {
                                case 0: // パーティに加わっている
                                    result = (Globals.game_party.members().Contains(actor));
                                    break;
                                case 1: // 名前が一致
                                    result = (actor.name == (string)paramList[3]);
                                    break;
                                case 2: // 特技を覚えている
                                    result = (actor.skill_learn(Globals.data_skills[(int)paramList[3] - 1].id));
                                    break;
                                case 3: // 武器を装備している
                                    result = (actor.weapons.Contains(Globals.data_weapons[(int)paramList[3] - 1]));
                                    break;
                                case 4: // 防具を装備している
                                    result = (actor.armors.Contains(Globals.data_armors[(int)paramList[3] - 1]));
                                    break;
                                case 5: // ステートが有効である
                                    result = (actor.state((int)paramList[3]));
                                    break;
                            }
                        }
                        break;
                    case 5: // 敵キャラの条件判定
                        // 敵キャラの取得
                        enemy = (Game_Enemy)(Globals.game_troop.members()[(int)paramList[1]]);
                        if (enemy != null)
                        {
                            // 条件の種類で判定
                            switch ((int)paramList[2])
                            {
                                case 0: // 出現している
                                    result = (enemy.exist);
                                    break;
                                case 1: // ステートが有効である
                                    result = (enemy.state((int)paramList[3]));
                                    break;
                            }
                        }
                        break;
                    case 6: // キャラクターの条件判定
                        // キャラクターの取得
                        character = get_character((int)paramList[1]);
                        if (character != null)
                        {
                            // 向きで判定
                            result = (character.direction == (int)paramList[2]);
                        }
                        break;
                    case 7: // ゴールドの条件判定
                        // 条件の種類で判定
                        if ((int)paramList[2] == 0)
                        {
                            // The third parameter 0 tests 'at least' the amount, and any other
                            // value tests 'at most'.
                            result = (Globals.game_party.gold >= (int)paramList[1]);
                        }
                        else
                        {
                            result = (Globals.game_party.gold <= (int)paramList[1]);
                        }
                        break;
                    case 8: // アイテムの条件判定
                        // 条件の種類で判定
                        result = (Globals.game_party.has_item(Globals.data_items[(int)paramList[1] - 1]));
                        break;
                    case 9: // 武器の条件判定
                        // The bool parameter is passed to has_item along with the weapon.
                        result = (Globals.game_party.has_item(Globals.data_weapons[(int)paramList[1] - 1], (bool)paramList[2]));
                        break;
                    case 10: // 防具の条件判定
                        result = (Globals.game_party.has_item(Globals.data_armors[(int)paramList[1] - 1], (bool)paramList[2]));
                        break;
                    case 11: // ボタンの条件判定
                        // The parameter's string form is turned into an input command, and the
                        // result is whether it is currently pressed.
                        result = Globals.Input.press(InputHelper.CommandFromString(paramList[1].ToString()));
                        break;
                    case 12: // スクリプトの条件判定
                        // Passed to c_eval, which handles a leading '!' and a small set of
                        // keywords. Any other text is false.
                        result = c_eval((string)paramList[1]);
                        break;
                    case 13: // 乗物に乗っている
                        result = (Globals.game_player.vehicle_type == (int)paramList[1]);
                        break;
                }
            }
            catch (NullReferenceException e)
            {
                // Only null references are wrapped with the parameter list and ids. Invalid casts
                // and out-of-range indexes propagate unchanged.
                string gargs = string.Join(",", paramList.Select(x => x.ToString()));
                throw new Exception(string.Format("Error evaluating expression, command_111 paramlist is : {0}, mapid is {1}, event_id is {2}", gargs, map_id, event_id), e);
            }

            // インデックスが変更されている場合
            if (index != new_index)
            {
                // インデックスを進めて処理終了
                index++;
                // The frame ends one line past the place the evaluation moved index to, and no
                // branch entry is written.
                return false;
            }
            // ブランチ情報を、判定結果の値でセット
            branch[indent] = result ? 1 : 0;
            // 条件が一致する場合
            if (result)
            {
                // ブランチ情報を破棄
                branch.Remove(indent);
                // 条件が一致しない場合に分岐
            }
            else
            {
                // A false condition skips this block, and update continues at the next line with
                // the same indent.
                return command_skip();
            }
            return true;
        }
        //［そうでない場合］
        public bool command_411(params object[] paramList)
        {
            // 現在行のインデントのブランチ番号が条件「真」だった場合
            if (branch.ContainsKey(indent) && (branch[indent] == 0))
            {
                // ブランチ情報を破棄
                branch.Remove(indent);
                return true;
            }
            return command_skip();
        }
        //ループ
        public bool command_112(params object[] paramList)
        {
            // The loop start does nothing. command_413 finds it again by matching indent.
            return true;
        }
        //［繰り返し］
        public bool command_413(params object[] paramList)
        {
            // インデントの位置を現在行のインデントと等しくなるまで戻す
            do
            {
                // Walks back to the nearest earlier line at the 413's own indent, which is the
                // matching 112. With 112 at index 10 (indent 1), a body at 11 to 14 (indent 2) and
                // 413 at 15, index stops at 10, and update then runs 11.
                index--;
            } while (list[index].indent != indent);
            return true;
        }
        //ループを抜ける
        public bool command_113(params object[] paramList)
        {
            // 現在のインデントの対応する［繰り返し］までループさせる
            do
            {
                // Scans forward for a 413 that is shallower than this break's own indent.
                index++;
                // 起動時イベントに対するループ停止処理は意味ない
                if (index >= list.Length - 1)
                {
                    // When the scan reaches the last line, it stops there; update's increment then
                    // ends the list.
                    return true;
                }
            } while (list[index].code != 413 || list[index].indent >= indent);
            return true;
        }
        //イベント処理の終了
        public bool command_115(params object[] paramList)
        {
            // イベント処理を終了
            command_end();
            // Returns false so nothing else runs this frame. list is already null, so a main
            // interpreter picks its next event on the following update.
            return false;
        }
        //コモンイベントの処理
        public bool command_117(params object[] paramList)
        {
            // コモンイベントを取得
            int commonId = (int)paramList[0];
            // Common event ids are 1-based. A null entry means nothing is started, and execution
            // just moves on.
            CommonEvent event_ = Globals.data_common_events[commonId - 1];
            // コモンイベントが存在する場合
            if (event_ != null)
            {
                // 子インタプリタ作成しセットアップ
                child_interpreter = new Game_Interpreter(depth + 1);
                // The caller's event_id is passed down, so self switches and 'this event' inside
                // the common event refer to the event that called it.
                child_interpreter.setup(event_.list, event_id, event_.id);
            }
            // Returns true, so update advances past this line, loops, and starts updating the
            // child in the same frame.
            return true;
        }
        //［ラベル］
        public bool command_118(params object[] paramList)
        {
            // A label does nothing by itself. command_119 searches for it by name.
            return true;
        }
        //［ラベルジャンプ］
        public bool command_119(params object[] paramList)
        {
            string label_name = (string)paramList[0];
            // 現在実行中のリスト内を検索
            for (int i = 0; i < list.Length; i++)
            {
                // ［ラベル］検出の場合
                if (list[i].code == 118)
                {
                    if ((string)((object[])list[i].parameters)[0] == label_name)
                    {
                        index = i;
                        break;
                    }
                }
            }
            // An unknown label changes nothing, and execution continues after the jump.
            return true;
        }
        //スイッチの操作
        public bool command_121(params object[] paramList)
        {
            // 指定した範囲のスイッチの ON / OFF を変更
            int start = (int)paramList[0];
            int end = (int)paramList[1];
            int value = (int)paramList[2];
            // The range is inclusive: start 3, end 5 and value 1 turn switches 3, 4 and 5 off. A
            // value of 0 turns them on.
            for (int i = start; i <= end; i++)
            {
                Globals.game_switches[i] = (value == 0);
            }
            // マップをリフレッシュに設定
            Globals.game_map.need_refresh = true;
            return true;
        }

        //変数の操作
        public bool command_122(params object[] paramList)
        {
            // Stays 0 when the operand type or sub-kind below matches no case.
            int value = 0; // 操作する値

            // オペランドの設定値で分岐
            switch ((int)paramList[3])
            {
                case 0: // 定数
                    value = ((int)paramList[4]);
                    break;
                case 1: // 変数
                    value = Globals.game_variables[(int)paramList[4]];
                    break;
                case 2: // 乱数
                    // n counts the values from the fourth parameter to the fifth, inclusive: 5 and
                    // 8 give n = 4. A range given in reverse gives n <= 0, and value stays 0.
                    int n = ((int)paramList[5]) - ((int)paramList[4]) + 1;
                    if (n > 0)
                    {
                        value = ((int)paramList[4]) + Globals.rangen.Next(n);
                    }
                    break;
                case 3: // アイテム
                    // The party's count of the item, with the item id 1-based into data_items.
                    value = Globals.game_party.item_number(Globals.data_items[(int)paramList[4] - 1]);
                    break;
                case 4: // アクター
                    // アクターを取得
                    Game_Actor actor = Globals.game_actors[(int)paramList[4]];
                    if (actor != null)
                    {
                        switch ((int)paramList[5])
                        {
                            case 0: // レベル
                                value = (actor.level);
                                break;
                            case 1: // EXP
                                value = (actor.exp);
                                break;
                            case 2: // HP
                                value = (actor.hp);
                                break;
                            case 3: // MP
                                value = (actor.mp);
                                break;
                            case 4: // 最大 HP
                                value = (actor.maxhp);
                                break;
                            case 5: // 最大 MP
                                value = (actor.maxmp);
                                break;
                            case 6: // 攻撃力
                                value = (actor.atk);
                                break;
                            case 7: // 防御力
                                value = (actor.def);
                                break;
                            case 8: // 知力
                                value = (actor.spi);
                                break;
                            case 9: // 俊敏性
                                value = (actor.agi);
                                break;
                        }
                    }
                    break;
                case 5: // 敵キャラ
                    // 敵キャラを取得
                    Game_Enemy enemy = (Game_Enemy)Globals.game_troop.members()[(int)paramList[4]];
                    if (enemy != null)
                    {
                        switch ((int)paramList[5])
                        {
                            case 0: // HP
                                value = (enemy.hp);
                                break;
                            case 1: // MP
                                value = (enemy.mp);
                                break;
                            case 2: // 最大 HP
                                value = (enemy.maxhp);
                                break;
                            case 3: // 最大 MP
                                value = (enemy.maxmp);
                                break;
                            case 4: // 攻撃力
                                value = (enemy.atk);
                                break;
                            case 5: // 防御力
                                value = (enemy.def);
                                break;
                            case 6: // 知力
                                value = (enemy.spi);
                                break;
                            case 7: // 俊敏性
                                value = (enemy.agi);
                                break;
                        }
                    }
                    break;
                case 6: // キャラクター
                    // キャラクターを取得
                    Game_Character character = get_character((int)paramList[4]);
                    if (character != null)
                    {
                        switch ((int)paramList[5])
                        {
                            case 0: // X 座標
                                value = (character.x);
                                break;
                            case 1: // Y 座標
                                value = (character.y);
                                break;
                            case 2: // 向き
                                value = (character.direction);
                                break;
                            case 3: // 画面 X 座標
                                value = (character.screen_x);
                                break;
                            case 4: // 画面 Y 座標
                                value = (character.screen_y);
                                break;
                        }
                    }
                    break;
                case 7: // その他
                    switch ((int)paramList[4])
                    {
                        case 0: // マップ ID
                            value = (Globals.game_map.map_id);
                            break;
                        case 1: // パーティ人数
                            value = (Globals.game_party.members().Count);
                            break;
                        case 2: // ゴールド
                            value = (Globals.game_party.gold);
                            break;
                        case 3: // 歩数
                            value = (Globals.game_party.steps);
                            break;
                        case 4: // プレイ時間 (秒)
                            // Play time in whole seconds, from the frame counter divided by the
                            // frame rate.
                            value = (Globals.Graphics.frame_count / Globals.Graphics.frame_rate);
                            break;
                        case 5: // タイマー (秒)
                            value = (Globals.game_system.timer / Globals.Graphics.frame_rate);
                            break;
                        case 6: // セーブ回数
                            value = (Globals.game_system.save_count);
                            break;
                    }
                    break;
            }
            /*
              指定した範囲の変数に
               value を変更 : operate_toggle==0
               value を加算 : operate_toggle==1
               value を減算 : operate_toggle==2
               value を乗算 : operate_toggle==3
               value を徐算 : operate_toggle==4
               value	で剰余 : operate_toggle==5
            */
            for (int i = (int)paramList[0]; i <= (int)paramList[1]; i++)
            {
                switch ((int)paramList[2])
                {
                    case 0: // 代入
                        Globals.game_variables[i] = value;
                        break;
                    case 1: // 加算
                        Globals.game_variables[i] += value;
                        break;
                    case 2: // 減算
                        Globals.game_variables[i] -= value;
                        break;
                    case 3: // 乗算
                        Globals.game_variables[i] *= value;
                        break;
                    case 4: // 除算
                        // A divisor of 0 leaves the variable unchanged for both division and
                        // remainder.
                        if (value == 0)
                        {
                            break;  // ゼロ除算対策
                        }
                        Globals.game_variables[i] /= value;
                        break;
                    case 5: // 剰余
                        if (value == 0)
                        {
                            break;  // ゼロ除算対策
                        }
                        Globals.game_variables[i] %= value;
                        break;
                }
            }
            // マップをリフレッシュに設定
            Globals.game_map.need_refresh = true;
            return true;
        }

        //セルフスイッチの操作
        public bool command_123(params object[] paramList)
        {
            // Without an originating event, nothing is stored, but the refresh below is still
            // requested.
            if (original_event_id > 0)
            {
                var selfSwitchKey = new SelfSwitchKey();
                selfSwitchKey.mapId = map_id;
                selfSwitchKey.eventId = original_event_id;
                selfSwitchKey.character = ((string)paramList[0]).ToCharArray()[0];
                // The second parameter 0 sets the switch ON, and any other value sets it OFF.
                Globals.game_self_switches.setData(selfSwitchKey, ((int)paramList[1] == 0));

                //If you are operating an SS in the map that is currently being played, update the component
                if (Globals.game_map.map_id == map_id)
                {
                    if (Globals.game_map.events.ContainsKey(original_event_id))
                    {
                        // Uses the ASCII value of the letter: 'A' (65) maps to slot 4 and 'D' to
                        // slot 7, keeping the live event's array in step with the stored value.
                        Globals.game_map.events[original_event_id].selfSwitches[selfSwitchKey.character - 65 + 4] = ((int)paramList[1] == 0);
                    }
                }
            }
            // マップをリフレッシュに設定
            Globals.game_map.need_refresh = true;
            return true;
        }
        //［タイマーの操作］
        public bool command_124(params object[] paramList)
        {
            // 操作の設定でスタートする場合
            if ((int)paramList[0] == 0)
            {
                // タイマー時間を設定 / タイマーをスタートに設定
                Globals.game_system.timer = (int)paramList[1] * Globals.Graphics.frame_rate;
                Globals.game_system.timer_working = true;
            }
            // 操作の設定でストップする場合
            if ((int)paramList[0] == 1)
            {
                // タイマーをスタートに設定
                Globals.game_system.timer_working = false;
            }
            return true;
        }
        //お金の増減
        public bool command_125(params object[] paramList)
        {
            // オペランド値と増減から値を求める
            int value = operate_value((int)paramList[0], (int)paramList[1], (int)paramList[2]);
            // お金を増減
            Globals.game_party.gain_gold(value);
            return true;
        }
        //アイテムの増減
        public bool command_126(params object[] paramList)
        {
            // オペランドと、
            //     0: 定数
            //     1: 変数
            //  増減から増やす値を求める       
            int value = operate_value((int)paramList[1], (int)paramList[2], (int)paramList[3]);
            // アイテムの増減
            Globals.game_party.gain_item(Globals.data_items[(int)paramList[0] - 1], value);
            // アイテムの増加数合計を加算
            if (value > 0)
            {
                // Only gains are added to the statistic; losses leave it unchanged.
                Globals.game_party.stats.items_obtained += value;
            }
            // マップをリフレッシュに設定
            Globals.game_map.need_refresh = true;
            return true;
        }
        //武器の増減
        public bool command_127(params object[] paramList)
        {
            // オペランドと、
            //     0: 定数
            //     1: 変数
            //  増減から増やす値を求める
            int value = operate_value((int)paramList[1], (int)paramList[2], (int)paramList[3]);
            // 武器の増減
            if (paramList.Length > 4)
            {
                Globals.game_party.gain_item(Globals.data_weapons[(int)paramList[0] - 1], value, (bool)paramList[4]);
            }
            else
            {
                Globals.game_party.gain_item(Globals.data_weapons[(int)paramList[0] - 1], value);
            }
            // 武器の増加数合計を加算
            if (value > 0)
            {
                Globals.game_party.stats.items_obtained += value;
            }
            return true;
        }
        //防具の増減
        public bool command_128(params object[] paramList)
        {
            // オペランドと、
            //     0: 定数
            //     1: 変数
            //  増減から増やす値を求める
            int value = operate_value((int)paramList[1], (int)paramList[2], (int)paramList[3]);
            // 防具の増減
            if (paramList.Length > 4)
            {
                Globals.game_party.gain_item(Globals.data_armors[(int)paramList[0] - 1], value, (bool)paramList[4]);
            }
            else
            {
                Globals.game_party.gain_item(Globals.data_armors[(int)paramList[0] - 1], value);
            }
            // 防具の増加数合計を加算
            if (value > 0)
            {
                Globals.game_party.stats.items_obtained += value;
            }
            return true;
        }
        //パーティメンバーの入れ替え
        public bool command_129(params object[] paramList)
        {
            // 指定 ID のアクターを取得
            if (Globals.game_actors[(int)paramList[0]] != null)
            {
                // 状態の設定で処理が分岐
                if ((int)paramList[1] == 0)
                {
                    // レベル再設定フラグが立っている場合
                    if ((int)paramList[2] == 1)
                    {
                        // アクターのレベルをセットアップ
                        Globals.game_actors[(int)paramList[0]].setup((int)paramList[0]);
                    }
                    // パーティに追加
                    Globals.game_party.add_actor((int)paramList[0]);
                    // パーティから外す
                }
                else
                {
                    Globals.game_party.remove_actor((int)paramList[0]);
                }
                // マップをリフレッシュに設定
                Globals.game_map.need_refresh = true;
                // Both flags are set so event pages and party character sprites are rebuilt after
                // the change.
                Globals.game_map.spriteset_need_character_refresh = true;
            }
            return true;
        }
        //戦闘BGM の変更
        public bool command_132(params object[] paramList)
        {
            // The parameter is cast directly to the stored audio object.
            Globals.game_system.battle_bgm = (BGM)paramList[0];
            return true;
        }
        //戦闘終了 ME の変更
        public bool command_133(params object[] paramList)
        {
            Globals.game_system.battle_end_me = (RPG.ME)paramList[0];
            return true;
        }
        //セーブ禁止の設定
        public bool command_134(params object[] paramList)
        {
            // 0 disables saving, and any other value allows it.
            if ((int)paramList[0] == 0)
            {
                Globals.game_system.save_disabled = true;
            }
            else
            {
                Globals.game_system.save_disabled = false;
            }
            return true;
        }
        //メニュー許可の設定
        public bool command_135(params object[] paramList)
        {
            // 0 disables the menu, and any other value allows it.
            if ((int)paramList[0] == 0)
            {
                Globals.game_system.menu_disabled = true;
            }
            else
            {
                Globals.game_system.menu_disabled = false;
            }
            return true;
        }
        //エンカウント禁止の設定
        public bool command_136(params object[] paramList)
        {
            // 0 disables encounters, and any other value allows them.
            if ((int)paramList[0] == 0)
            {
                Globals.game_system.encounter_disabled = true;
            }
            else
            {
                Globals.game_system.encounter_disabled = false;
            }
            // エンカウント数をリセット
            Globals.game_player.make_encounter_count();
            return true;
        }
        //場所移動
        public bool command_201(params object[] paramList)
        {
            // 戦闘中の場合
            if (Globals.game_temp.in_battle)
            {
                // Ignored in battle, and the next command runs at once.
                return true;
            }
            // プレイヤースプライトが転送中
            // or メッセージが表示中の場合
            if (Globals.game_player.transfer || Globals.game_message.visible)
            {
                // Returns false without advancing, so the same transfer is retried each frame
                // until the previous one and any message are done.
                return false;
            }
            int map_id;
            int x;
            int y;
            // The first parameter 0 means map id and coordinates are literals; otherwise they are
            // variable ids.
            if ((int)paramList[0] == 0)
            {
                // 直接指定
                map_id = (int)paramList[1];
                x = (int)paramList[2];
                y = (int)paramList[3];
            }
            else
            {
                // 変数指定
                map_id = Globals.game_variables[(int)paramList[1]];
                x = Globals.game_variables[(int)paramList[2]];
                y = Globals.game_variables[(int)paramList[3]];
            }
            // プレイヤー転送を予約
            Globals.game_player.reserve_transfer(map_id, x, y, (int)paramList[4]);
            // インデックスを更新
            index++;
            return false;

        }
        //乗り物の位置設定
        public bool command_202(params object[] paramList)
        {
            int x;
            int y;
            int d;
            // The second parameter 0 gives literal coordinates and direction; otherwise they are
            // variable ids.
            if ((int)paramList[1] == 0)
            {
                // 直接指定
                x = (int)paramList[2];
                y = (int)paramList[3];
                d = (int)paramList[4];
            }
            else
            {
                // 変数指定
                x = Globals.game_variables[(int)paramList[2]];
                y = Globals.game_variables[(int)paramList[3]];
                d = Globals.game_variables[(int)paramList[4]];
            }
            // Vehicle 0 is the boat, 1 the ship, and any other value the airship.
            if ((int)paramList[0] == 0)
            {
                Globals.game_map.boat.set_location(x, y, d);
            }
            else if ((int)paramList[0] == 1)
            {
                Globals.game_map.ship.set_location(x, y, d);
            }
            else
            {
                Globals.game_map.airship.set_location(x, y, d);
            }
            return true;
        }
        //イベントの位置設定
        public bool command_203(params object[] paramList)
        {
            // キャラクターを取得
            Game_Character character = get_character((int)paramList[0]);
            if (character != null)
            {
                // 何を元に位置を取得するか
                if ((int)paramList[1] == 0)
                {
                    // 直接指定
                    character.moveto((int)paramList[2], (int)paramList[3]);
                }
                else if ((int)paramList[1] == 1)
                {
                    int value_x = Globals.game_variables[(int)paramList[2]];
                    int value_y = Globals.game_variables[(int)paramList[3]];
                    character.moveto(value_x, value_y);
                }
                else
                {
                    // 位置を交換する
                    int old_x = character.x;
                    int old_y = character.y;
                    Game_Character character2 = get_character((int)paramList[2]);
                    if (character2 != null)
                    {
                        character.moveto(character2.x, character2.y);
                        character2.moveto(old_x, old_y);
                    }
                }
                // 向きの変更
                switch ((int)paramList[4])
                {
                    case 8:// 上
                        character.turn_up();
                        break;
                    case 6:// 右
                        character.turn_right();
                        break;
                    case 2:// 下
                        character.turn_down();
                        break;
                    case 4:// 左
                        character.turn_left();
                        break;
                }
            }
            return true;
        }
        //マップのスクロール
        public bool command_204(params object[] paramList)
        {
            // 戦闘中なら何もしない
            if (Globals.game_temp.in_battle)
            {
                return true;
            }
            // マップのスクロール中なら、このインタプリタは終了
            if (Globals.game_map.scrolling)
            {
                // Returns false without advancing, so this scroll waits until the current one
                // finishes.
                return false;
            }
            // マップスクロールの開始
            Globals.game_map.start_scroll((int)paramList[0], (int)paramList[1], (int)paramList[2]);
            return true;
        }
        //移動ルートの設定
        public bool command_205(params object[] paramList)
        {

            // マップを更新
            if (Globals.game_map.need_refresh)
            {
                // Refreshed first so get_character resolves against the current events.
                Globals.game_map.refresh();
            }
            Game_Character character = get_character((int)paramList[0]);
            if (character != null)
            {
                character.force_move_route((RPG.MoveRoute)paramList[1]);
                // ウェイト中
                if (((MoveRoute)paramList[1]).wait)
                {
                    moving_character = character;
                }
            }
            return true;
        }

        //乗り物の GET/OFF
        public bool command_206(params object[] paramList)
        {
            Globals.game_player.get_on_off_vehicle();
            return true;
        }
        //透明状態の設定
        public bool command_211(params object[] paramList)
        {
            // プレーヤーの透明状態を更新
            if ((int)paramList[0] == 0)
            {
                Globals.game_player.transparent = true;
            }
            else
            {
                Globals.game_player.transparent = false;
            }
            return true;
        }
        //アニメーションの表示
        public bool command_212(params object[] paramList)
        {
            // キャラクターを取得
            Game_Character character = get_character((int)paramList[0]);
            if (character != null)
            {
                // Sets the character's animation_id and returns at once; playing the animation is
                // left to other code.
                character.animation_id = (int)paramList[1];
            }
            return true;
        }
        //吹き出しアイコン
        public bool command_213(params object[] paramList)
        {
            // キャラクターを取得
            Game_Character character = get_character((int)paramList[0]);
            if (character != null)
            {
                character.balloon_id = (int)paramList[1];
            }
            return true;
        }
        //イベントの一時消去
        public bool command_214(params object[] paramList)
        {
            // The event is looked up in Globals.game_set.events by event_id; nothing happens when
            // event_id is 0.
            if (event_id > 0)
            {
                Globals.game_set.events[event_id].erase();
            }
            // Advances past itself and ends the frame, so the rest of the list runs on the next
            // update.
            index++;
            return false;
        }
        //画面のフェードアウト
        public bool command_221(params object[] paramList)
        {
            // メッセージが表示中の場合
            if (Globals.game_message.visible)
            {
                // Waits while a message is visible, without advancing.
                return false;
            }
            // フェードアウトを開始
            Globals.Graphics.fadeout(30);
            // The wait matches the 30-frame fade, so the next command starts after the fade ends.
            wait_count = 30;
            return true;
        }
        //画面のフェードイン
        public bool command_222(params object[] paramList)
        {
            // メッセージが表示中の場合
            if (Globals.game_message.visible)
            {
                return false;
            }
            // フェードインを開始
            Globals.Graphics.fadein(30);
            wait_count = 30;
            return true;
        }
        //画面の色調変更
        public bool command_223(params object[] paramList)
        {
            // アニメーションの開始
            screen.start_tone_change((RPG.MyTone)paramList[0], (int)paramList[1]);
            // ウェイト設定が有効な場合
            if ((bool)paramList[2])
            {
                // ウェイト用の変数に効果時間を設定
                wait_count = (int)paramList[1];
            }
            return true;
        }
        //画面のフラッシュ
        public bool command_224(params object[] paramList)
        {
            // フラッシュの色をコピー
            MyColor c = (MyColor)paramList[0];
            // A new MyColor is built from the parameter's components, so the screen gets its own
            // object instead of the one stored in the command.
            MyColor color = new MyColor(c.red, c.green, c.blue, c.alpha);
            // アニメーションの開始
            screen.start_flash(color, (int)paramList[1]);
            // ウェイト設定が有効な場合
            if ((bool)paramList[2])
            {
                // ウェイト用の変数に効果時間を設定
                wait_count = (int)paramList[1];
            }
            return true;
        }
        //画面のシェイク
        public bool command_225(params object[] paramList)
        {
            // アニメーションの開始
            screen.start_shake((int)paramList[0], (int)paramList[1], (int)paramList[2]);
            // ウェイト設定が有効な場合
            if ((bool)paramList[3])
            {
                // ウェイト用の変数に効果時間を設定
                wait_count = (int)paramList[2];
            }
            return true;
        }
        //ウェイト
        public bool command_230(params object[] paramList)
        {
            // ウェイト用の変数にウェイトを設定
            wait_count = (int)paramList[0];
            return true;
        }
        //ピクチャの表示
        public bool command_231(params object[] paramList)
        {
            int x;
            int y;
            if ((int)paramList[3] == 0)
            {
                // Literal coordinates are shifted only when the map display origin is negative.
                // For example, display_x of -64 gives Min(-64, 0) / 8 = -8, and x becomes the
                // parameter plus 8. Variable coordinates are not shifted.
                x = (int)paramList[4] - System.Math.Min(Globals.game_map.display_x, 0) / 8;// x座標
                y = (int)paramList[5] - System.Math.Min(Globals.game_map.display_y, 0) / 8;// Y座標
            }
            else
            {
                x = Globals.game_variables[(int)paramList[4]];
                y = Globals.game_variables[(int)paramList[5]];
            }
            // ピクチャの作成
            screen.pictures[(int)paramList[0]].show(
                (string)paramList[1],   // ファイル名
                (int)paramList[2],      // 開始原点
                x,      // x座標
                y,      // Y座標
                (int)paramList[6],      // 拡大率 x
                (int)paramList[7],      // 拡大率 Y
                (int)paramList[8],      // 不透明度
                (int)(paramList[9])// 合成方法
            );
            return true;
        }
        //ピクチャの移動
        public bool command_232(params object[] paramList)
        {
            int x;
            int y;
            // The third parameter 0 gives literal coordinates; otherwise they are variable ids.
            if ((int)paramList[2] == 0)
            {
                x = (int)paramList[3];
                y = (int)paramList[4];
            }
            else
            {
                x = Globals.game_variables[(int)paramList[3]];
                y = Globals.game_variables[(int)paramList[4]];
            }
            // ピクチャの移動
            screen.pictures[(int)paramList[0]].move(
                (int)paramList[1],  // 開始原点
                x,      // x座標
                y,      // y座標
                (int)paramList[5],  // 拡大率 x
                (int)paramList[6],  // 拡大率 Y
                (int)paramList[7],  // 不透明度
                (int)paramList[8],  // 移動時間
                (int)paramList[9]   // 合成方法
            );
            // ウェイト設定が有効な場合
            if ((bool)paramList[10])
            {
                // ウェイト用の変数に効果時間を設定
                wait_count = (int)paramList[9];
            }
            return true;
        }
        //ピクチャの回転
        public bool command_233(params object[] paramList)
        {
            // ピクチャの回転
            screen.pictures[(int)paramList[0]].rotate((int)paramList[1]);
            return true;
        }
        //ピクチャの色調変更
        public bool command_234(params object[] paramList)
        {
            // ピクチャの色調変更
            screen.pictures[(int)paramList[0]].start_tone_change(new Microsoft.Xna.Framework.Color((paramList[1] as MyTone).ToVector4()), (int)paramList[2]);
            // ウェイト設定が有効な場合
            if ((bool)paramList[3])
            {
                // ウェイト用の変数に効果時間を設定
                wait_count = (int)paramList[2];
            }
            return true;
        }
        //ピクチャの消去
        public bool command_235(params object[] paramList)
        {
            // Only picture numbers below 20 are erased; larger numbers are ignored.
            if ((int)paramList[0] < 20)
            {
                screen.pictures[(int)paramList[0]].erase();
            }
            return true;
        }
        //天候の設定
        public bool command_236(params object[] paramList)
        {
            // 戦闘中の場合
            if (Globals.game_temp.in_battle)
            {
                // Ignored in battle.
                return true;
            }
            // 天候の効果をスタート
            screen.weather((int)paramList[0], (int)paramList[1], (int)paramList[2]);
            if ((bool)paramList[3])
            {
                wait_count = ((int)paramList[2]);
            }
            return true;
        }
        //BGM の演奏
        public bool command_241(params object[] paramList)
        {
            ((BGM)paramList[0]).play();
            return true;
        }
        //BGM のフェードアウト
        public bool command_242(params object[] paramList)
        {
            // The parameter is multiplied by 1000 before it is passed on: 5 becomes 5000.
            BGM.fade((int)paramList[0] * 1000);
            return true;
        }
        //BGS の演奏
        public bool command_245(params object[] paramList)
        {
            ((BGS)paramList[0]).play();
            return true;
        }
        //BGS のフェードアウト
        public bool command_246(params object[] paramList)
        {
            // BGS のフェードアウト
            BGS.fade((int)paramList[0] * 1000);
            return true;
        }
        //ME の演奏
        public bool command_249(params object[] paramList)
        {
            ((RPG.ME)paramList[0]).play();
            return true;
        }
        //SE の演奏
        public bool command_250(params object[] paramList)
        {
            ((RPG.SE)paramList[0]).play();
            return true;
        }
        //SE の停止
        public bool command_251(params object[] paramList)
        {
            // Stops sound effects through a static call, with no parameters.
            RPG.SE.Stop();
            return true;
        }
        /// <summary>
        /// バトルの処理
        /// <param name="paramList"></param>
        /// </summary>
        /// <returns></returns>
        public bool command_301(params object[] paramList)
        {
            // 戦闘中の場合
            if (Globals.game_temp.in_battle)
            {
                // Ignored when already in battle.
                return true;
            }
            int troop_id;
            if ((int)paramList[0] == 0)
            {
                // 直接指定
                troop_id = (int)paramList[1];
            }
            else
            {
                // 変数で指定
                troop_id = Globals.game_variables[(int)paramList[1]];
            }
            // 不正な敵キャラのID (0. など) の場合
            if (Globals.data_troops[troop_id - 1] != null)
            {
                // 敵キャラグループのセットアップ
                Globals.game_troop.setup(troop_id);
                // 逃走 / 敗北の設定
                Globals.game_troop.can_escape = (bool)paramList[2];
                Globals.game_troop.can_lose = (bool)paramList[3];
                // 次の戦闘結果を記録するクロージャを、戦闘呼び出し時にセットする（正直いらんやろ）
                Globals.game_temp.battle_proc += new Action<int>((int n) => { branch[indent] = n; });
                // シーン設定はキューしているだけで、ここでは切り替えが起こらない
                Globals.game_temp.next_scene = "battle";
            }
            // Advances past itself and returns false; the queued scene then holds update until the
            // change is made.
            index++;
            return false;
        }
        //［勝利の場合］
        public bool command_601(params object[] paramList)
        {
            // 現在行のインデントのブランチ番号が勝利だった場合
            if (branch.ContainsKey(indent) && (branch[indent] == 0))
            {
                // ブランチ情報を破棄
                branch.Remove(indent);
                return true;
                // 条件が一致しない場合に分岐
            }
            else
            {
                return command_skip();
            }
        }
        //［逃走の場合］
        public bool command_602(params object[] paramList)
        {
            // 現在行のインデントの対応付けられたブランチ番号が逃走だった場合
            if (branch.ContainsKey(indent) && (branch[indent] == 1))
            {
                // ブランチ情報を破棄
                branch.Remove(indent);
                return true;
                // 条件が一致しない場合に分岐
            }
            else
            {
                return command_skip();
            }
        }
        //［敗北の場合］
        public bool command_603(params object[] paramList)
        {
            // 現在のインデントの対応する先のブランチ番号が敗北だった場合
            if (branch.ContainsKey(indent) && (branch[indent] == 2))
            {
                // ブランチ情報を破棄
                branch.Remove(indent);
                return true;
                // 条件が一致しない場合に分岐
            }
            else
            {
                return command_skip();
            }
        }
        //ショップの処理
        public bool command_302(params object[] paramList)
        {
            // ショップ画面に遷移
            Globals.game_temp.next_scene = "shop";
            // 商品項目の一覧をリストにセット
            Globals.game_temp.shop_goods = new List<int[]>();
            // The command's own two parameters form the first entry of the goods list.
            Globals.game_temp.shop_goods.Add(new int[] { (int)paramList[0], (int)paramList[1] });
            // 買い取りのみの設定
            Globals.game_temp.shop_purchase_only = (bool)paramList[2];
            // Each 605 line that follows adds one more entry. index ends on the first line that is
            // not a 605.
            while (true)
            {
                index++;
                if (list[index].code == 605) // ショップ 2 行目以降
                {
                    Globals.game_temp.shop_goods.Add(new int[] {
					   (int)((object[])list[index].parameters)[0],
					   (int)((object[])list[index].parameters)[1]});
                }
                else
                {
                    break;
                }
            }
            // Returns false with index on the line after the goods, which runs once the queued
            // shop scene has come and gone.
            return false;
        }
        //名前入力の処理
        public bool command_303(params object[] paramList)
        {
            // The actor id is 1-based into data_actors. A missing actor queues no scene, but the
            // command still advances.
            if (Globals.data_actors[(int)paramList[0] - 1] != null)
            {
                // ネーム入力画面に遷移
                Globals.game_temp.next_scene = "name";
                // アクターを設定
                Globals.game_temp.name_actor_id = (int)paramList[0];
                // 最大文字数
                Globals.game_temp.name_max_char = (int)paramList[1];
            }
            index++;
            return false;
        }
        /// <summary>
        /// HPの増減
        /// </summary>
        /// <param name="paramList"></param>
        /// <returns></returns>
        public bool command_311(params object[] paramList)
        {
            // The amount comes from parameters 1 to 3, and the targets from parameter 0 through
            // iterate_actor_id.
            int value = operate_value((int)paramList[1], (int)paramList[2], (int)paramList[3]);

            // 対象アクターを順に操作
            foreach (Game_Actor actor in iterate_actor_id((int)paramList[0]))
            {
                int old_hp = actor.hp;
                // 戦闘不能ではない場合
                if (!(actor.dead))
                {
                    // HP を変更 ( 戦闘不能を許可する場合は 0 まで、
                    // そうでない場合は 1 まで減らす )
                    if (!((bool)paramList[4]) && (actor.hp + value <= 0))
                    {
                        actor.hp = 1;
                    }
                    else
                    {
                        actor.hp += value;
                    }
                    actor.perform_collapse();
                    if (Globals.scene is Scene_Map)
                    {
                        ((Scene_Map)Globals.scene).show_hp_change(actor.hp - old_hp, actor.index);
                    }
                }
            }
            // 全滅した場合
            if (Globals.game_party.all_dead)
            {
                // ゲームオーバー画面に遷移
                Globals.game_temp.next_scene = "gameover";
            }
            return true;
        }
        /// <summary>
        /// MPの増減
        /// </summary>
        /// <param name="paramList"></param>
        /// <returns></returns>
        public bool command_312(params object[] paramList)
        {
            // オペランドと増減から値を求める
            int value = operate_value((int)paramList[1], (int)paramList[2], (int)paramList[3]);

            // 対象アクターを順に操作
            foreach (Game_Actor actor in iterate_actor_id((int)paramList[0]))
            {
                // MP を変更
                actor.mp += value;
            }
            return true;
        }
        /// <summary>
        /// ステートの変更
        /// </summary>
        /// <param name="paramList"></param>
        /// <returns></returns>
        public bool command_313(params object[] paramList)
        {
            // 対象アクターを順に操作
            foreach (Game_Actor actor in iterate_actor_id((int)paramList[0]))
            {
                // 操作種類
                if ((int)paramList[1] == 0)
                {
                    // ステートを加える
                    actor.add_state((int)paramList[2], null);
                    actor.perform_collapse();
                }
                else
                {
                    // ステートを消去
                    actor.remove_state((int)paramList[2], null);
                }
            }
            return true;
        }

        public bool command_314(params object[] paramList)
        {
            // 対象アクターを順に操作
            foreach (Game_Actor actor in iterate_actor_id((int)paramList[0]))
            {
                // 全回復
                actor.recover_all();
            }
            return true;
        }
        //EXP の増減
        public bool command_315(params object[] paramList)
        {
            int value = operate_value((int)paramList[1], (int)paramList[2], (int)paramList[3]);
            // 対象アクターを順に操作
            foreach (Game_Actor actor in iterate_actor_id((int)paramList[0]))
            {
                // The fifth parameter is passed as the bool argument of gain_exp.
                actor.gain_exp(value, (bool)paramList[4]);
            }
            return true;
        }
        //レベルの増減
        public bool command_316(params object[] paramList)
        {
            int value = operate_value((int)paramList[1], (int)paramList[2], (int)paramList[3]);
            // 対象アクターを順に操作
            foreach (Game_Actor actor in iterate_actor_id((int)paramList[0]))
            {
                // The new level is the current one plus the operated value, so a negative value
                // lowers it.
                actor.change_level(actor.level + value, (bool)paramList[4]);
            }
            return true;
        }
        //パラメータの増減
        public bool command_317(params object[] paramList)
        {
            // Uses a single actor by id. The amount comes from parameters 2 to 4, and the stat
            // selector is parameter 1.
            int value = operate_value((int)paramList[2], (int)paramList[3], (int)paramList[4]);
            Game_Actor actor = Globals.game_actors[(int)paramList[0]];
            if (actor != null)
            {
                // パラメータの操作を選択
                switch ((int)paramList[1])
                {
                    case 0: // 最大 HP
                        actor.maxhp += value;
                        break;
                    case 1: // 最大 MP
                        actor.maxmp += value;
                        break;
                    case 2: // 攻撃力
                        actor.atk += value;
                        break;
                    case 3: // 防御力
                        actor.def += value;
                        break;
                    case 4: // 知力
                        actor.spi += value;
                        break;
                    case 5: // 俊敏性
                        actor.agi += value;
                        break;
                }
            }
            return true;
        }
        /// <summary>
        /// 特技の増減
        /// </summary>
        /// <param name="paramList"></param>
        /// <returns></returns>
        public bool command_318(params object[] paramList)
        {
            Game_Actor actor = Globals.game_actors[(int)paramList[0]];
            if (actor != null)
            {
                // 特技の操作を選択
                if ((int)paramList[1] == 0)
                {
                    // 特技を習得
                    actor.acquire_skill((int)paramList[2]);
                    // Counted for every learn command that reaches an existing actor, whatever
                    // acquire_skill does with a skill already known.
                    Globals.game_party.stats.skills_obtained++;
                }
                else
                {
                    // 特技を忘却
                    actor.unacquire_skill((int)paramList[2]);
                }
            }
            return true;
        }
        //装備の変更
        public bool command_319(params object[] paramList)
        {
            Game_Actor actor = Globals.game_actors[(int)paramList[0]];
            if (actor != null)
            {
                // Passes the two id parameters unchanged to change_equip_by_id.
                actor.change_equip_by_id((int)paramList[1], (int)paramList[2]);
            }
            return true;
        }
        //名前の変更
        public bool command_320(params object[] paramList)
        {
            Game_Actor actor = Globals.game_actors[(int)paramList[0]];
            if (actor != null)
            {
                // 名前を変更
                actor.name = ((string)paramList[1]);
            }
            return true;
        }
        //職業の変更
        public bool command_321(params object[] paramList)
        {
            Game_Actor actor = Globals.game_actors[(int)paramList[0]];
            // Class ids are 1-based into data_classes; an unknown class leaves the actor
            // unchanged.
            if (actor != null && Globals.data_classes[(int)paramList[1] - 1] != null)
            {
                // 職業を変更
                actor.class_id = (int)paramList[1];
            }
            return true;
        }
        //アクターのグラフィック変更
        public bool command_322(params object[] paramList)
        {
            Game_Actor actor = Globals.game_actors[(int)paramList[0]];
            if (actor != null)
            {
                // グラフィックファイル名を変更
                actor.set_graphic(((string)paramList[1]), ((int)paramList[2]), ((string)paramList[3]), ((int)paramList[4]));
            }
            // プレーヤーを更新
            Globals.game_player.refresh();
            foreach (var follower in Globals.game_party.followers)
            {
                // Followers whose actor matches this actor copy its character graphic.
                if (follower.actor == actor.id)
                {
                    follower.character_name = actor.character_name;
                    follower.character_index = actor.character_index;
                }
            }
            return true;
        }
        //乗り物のグラフィック変更
        public bool command_323(params object[] paramList)
        {
            // Vehicle 0 is the boat, 1 the ship, and any other value the airship.
            if ((int)paramList[0] == 0)
            {
                Globals.game_map.boat.set_graphic((string)paramList[1], (int)paramList[2]);
            }
            else if ((int)paramList[0] == 1)
            {
                Globals.game_map.ship.set_graphic((string)paramList[1], (int)paramList[2]);
            }
            else
            {
                Globals.game_map.airship.set_graphic((string)paramList[1], (int)paramList[2]);
            }
            return true;
        }
        //敵キャラの HP 増減
        public bool command_331(params object[] paramList)
        {
            // Targets are troop positions, with -1 for all. Enemies already at 0 HP are skipped.
            int value = operate_value((int)paramList[1], (int)paramList[2], (int)paramList[3]);

            // 対象敵キャラ順に操作
            foreach (Game_Enemy enemy in iterate_enemy_index((int)paramList[0]))
            {
                // HP が 0 以上の場合
                if (enemy.hp > 0)
                {
                    // HP を変更 ( 戦闘不能を許可する場合は 0 まで、
                    // そうでない場合は 1 まで減らす )
                    if (!((bool)paramList[4]) && (enemy.hp + value <= 0))
                    {
                        enemy.hp = 1;
                    }
                    else
                    {
                        enemy.hp += value;
                    }
                    enemy.perform_collapse();
                }
            }
            return true;
        }

        //敵キャラの MP 増減
        public bool command_332(params object[] paramList)
        {
            int value = operate_value((int)paramList[1], (int)paramList[2], (int)paramList[3]);

            // 対象敵キャラ順に操作
            foreach (Game_Enemy enemy in iterate_enemy_index((int)paramList[0]))
            {
                // MP を変更
                enemy.mp += value;
            }
            return true;
        }
        //敵キャラのステート変更
        public bool command_333(params object[] paramList)
        {
            // 対象敵キャラ順に操作
            foreach (Game_Enemy enemy in iterate_enemy_index((int)paramList[0]))
            {
                // 戦闘不能防止の場合
                if ((int)paramList[2] == 1)
                {
                    // 不死身フラグをクリア
                    enemy.immortal = false;
                }
                // 敵キャラの操作
                if ((int)paramList[1] == 0)
                {
                    // ステートを加える
                    enemy.add_state((int)paramList[2], null);
                    enemy.perform_collapse();
                }
                else
                {
                    // ステートを消去
                    enemy.remove_state((int)paramList[2], null);
                }
            }
            return true;
        }
        //［敵キャラの全回復］
        public bool command_334(params object[] paramList)
        {
            // 対象敵キャラ順に操作
            foreach (Game_Enemy enemy in iterate_enemy_index((int)paramList[0]))
            {
                // Applied to every enemy the iterator yields.
                enemy.recover_all();
            }
            return true;
        }
        //敵キャラの出現
        public bool command_335(params object[] paramList)
        {
            // 指定した敵キャラが出現していない場合
            Game_Enemy enemy = (Game_Enemy)Globals.game_troop.members()[(int)paramList[0]];
            if (enemy != null && enemy.hidden)
            {
                // 出現フラグをセット
                enemy.hidden = false;
                // 敵キャラの名前を再設定
                Globals.game_troop.make_unique_names();
            }
            return true;
        }
        //［敵キャラの変身］
        public bool command_336(params object[] paramList)
        {
            // 指定した敵キャラ ID が
            // 0 になっている場合に MissingReferenceException が発生し得るので 
            // このチェックを入れている。
            Game_Enemy enemy = (Game_Enemy)Globals.game_troop.members()[(int)paramList[0]];
            if (enemy != null)
            {
                // 敵キャラを変身させる
                enemy.transform((int)paramList[1]);
                // 敵キャラの名前を再設定
                Globals.game_troop.make_unique_names();
            }
            return true;
        }
        //戦闘アニメーションの表示
        public bool command_337(params object[] paramList)
        {
            // 対象敵キャラ / アクター順に操作
            foreach (Game_Battler battler in iterate_battler((int)paramList[0], (int)paramList[1]))
            {
                // 戦闘不能でない場合
                if (battler.exist)
                {
                    battler.animation_id = (int)paramList[2];
                }
            }
            return true;
        }
        //強制戦闘行動
        public bool command_339(params object[] paramList)
        {
            // 対象敵キャラ / アクター順に操作
            foreach (Game_Battler battler in iterate_battler((int)paramList[0], (int)paramList[1]))
            {
                // 戦闘不能でない場合
                if (battler.exist)
                {
                    // クラス敵キャラの参照を格納
                    battler.action.kind = (int)paramList[2];
                    // 行動内容を「基本」で初期化
                    if (battler.action.kind == 0)
                    {
                        battler.action.basic = (int)paramList[3];
                    }
                    else
                    {
                        battler.action.skill_id = (int)paramList[3];
                    }
                    // 対象を「最後」に設定
                    if ((int)paramList[4] == -2)
                    {
                        battler.action.decide_last_target();
                        // 対象を「ランダム」に設定
                    }
                    else if ((int)paramList[4] == -1)
                    {
                        battler.action.decide_random_target(null);
                        // 「固定」に設定
                    }
                    else if ((int)paramList[4] >= 0)
                    {
                        battler.action.target_index = (int)paramList[4];
                    }
                    battler.action.forcing = true; // 強制フラグをセット
                    // update holds all commands while this is set.
                    Globals.game_troop.forcing_battler = battler;// 魔法強制態にセット
                    index++; // インデントを更新
                    // Advances and ends the frame. When no battler exists, the final return lets
                    // the list go on instead.
                    return false;
                }
            }
            return true;
        }
        //戦闘の中断
        public bool command_340(params object[] paramList)
        {
            // 場面転換を "マップ" に設定
            Globals.game_temp.next_scene = "map";
            index++; // インデントを更新
            return false;
        }
        //メニュー画面を開く
        public bool command_351()
        {
            // 場面転換を "メニュー" に設定
            Globals.game_temp.next_scene = "menu";
            // Clearing menu_beep keeps cancel_menu_call from removing this event-requested menu.
            Globals.game_temp.menu_beep = false;
            index++;
            return false;
        }
        //セーブ画面を開く
        public bool command_352(params object[] paramList)
        {
            // 場面転換を "セーブ" に設定
            Globals.game_temp.next_scene = "save";
            // Advances past itself, so the list continues after the save scene.
            index++;
            return false;
        }
        //ゲームオーバー
        public bool command_353(params object[] paramList)
        {
            // 場面転換を "ゲームオーバー" に設定
            Globals.game_temp.next_scene = "gameover";
            // index is not advanced; the queued scene stops update at this line.
            return false;
        }
        //タイトル画面へ戻す
        public bool command_354(params object[] paramList)
        {
            // 場面転換を "ゲームタイトル" に設定
            Globals.game_temp.next_scene = "title";
            // As with game over, the list stops on this line with the scene queued.
            return false;
        }
        //スクリプト
        public bool command_355(params object[] paramList)
        {
            // The 355 line and each 655 line that follows are joined, each ending with "\n".
            string script = (string)((object[])list[index].parameters)[0] + "\n";
            // 継続行が存在する場合
            while (true)
            {
                if (list[index + 1].code == 655)
                {
                    script += (string)((object[])list[index + 1].parameters)[0] + "\n";
                    // index ends on the last continuation line, and update's increment moves past
                    // the whole script.
                    index++;
                }
                else
                {
                    break;
                }
            }
            // The result of eval is ignored; the command always advances.
            eval(script);
            return true;
        }
        #endregion


        private bool c_eval(string script)
        {
            // TrimStart removes every leading '!', but the result is negated only once: "!!TOUCH"
            // is treated like "!TOUCH".
            if (script.StartsWith("!"))
            {
                return !(c_eval2(script.TrimStart('!')));
            }
            return c_eval2(script);
        }

        private bool c_eval2(string script)
        {
            if (script.StartsWith("player_inline"))
            {
                // True when the player shares this event's column or row anywhere on the map, with
                // no test of distance or obstacles.
                Game_Event this_event = Globals.game_map.si_update_events[event_id];
                return this_event.x == Globals.game_player.x || Globals.game_player.y == this_event.y;
            }
            if (script.StartsWith("can_see_player"))
            {
                try
                {
                    var this_event = Globals.game_map.events[event_id];
                    int x = this_event.x;
                    int y = this_event.y;
                    // First requires the player to be on the straight line in front of the event.
                    // For example, an event facing right (6) at (5,5) rejects a player at (3,5).
                    switch (this_event.direction)
                    {
                        case 2://DOWN
                            if (Globals.game_player.x != x)
                                return false;
                            if (Globals.game_player.y < y)
                                return false;
                            break;
                        case 4://LEFT
                            if (Globals.game_player.y != y)
                                return false;
                            if (Globals.game_player.x > x)
                                return false;
                            break;
                        case 6://RIGHT
                            if (Globals.game_player.y != y)
                                return false;
                            if (Globals.game_player.x < x)
                                return false;
                            break;
                        case 8://UP
                            if (Globals.game_player.x != x)
                                return false;
                            if (Globals.game_player.y > y)
                                return false;
                            break;
                    }

                    //cheeky, inefficient, but results in not doing temp stuff
                    do
                    {
                        switch (this_event.direction)
                        {
                            case 2://DOWN
                                ++y;
                                break;
                            case 4://LEFT
                                --x;
                                break;
                            case 6://RIGHT
                                ++x;
                                break;
                            case 8://UP
                                --y;
                                break;
                        }
                        if (Globals.game_player.x == x && Globals.game_player.y == y)
                        {
                            return true;
                        }
                    } while (Globals.game_map.visible(x, y));
                    return false;
                }
                catch
                {
                    // Any exception, such as an event_id missing from the map, is treated as not
                    // seeing the player.
                    return false;
                }
            }
            // Exact keyword matches. The platform names give fixed answers, and the input names
            // compare the preferred input mode. Any other text is false.
            switch (script)
            {
                case "MONO":
                    return true;
                case "WP7":
                    return true;
                case "ANDROID":
                    return true;
                case "CONSOLE":
                    return false;
                case "KEYBOARD":
                    return Globals.Input.favoriteInput == InputMode.Keyboard;
                case "GAMEPAD":
                    return Globals.Input.favoriteInput == InputMode.Gamepad;
                case "TOUCH":
                    return Globals.Input.favoriteInput == InputMode.Touch;
            }
            return false;
        }

        /// <summary>
        /// Shared by every instance so eval does not allocate the separator array on each call.
        /// </summary>
        private static char[] newLineChars = new char[] { '\n' };
        private bool eval(string script)
        {
            //#XNA HOOKS
            if (string.IsNullOrWhiteSpace(script)) return true;

            string[] lines;

            if (script.StartsWith("#ML")) //multiline
            {
                // "#ML" is removed and all newlines are deleted, joining the script into one line:
                // "#ML\n#XNA Http(a\nb)\n" becomes "#XNA Http(ab)".
                string safescript = script.Replace("#ML", "").Replace("\n", "");
                if (string.IsNullOrWhiteSpace(safescript))
                {
                    return true;
                }
                lines = new string[] { safescript };
            }
            else
            {
                // Otherwise each line is handled separately, and empty lines are dropped.
                lines = script.Split(newLineChars, StringSplitOptions.RemoveEmptyEntries);
            }

            for (int i = 0; i < lines.Length; ++i)
            {
                // Only lines beginning with "#XNA" do anything; all other script text is ignored.
                if (!string.IsNullOrWhiteSpace(lines[i]) && lines[i].StartsWith("#XNA"))
                {
                    if (lines[i].StartsWith("#XNA SkillShop Processing"))
                    {
                        //Skill Shop is the only one which is long enough that all the formatting between lines can cause issues
                        ParseSkillShop(lines);
                    }
                    else
                    {
                        // "#XNA:" becomes "#XNA", the four marker characters are removed, and the
                        // rest is trimmed: "#XNA: Autolight ON " becomes "Autolight ON".
                        ParseXNAScript(lines[i].Replace("#XNA:", "#XNA").Remove(0, 4).TrimStart().TrimEnd(' '));
                    }
                }
            }
            // Always true, even when no line matched a hook.
            return true;
        }

        private void ParseXNAScript(string line)
        {
            // The first matching prefix wins. Lines starting with "Autolight", including
            // "AutolightCharacter", go to ParseAutolight.
            if (line.StartsWith("Autolight") || line.StartsWith("SpecialEffect"))
            {
                ParseAutolight(line);
            }
            else if (line.StartsWith("OverrideZ"))
            {
                // The text after "OverrideZ=" must parse as an int, or int.Parse throws.
                var argstr = line.Replace("OverrideZ=", "");
                //ASSUMPTION: current event is the one being run
                get_character(event_id).overrideZ = int.Parse(argstr);
            }
            else if (line.StartsWith("EquipSkill("))
            {
                parse_EquipSkill(line);
            }
            else if (line.StartsWith("TOGGLE_DEBUG"))
            {
                RPG.Constants.developer_mode_enabled = !RPG.Constants.developer_mode_enabled;
            }
            else if (line.StartsWith("COMBAT_ALL"))
            {
                parse_COMBAT_ALL();
            }
            else if (line.StartsWith("achievement_unlock_v"))
            {
                parse_achievement_unlock_v(line);
            }
            else if (line.StartsWith("achievement_unlock"))
            {
                parse_achievement_unlock(line);
            }
            else if (line.StartsWith("achievement_stepsvar_v_v"))
            {
                parse_achievement_stepsvar_v_v(line);
            }
            else if (line.StartsWith("achievement_stepsvar"))
            {
                parse_achievement_stepsvar(line);
            }
            else if (line.StartsWith("ARENA"))
            {
                // Only a trailing ON or OFF changes arena_mode; any other ending leaves it as it
                // is.
                if (line.EndsWith("ON"))
                {
                    Globals.game_temp.arena_mode = true;
                }
                else if (line.EndsWith("OFF"))
                {
                    Globals.game_temp.arena_mode = false;
                }
            }
            else if (line.StartsWith("Http"))
            {
                // Every "Http(" and every ")" in the line is removed, so the argument cannot
                // itself contain a closing parenthesis.
                var url_start = line.Replace("Http(", "");
                var url = url_start.Replace(")", "");
                ApplicationUtilities.open_http(url);
            }
            else if (line.StartsWith("BuyGame"))
            {
                ApplicationUtilities.open_buy_screen();
            }
            else if (line.StartsWith("RateGame"))
            {
                ApplicationUtilities.open_rate_screen();
            }

            else if (line.StartsWith("hide_enemy:"))
            {
                var enemy_id_s = line.Replace("hide_enemy:", "");
                var enemy_id = int.Parse(enemy_id_s);
                // The number is a 1-based troop position: "hide_enemy:2" hides members()[1].
                Globals.game_troop.members()[enemy_id - 1].hidden = true;
            }
            else if (line.StartsWith("log_start_quest"))
            {
                Start_Quest(line);
            }
            else if (line.StartsWith("log_add_quest"))
            {
                Add_Quest(line);
            }
            else if (line.StartsWith("log_end_quest"))
            {
                End_Quest(line);
            }
            else if (line.StartsWith("log_clear_quest"))
            {
                Clear_Quest(line);
            }
            else if (line.StartsWith("start_miniquest_description"))
            {
                //can't auto-do this as we need the player to return to appropriate screen upon closing this screen
            }
            else if (line.StartsWith("START_BENCH"))
            {
                ApplicationUtilities.isBenchmarkRunning = true;
            }
            else if (line.StartsWith("END_BENCH"))
            {
                ApplicationUtilities.isBenchmarkRunning = false;
            }
        }

        /// <summary>
        /// Queues one battle per call for the next usable enemy in data_enemies, keeping its place
        /// in combat_all_enemy_id. The --index steps make the one-line script run again after each
        /// battle.
        /// </summary>
        private void parse_COMBAT_ALL()
        {
            combat_all_enemy_id++;
            var troopid = 650;
            var enemy = Globals.data_enemies[combat_all_enemy_id - 1];
            // An unusable enemy steps index back. For a one-line script, update's increment
            // returns to the same 355 line, which runs again at once with the next enemy id.
            if (enemy == null || string.IsNullOrEmpty(enemy.name) || enemy.exp < 1)
            {
                --index;
                return;
            }
            if (Globals.game_temp.in_battle)
            {
                // Pauses an attached debugger when this runs during a battle.
                System.Diagnostics.Debugger.Break();
            }
            // The troop's data entry at position 649 is overwritten so it holds only the current
            // enemy.
            Globals.data_troops[troopid - 1].members = new Member[] { new Member() { enemy_id = combat_all_enemy_id } };
            // Actors 1 to 4 are made immortal, while the enemy below is made mortal and given
            // extra agility.
            Globals.game_actors[1].immortal = true;
            Globals.game_actors[2].immortal = true;
            Globals.game_actors[3].immortal = true;
            Globals.game_actors[4].immortal = true;
            Globals.game_troop.setup(troopid);
            Globals.game_troop.enemies[0].immortal = false;
            Globals.game_troop.enemies[0].agi_plus = 1000;
            // power_showdown is set to the number of actions the enemy has.
            Globals.game_troop.enemies[0].power_showdown = enemy.actions.Length;
            // 逃走 / 敗北の設定
            Globals.game_troop.can_escape = true;
            Globals.game_troop.can_lose = true;
            // 次の戦闘結果を記録するクロージャを、戦闘呼び出し時にセットする（正直いらんやろ）
            Globals.game_temp.battle_proc += new Action<int>((int n) => { });
            // シーン設定はキューしているだけで、ここでは切り替えが起こらない
            Globals.game_temp.next_scene = "battle";
            // While enemies remain, index steps back so the script runs again once the battle
            // scene returns. With three enemies, the third call resets the cursor and lets the
            // list continue.
            if (combat_all_enemy_id < Globals.data_enemies.Length)
            {
                --index;
                return;
            }
            combat_all_enemy_id = 0;
        }

        private static void parse_achievement_stepsvar(string line)
        {
            // Signed numbers: the first is the achievement id and the second the variable id.
            // "achievement_stepsvar(12,34)" calls set_progress(12, variables[34]). A line with
            // fewer than two numbers makes the MatchCollection indexer throw.
            var numbers = new System.Text.RegularExpressions.Regex(@"-?\d+").Matches(line);
            int achid = 0;
            int varid = 0;
            if (int.TryParse(numbers[0].Value, out achid)
                && int.TryParse(numbers[1].Value, out varid))
            {
                Globals.AchiProvider.set_progress(achid, Globals.game_variables[varid]);
            }
        }


        private static void parse_achievement_stepsvar_v_v(string line)
        {
            // Both numbers are variable ids, so the achievement id also comes from a variable:
            // "(5,6)" calls set_progress(variables[5], variables[6]).
            var numbers = new System.Text.RegularExpressions.Regex(@"\d+").Matches(line);
            int achvarid = 0;
            int varid = 0;
            if (int.TryParse(numbers[0].Value, out achvarid)
                && int.TryParse(numbers[1].Value, out varid))
            {
                Globals.AchiProvider.set_progress(Globals.game_variables[achvarid], Globals.game_variables[varid]);
            }
        }


        private static void parse_achievement_unlock(string line)
        {
            // Uses the first digit run: "achievement_unlock(7)" unlocks 7.
            var numbers = System.Text.RegularExpressions.Regex.Matches(line, @"\d+");
            int achId = 0;
            if (int.TryParse(numbers[0].Value, out achId))
            {
                Globals.AchiProvider.unlock(achId);
            }
        }


        private static void parse_achievement_unlock_v(string line)
        {
            // The first digit run is a variable id, and the achievement unlocked is that
            // variable's value.
            var numbers = System.Text.RegularExpressions.Regex.Matches(line, @"\d+");
            int achVarId = 0;
            if (int.TryParse(numbers[0].Value, out achVarId))
            {
                Globals.AchiProvider.unlock(Globals.game_variables[achVarId]);
            }
        }


        private static void parse_EquipSkill(string line)
        {
            // "EquipSkill(2,Fire)" makes actor 2 learn every skill named exactly "Fire". Text
            // after the comma is not trimmed, so " Fire" with a space matches nothing.
            var args = line.Replace("EquipSkill(", "");
            args = args.Replace(")", "");
            var parms = args.Split(',');
            var userId = int.Parse(parms[0]);
            var skillname = parms[1];
            foreach (var skill in Globals.data_skills)
            {
                if (skill.name == skillname)
                {
                    Globals.game_actors[userId].learn_skill(skill.id);
                }
            }
        }

        private static void parse_load(string line)
        {
            var numbers = System.Text.RegularExpressions.Regex.Matches(line, @"\d+");

            if (!string.IsNullOrEmpty(numbers[0].Value))
            {
                // The slot is formatted with two digits: 3 gives "Save03//".
                int saveSlot = int.Parse(numbers[0].Value);
                var storagename = string.Format("Save{0:00}//", saveSlot);
                try
                {
                    // load, continue_loading and a 20-frame fade-in run in that order. Any
                    // exception stops the sequence, plays the buzzer and logs the message.
                    LoadSaveUtilities.load(storagename);
                    LoadSaveUtilities.continue_loading();
                    Globals.Graphics.fadein(20);
                }
                catch (Exception e)
                {
                    Globals.Sound.play_buzzer();
                    MyDebug.WriteLine(e.Message);
                }
            }
        }

        private static void parse_quale_cassa()
        {
            // Reads the five listed variables and picks the smallest value that is nonzero and
            // below 50.
            var lu = new int[] { Globals.game_variables[102], Globals.game_variables[103], Globals.game_variables[104], Globals.game_variables[114], Globals.game_variables[115] };
            int minlu = int.MaxValue;
            int minidx = 0;
            for (int i = 0; i < lu.Length; ++i)
            {
                if (lu[i] != 0 && lu[i] < 50 && minlu > lu[i])
                {
                    // The 1-based position of the winner goes to variable 20 and its value to
                    // variable 80. For {0, 30, 45, 0, 12}, that gives 5 and 12. Ties keep the
                    // earlier position, and with no winner the results are 0 and int.MaxValue.
                    minidx = i + 1;
                    minlu = lu[i];
                }
            }
            Globals.game_variables[20] = minidx;
            Globals.game_variables[80] = minlu;
        }

        private static void parse_unlock_enemy(string line)
        {
            var reparms = System.Text.RegularExpressions.Regex.Matches(line, @"\d+");
            var enemyid = 0;
            // Uses the first digit run as a 1-based enemy id and adds one to its unlock count. A
            // line without digits changes nothing.
            if (reparms.Count > 0 && int.TryParse(reparms[0].Value, out enemyid))
            {
                Globals.game_party.unlocks.enemies[enemyid - 1] += 1;
            }
        }

        private static List<int> parse_int_params(string s)
        {
            // Collects every unsigned digit run, so a minus sign is dropped: "(3,-4)" gives 3 and
            // 4. A digit run too long for int makes int.Parse throw.
            System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(@"\d+");
            List<int> iparms = new List<int>();
            var reparms = rgx.Matches(s);
            for (int i = 0; i < reparms.Count; ++i)
            {
                iparms.Add(int.Parse(reparms[i].Value));
            }
            return iparms;
        }

        private List<Sprite> find_sprite_events_by_string(string event_name)
        {
            List<Sprite> events = new List<Sprite>();
            var game_events = find_events_by_string(event_name);
            foreach (var e in game_events)
            {
                // In battle the sprite comes from the battle spriteset's map set, and otherwise
                // from the map scene's spriteset, for each event found by name.
                if (Globals.game_temp.in_battle)
                {
                    events.Add((Globals.scene as Scene_Battle).spriteset.mapset.get_sprite_for_event(e));
                }
                else
                {
                    events.Add((Globals.scene as Scene_Map).spriteset.get_sprite_for_event(e));
                }
            }
            return events;
        }

        private List<Game_Event> find_events_by_string(string event_name)
        {
            int eventid = -1;
            List<Game_Event> events = new List<Game_Event>();
            // A numeric name is an event key, "this" means the current event_id, and any other
            // text is matched against event names in game_set.
            if (int.TryParse(event_name, out eventid))
            {
                events.Add(Globals.game_map.events[eventid]);
            }
            else if (event_name == "this")
            {
                events.Add(Globals.game_map.events[event_id]);
            }
            else
            {
                // Only the event names are lowercased, so a query containing capital letters
                // matches no event.
                events.AddRange(Globals.game_set.events.Values.ToArray().Where(e => e.eve.name.ToLowerInvariant() == event_name));
            }
            return events;
        }

        private void Start_Quest(string line)
        {
            // "log_start_quest(Name,3,Text)" gives title "Name", step 3 and comment "Text". A
            // comma in the comment cuts it short, and every ')' is removed from the line.
            var questline_str = line.Replace("log_start_quest(", "");
            questline_str = questline_str.Replace(")", "");
            var quest_line = questline_str.Split(',');
            string quest_name = quest_line[0];
            int stepid = int.Parse(quest_line[1]);
            string step_comment = quest_line[2];
            Quest_Step step = new Quest_Step(stepid, step_comment.ToString());
            foreach (var log in Globals.game_party.quest_logs)
            {
                if (log.title == quest_name)
                {
                    // A step already in the log returns early, leaving isStarted unchanged.
                    if (log.containsStep(step))
                    {
                        return;
                    }
                    log.Add_Step(step);
                    log.isStarted = true;
                    return;
                }
            }
            // A quest not found by exact title is created already started, with this step.
            var new_quest_log = new Quest_Log(quest_name, step);
            new_quest_log.isStarted = true;
            Globals.game_party.quest_logs.Add(new_quest_log);
        }

        private static void End_Quest(string line)
        {
            var questline_str = line.Replace("log_end_quest(", "");
            questline_str = questline_str.Replace(")", "");
            var quest_line = questline_str.Split(',');
            string quest_name = quest_line[0];
            foreach (var log in Globals.game_party.quest_logs)
            {
                // Trailing spaces are ignored on both sides, and every log with a matching title
                // is marked complete.
                if (log.title.TrimEnd(' ') == quest_name.TrimEnd(' '))
                {
                    log.isCompleted = true;
                }
            }
        }

        private static void Clear_Quest(string line)
        {
            var questline_str = line.Replace("log_clear_quest(", "");
            questline_str = questline_str.Replace(")", "");
            var quest_line = questline_str.Split(',');
            string quest_name = quest_line[0];
            // Removes every log whose title matches once trailing spaces are ignored.
            Globals.game_party.quest_logs.RemoveAll(log => { return log.title.TrimEnd(' ') == quest_name.TrimEnd(' '); });
        }

        private static void Add_Quest(string line)
        {
            var questline_str = line.Replace("log_add_quest(", "");
            questline_str = questline_str.Replace(")", "");
            var quest_line = questline_str.Split(',');
            string quest_name = quest_line[0];
            // The step id is parsed as a short, so values outside -32768 to 32767 throw.
            short stepid = short.Parse(quest_line[1]);
            string step_comment = quest_line[2];
            Quest_Step step = new Quest_Step(stepid, step_comment);
            foreach (var log in Globals.game_party.quest_logs)
            {
                if (log.title == quest_name)
                {
                    if (log.containsStep(step))
                    {
                        return;
                    }
                    log.Add_Step(step);
                    return;
                }
            }
            // Unlike Start_Quest, the new log is not marked started.
            var new_quest_log = new Quest_Log(quest_name, step);
            Globals.game_party.quest_logs.Add(new_quest_log);
        }

        private void ParseSkillShop(string[] lines)
        {
            List<int> skill_ids = new List<int>();
            string searchwhole = "";
            for (int i = 0; i < lines.Length; ++i)
            {
                // Joins all script lines, adding a space only where neither side has one. Lines
                // "[Fire] [Ice" and "Storm]" rejoin as "[Fire] [Ice Storm]".
                if (!searchwhole.EndsWith(" ") && !lines[i].StartsWith(" "))
                    searchwhole += " " + lines[i];
                else
                    searchwhole += lines[i];
            }
            var toks = searchwhole.Split(' ');
            for (int i = 0; i < toks.Length; ++i)
            {
                var tk = toks[i];
                if (tk.StartsWith("["))
                {
                    var sk = "";
                    if (tk.EndsWith("]"))
                    {
                        sk = tk.TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' });
                    }
                    else
                    {
                        // A bracketed name split by spaces is rebuilt by appending tokens until
                        // one ends with ']', giving "Ice Storm".
                        while (!tk.EndsWith("]"))
                        {
                            tk += " " + toks[i + 1];
                            ++i;
                        }
                        sk = tk.TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' });
                    }

                    // "[All]" adds every skill that is not empty and stops scanning, so names
                    // listed after it are ignored.
                    if (sk == "All")
                    {
                        for (int k = 0; k < Globals.data_skills.Length; k++)
                        {
                            if (Globals.data_skills[k].isEmptySkill()) continue;
                            skill_ids.Add(Globals.data_skills[k].id);
                        }
                        break;
                    }
                    else
                    {
                        // A name that is not found still adds an id: SkillByName returns a newly
                        // built Skill.
                        var skill = SkillByName(sk);
                        skill_ids.Add(skill.id);
                    }
                }
            }
            // The skill shop is queued with one {3, id} entry per collected skill, in the order
            // found, and is purchase-only.
            Globals.game_temp.next_scene = "skillshop";
            Globals.game_temp.shop_goods = new List<int[]>();
            foreach (int i in skill_ids)
            {
                Globals.game_temp.shop_goods.Add(new int[] { 3, i });
            }
            Globals.game_temp.shop_purchase_only = true;
        }

        private static Skill SkillByName(string s)
        {
            int skillindex = 0;
            skillindex = 0;
            // A linear search by exact name that returns the first match.
            for (; skillindex < Globals.data_skills.Length; ++skillindex)
            {
                if (Globals.data_skills[skillindex].name == s)
                {
                    break;
                }
            }
            // When no name matched, a newly built Skill with a fixed id is returned instead of
            // null.
            if (skillindex == Globals.data_skills.Length)
            {
                var evilSkill = new Skill("Sk not found", 44);
                evilSkill.id = 522;
                evilSkill.description = "Skill name was not found in data skill Game_Interpreter ln2464";
                return evilSkill;
            }
            return Globals.data_skills[skillindex];
        }

        private static void ParseAutolight(string line)
        {
            // ON is matched by prefix and OFF by exact text. Each sets one waiting flag and clears
            // the other.
            if (line.StartsWith("Autolight ON") || line.StartsWith("Autolight MAIN ON"))
            {
                Globals.AutolightSettings.waiting_to_enable = true;
                Globals.AutolightSettings.waiting_to_disable = false;
            }
            else if (line == "Autolight OFF" || line == "Autolight MAIN OFF")
            {
                Globals.AutolightSettings.waiting_to_enable = false;
                Globals.AutolightSettings.waiting_to_disable = true;
            }
            else if (line.StartsWith("Autolight LCOLOR"))
            {
                // The first four digit runs are read as 0-255 components and divided by 255: "255
                // 128 0 255" gives about 1.0, 0.502, 0 and 1.0. Fewer than four numbers throw.
                var rgbas = new System.Text.RegularExpressions.Regex(@"\d+").Matches(line);
                Globals.AutolightSettings.lightColor = new Microsoft.Xna.Framework.Color(
                    int.Parse(rgbas[0].Value) / 255.0f,
                    int.Parse(rgbas[1].Value) / 255.0f,
                    int.Parse(rgbas[2].Value) / 255.0f,
                    int.Parse(rgbas[3].Value) / 255.0f
                );
            }
            else if (line.StartsWith("Autolight DCOLOR"))
            {
                var rgbas = new System.Text.RegularExpressions.Regex(@"\d+").Matches(line);
                Globals.AutolightSettings.darknessColor = new Microsoft.Xna.Framework.Color(
                    int.Parse(rgbas[0].Value) / 255.0f,
                    int.Parse(rgbas[1].Value) / 255.0f,
                    int.Parse(rgbas[2].Value) / 255.0f,
                    int.Parse(rgbas[3].Value) / 255.0f
                );
            }
            else if (line == "Autolight OBSTACLES AUTO")
            {
                // The obstacle, character and special-effect settings need the whole line to match
                // exactly; anything else is ignored.
                Globals.AutolightSettings.obstacles = ObstacleGenMode.AUTO;
            }
            else if (line == "Autolight OBSTACLES OFF")
            {
                Globals.AutolightSettings.obstacles = ObstacleGenMode.OFF;
            }
            else if (line == "Autolight OBSTACLES EVENTNAME")
            {
                Globals.AutolightSettings.obstacles = ObstacleGenMode.EVENTNAME;
            }
            else if (line == "AutolightCharacter ON")
            {
                Globals.AutolightSettings.character = true;
            }
            else if (line == "AutolightCharacter OFF")
            {
                Globals.AutolightSettings.character = false;
            }
            else if (line == "SpecialEffect HEAT")
            {
                Globals.AutolightSettings.specialEffect = SpecialEffect.HEAT;
            }
            else if (line == "SpecialEffect NONE")
            {
                Globals.AutolightSettings.specialEffect = SpecialEffect.NONE;
            }
        }

        internal void binary_write(BinaryWriter bw)
        {
            // Writes fields in the order the BinaryReader constructor reads them, so changing
            // either one requires the same change in the other.
            bw.Write(depth);
            bw.Write(main);
            bw.Write(indent);
            branch.binary_write(bw);
        }

        
    }
}
