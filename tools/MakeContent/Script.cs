using System;
using System.Collections.Generic;
using RPG;

namespace MakeContent
{
	/// <summary>
	/// Builds an event command list the way Game_Interpreter walks it: nested blocks one indent
	/// deeper, each closed by a code-0 line, branch ends (404 choices, 412 conditions, 604
	/// battles) at the outer indent, and a final code 0. Parameters are given in their digested
	/// shapes (int, bool, string, string[], BGM/SE/ME, MyTone, MyColor).
	/// </summary>
	class Script
	{
		readonly List<EventCommand> list = new List<EventCommand>();
		int indent;

		public Script Add(int code, params object[] parameters)
		{
			list.Add(new EventCommand { code = code, indent = indent, parameters = parameters });
			return this;
		}

		/// <summary>
		/// 101 + 401: a message (face, index, normal window at the bottom) of up to four lines.
		/// </summary>
		public Script Say(string face, int face_index, params string[] lines)
		{
			Add(101, face, face_index, 0, 2);
			foreach (string line in lines)
				Add(401, line);
			return this;
		}

		/// <summary>
		/// 102 + one 402 branch per choice; cancel picks the last choice.
		/// </summary>
		public Script Choice(string[] choices, params Action<Script>[] branches)
		{
			Add(102, choices, choices.Length);
			for (int i = 0; i < choices.Length; i++)
				Block(402, branches[i], i, choices[i]);
			return Add(404);
		}

		/// <summary>
		/// 111 with a then block and an optional else (411) block, closed by 412.
		/// </summary>
		public Script If(object[] condition, Action<Script> then, Action<Script> otherwise = null)
		{
			Block(111, then, condition);
			if (otherwise != null)
				Block(411, otherwise);
			return Add(412);
		}

		/// <summary>
		/// 301 (escape and defeat allowed) with its win (601), escape (602) and lose (603) branches.
		/// </summary>
		public Script Battle(int troop_id, Action<Script> win, Action<Script> escape, Action<Script> lose)
		{
			Add(301, 0, troop_id, true, true);
			Block(601, win);
			Block(602, escape);
			Block(603, lose);
			return Add(604);
		}

		Script Block(int code, Action<Script> body, params object[] parameters)
		{
			Add(code, parameters);
			indent++;
			body?.Invoke(this);
			Add(0);
			indent--;
			return this;
		}

		public EventCommand[] End()
		{
			Add(0);
			return list.ToArray();
		}
	}
}
