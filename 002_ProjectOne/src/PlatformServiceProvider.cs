/*
 * Base for platform services: subclasses answer connectivity, capability, identity and profanity
 * questions, and raise Connected and Disconnected through the protected helpers. The
 * save-selection hooks default to doing nothing and CommitDataToSave to success, so a subclass
 * overrides them only when its platform handles saves itself.
 */
using System;
using System.Threading.Tasks;
using RPG;

namespace ProjectOne
{
    internal abstract class PlatformServiceProvider
    {
        public PlatformServiceProvider(Game1 game) { }

        public event Action Connected;
        public event Action Disconnected;

        public abstract bool has_manual_save_uploading { get; }

        public abstract void OnResume();

        public abstract bool IsConnected { get; }

        /// <summary>
        /// The null-conditional invoke makes raising an event with no subscribers a no-op.
        /// </summary>
        protected void OnConnected() => Connected?.Invoke();
        protected void OnDisconnected() => Disconnected?.Invoke();

        internal abstract void Update();

        public abstract bool can_play_multiplayer { get; }
        public abstract bool can_check_other_players_content { get; }
        public abstract bool can_submit_content { get; }
        public abstract bool can_check_other_players_infos { get; }
        public abstract string UserPublicNameGamerTag { get; }
        public abstract string MaskProfanity(string v);
        public abstract string UserWebAccountId { get; }

        internal bool ContainsProfanity (string text)
        {
            // Profanity is detected only through MaskProfanity: any text the mask changes counts,
            // so the answer depends fully on the subclass.
            return (MaskProfanity(text) != text);
        }


        public virtual bool implements_platform_save_selection => false;
        /// <summary>
        /// The defaults call none of the callbacks, cancelled included, so a caller waiting on one
        /// gets no answer unless a subclass overrides them.
        /// </summary>
        public virtual void ShowSave(Func<byte[]> create_save_data, Func<TextureSource> create_save_pic, Action cancelled) { }
        public virtual void ShowLoad(Action<byte[]> load_save_data, Action cancelled) {}
        internal virtual async Task<bool> CommitDataToSave(string dirname, byte[] data, long millisplaytime, long progress) {return true;}
        internal virtual void GetCloudSaveMetadata(Action on_metadata_received) { }
        internal void dispose()
        {
            
        }
    }
}
