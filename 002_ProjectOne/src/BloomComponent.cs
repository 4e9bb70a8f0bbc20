/*
 * Wraps one set of bloom settings in a game component: the Settings property reads and writes a
 * single backing field, and the load, unload, update and draw hooks have empty bodies.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Color = Microsoft.Xna.Framework.Color;

namespace ProjectOne
{
	/// <summary>
	/// Holds the settings of the bloom post-processing effect.
	/// </summary>
	public class BloomComponent : DrawableGameComponent
	{
		#region Fields

		public BloomSettings Settings{
			get{
				return settings;
			}
			set{
				settings = value;
			}
		}
		/// <summary>
		/// Index 5 picks the sixth preset, so PresetSettings needs at least six entries or
		/// constructing the component throws.
		/// </summary>
		BloomSettings settings = BloomSettings.PresetSettings[5];

		#endregion

		#region Initialization

		/// <summary>
		/// Constructor.
		/// </summary>
		public BloomComponent(Game game) : base(game)
		{
		}

		public void LoadContentNow(){
		}
		#endregion
		protected override void UnloadContent()
		{
			// no unmanaged resources
		}

		#region Update and Draw

		public override void Update(GameTime gameTime)
		{
		}


		public void BeginDraw()
		{
		}

		public void DrawNow()
		{
		}

		#endregion
	}
}
