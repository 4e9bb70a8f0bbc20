/*
 * Holds one loaded asset (texture, sound effect, song or font) with its file name and a usage
 * counter. Each typed getter resets the counter to zero and IncreaseCounter raises it. Dispose
 * runs on request or from the finalizer, only while not yet disposed and Disposable is set.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace RPG {
    public class Resource {
        public int hue;
        bool isDisposed;
        public bool Disposable = true;
        internal object resource;
        /// <summary>
        /// Counts IncreaseCounter calls since the asset was last fetched through a getter.
        /// </summary>
        int counter;
        string r;
        public Resource(string filename, string dirname,object resource) {
            this.filename = filename;
            this.dirname = dirname;
            counter = 0;
            this.resource = resource;
        }
        ~Resource() {
            if (!isDisposed && Disposable)
                Dispose();
        }
        public void Dispose() {
            // Resources with Disposable cleared throw here instead of releasing their asset.
            if (!Disposable) throw new NotImplementedException();
            // Only textures other than Cache.TextureMissing go to MC.Dispose; other asset kinds
            // are only dropped by clearing the reference.
            if (resource is Texture2D && resource != Cache.TextureMissing) {
                MC.Dispose(resource as IDisposable);
            }
            isDisposed = true;
            resource = null;
        }
        internal void IncreaseCounter() { counter++; }
        internal Texture2D GetAsTexture() {
            counter = 0;
            // Returns null when the stored object is not a Texture2D or has been disposed.
            return resource as Texture2D;
        }
        internal SoundEffect GetAsSoundEffect() {
            counter = 0;
            return resource as SoundEffect;
        }
        internal Song GetAsSong() {
            counter = 0;
            return resource as Song;
        }
        internal SpriteFont GetAsFont() {
            counter = 0;
            return resource as SpriteFont;
        }
        public int Counter {
            get { return counter; }
        }
        public string filename { get; set; }
        /// <summary>
        /// Write-only; the value is kept in r.
        /// </summary>
        public string dirname { set { r = value; } }
    }
}
