/*
 * Pairs a screen rectangle with a delegate to invoke for it; click_required defaults to true
 * unless the three-argument constructor says otherwise.
 */
using System;
using Microsoft.Xna.Framework;

namespace ProjectOne {
	class TouchHandle{

		public Delegate evt;
		public Rectangle rect;
		public bool click_required;

		public TouchHandle(Rectangle rect, Delegate evt) {
			this.rect = rect;
			this.evt = evt;

			click_required = true;
		}

		public TouchHandle(Rectangle rect, Delegate evt, bool click_required) {
			this.rect = rect;
			this.evt = evt;
			this.click_required = click_required;
		}
	}
}
