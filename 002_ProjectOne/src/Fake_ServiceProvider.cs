/*
 * Platform provider with fixed answers: always connected, every online capability on except manual
 * save uploading, a "Guest" name and empty resume and update hooks, so it never raises Connected
 * or Disconnected.
 */
using Microsoft.Xna.Framework;
using RPG;
using System;

namespace ProjectOne
{
    class Fake_ServiceProvider : PlatformServiceProvider
    {
        public Fake_ServiceProvider(Game1 game) : base(game) { }

        public override bool IsConnected => true;

        public override bool has_manual_save_uploading => false;

        public override bool can_play_multiplayer => true;

        public override bool can_check_other_players_content => true;

        public override bool can_submit_content => true;

        public override bool can_check_other_players_infos => true;

        public override string UserPublicNameGamerTag => "Guest";

        public override string UserWebAccountId => "NotSet";

        public override void OnResume()
        {

        }

        internal override void Update()
        {

        }

        public override string MaskProfanity(string v)
        {
            // Masking only replaces "ci" with "**", so the base ContainsProfanity flags any text
            // containing "ci".
            return v.Replace ("ci", "**");
        }
    }
}
