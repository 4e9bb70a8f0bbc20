/*
 * Disposes objects either at once or later. Deferred objects wait in a queue, and each Update call
 * disposes at most one, so a burst of releases is spread over successive calls. TextureFactory
 * calls preRegister and register around every texture it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace RPG
{
    public static class MC
    {
        public static void preRegister()
        {
        }

        public static void register(Object obj, string text)
        {
        }

        public static void Dispose(IDisposable texture)
        {
            // The one-argument form disposes at once.
            Dispose(texture, true);
        }

        public static void Dispose(IDisposable texture, bool immediate)
        {
            // Null is ignored in both modes.
            if (texture != null)
            {
                if (immediate)
                {
                    DoDispose(texture);
                }
                else
                {
                    // The check keeps the same object from being queued twice, which would dispose
                    // it twice.
                    if (!disposeOnNextUpdate.Contains(texture))
                    {
                        disposeOnNextUpdate.Enqueue(texture);
                    }
                }
            }
        }

        static Queue<IDisposable> disposeOnNextUpdate = new Queue<IDisposable>();

        static long memtick = 0;

        public static void Update()
        {
            // Only one object is taken per call; with three queued, the last is disposed on the
            // third Update.
            if (disposeOnNextUpdate.Count > 0)
            {
                DoDispose(disposeOnNextUpdate.Dequeue());
            }
        }

        public static void DoDispose(IDisposable obj)
        {
            obj.Dispose();
        }
    }
}
