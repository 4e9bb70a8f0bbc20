/*
 * Tracks per-frame screen state for fades, timed waits and transitions, and caches the graphics
 * device's render target and viewport. Update must be called once per frame: it advances the frame
 * counter and moves the wait, fade and transition timers toward their ends, running a stored
 * callback when a fade finishes. can_pause reports whether any of these are still running, and
 * fadeAmount turns the fade timer into a 0–255 value for drawing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectOne
{
    public class GraphicsManagement
    {
        public int frame_rate = 60;
        public int frame_count;

        public bool fadingIn = false;
        public bool fadingOut = false;
        public int fadeTimer = 1;
        public int fadeLenght = 1;

        int waitTimer = 0;
        public bool waiting = false;

        internal int transitionTimer = 0;
        internal int transitionDuration = 1;
        internal bool transitioning = false;
		internal bool frozen=false;

        /// <summary>
        /// Scales fadeTimer/fadeLenght onto 0–255 and truncates: a 30-frame fadeout at fadeTimer 15
        /// gives 127.
        /// </summary>
        public byte fadeAmount
        {
            get
            {
                return (byte)MathHelper.Lerp(0, 255, (float)fadeTimer / (float)fadeLenght);
            }
        }

        Action fade_delegate;
        RenderTarget2D currentTarget;
        Viewport currentVP;

        public bool can_pause
        {
            get
            {
                return !waiting && !fadingIn && !fadingOut && !transitioning;
            }
        }

        internal void Update()
        {
            frame_count++;

            // waitTimer keeps decreasing below zero; only whether it is positive matters. After
            // wait(3), waiting stays true for two Updates and clears on the third.
            waitTimer--;
            waiting = waitTimer > 0;

            if (fadingIn||fadingOut)
            {
                if (fadingOut)
                {
                    fadeTimer--;
                }
                else
					if (fadingIn)
                    fadeTimer++;

                // Reaching either end of the fade stops it and runs the callback at most once,
                // since the callback is cleared right after.
                if (fadeTimer == 0)
                {
                    fadingOut = false;
                    if (fade_delegate != null)
                        fade_delegate.Invoke();
                    fade_delegate = null;
                }
                else
                    if (fadeTimer == fadeLenght)
                    {
                        fadingIn = false;
                        if (fade_delegate != null)
                            fade_delegate.Invoke();
                        fade_delegate = null;
                    }
            }

            if (transitioning)
            {
                transitionTimer++;

                if (transitionTimer > transitionDuration)
                    transitioning = false;
            }
        }

        internal void fadeout(int p)
        {
            fadeTimer = p;
            fadeLenght = p;
            fadingOut = true;
            fadingIn = false;
        }

        /// <summary>
        /// Update runs fade_delegate when the timer reaches 0. fadein does not clear it, so a
        /// callback still pending at that point fires when the fade-in completes.
        /// </summary>
        internal void fadeout(int p,Action fade_delegate)
        {
            fadeTimer = p;
            fadeLenght = p;
            fadingOut = true;
            fadingIn = false;
            this.fade_delegate = fade_delegate;
        }

        internal void fadein(int p)
        {
            fadeTimer = 0;
            fadeLenght = p;
            fadingOut = false;
            fadingIn = true;
        }

        internal void wait(int duration)
        {
            waitTimer = duration;
            waiting = waitTimer>0;
        }

        internal void freeze()
        {
			frozen=true;
        }

        internal void dispose()
        {
            currentTarget = null;
            fade_delegate = null;
        }

        internal void unfreeze()
        {
            frozen=false;
        }

        internal void transition(int p)
        {
        }

        /// <summary>
        /// Skips the device call when the same target object is already set; the cache only knows
        /// about targets set through this method.
        /// </summary>
        public void SetRenderTarget(RenderTarget2D renderTarget)
        {
            if (currentTarget == renderTarget)
            {
                return;
            }
            currentTarget = renderTarget;
            Globals.Device.SetRenderTarget(renderTarget);
        }

        public void SetTexture(object o)
        {
            Globals.Device.Textures[0] = (Texture)o;
        }

        /// <summary>
        /// Compares only Bounds with the last viewport applied through this method.
        /// </summary>
        internal void SetViewport(Viewport viewport)
        {
            if (currentVP.Bounds == viewport.Bounds)
            {
                return;
            }

            currentVP = viewport;
            Globals.Device.Viewport = viewport;
        }
    }
}
