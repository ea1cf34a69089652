using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace DorteNia.Utilities
{
	/// <summary>
	/// Floating label that moves position and scale linearly from a start to an end value over a
	/// fixed time; reused by calling StartRisingText again.
	/// </summary>
	class RisingText
	{
		private Game1 game; //instance of game to be drawn
		private SpriteFont font; //font to draw in

		public string Text; //current text
		private float scale; //current scale
		private float x; //current x
		private float y; //current y

		private int finalx; //terminal x
		private int finaly; //terminal y

		private Color color; //color of text

		private float velscale;	//scale velocity per millisecond
		private float velx;	//x velocity per millisecond
		private float vely;	//y velocity per millisecond

		private double totalMs; //total milleseconds to show text
		private double elapsedMS; //elapsed milleseconds since text creation
		private bool moveEnded; //has the text movement ended?

		private SpriteBatch batch;//pointer to the spritebatch being drawn

		internal bool MoveEnded	//property to return whether the moding string has ended
		{
			get { return moveEnded; }
		}

		public RisingText(){}

		//set default data
		public void Initialize(Game1 g, SpriteFont SourceFont)
		{
			font = SourceFont;
			batch = new SpriteBatch(g.GraphicsDevice);
			game = g;
			// Starts ended so a label that was never started reads as finished.
			moveEnded = true;
		}

		//update for frane
		public void Update(double ElapsedMilleseconds)
		{
			elapsedMS += ElapsedMilleseconds;

			// A negative total time means the label never ends, so it stops where it is and
			// MoveEnded stays false.
			if (totalMs < 0)
				return; //we're infinite -- the text never ends
			// Movement stops once time runs out, so the final step can stop short of the end point
			// by up to one frame.
			if (elapsedMS > totalMs)
			{
				moveEnded = true;
				return; //out of time
			}

			//move the text by velocity
			scale += (float)(velscale * ElapsedMilleseconds);
			x += (float)(velx * ElapsedMilleseconds);
			y += (float)(vely * ElapsedMilleseconds);
		}

		//change member values
		public void StartRisingText(string text, int X, int Y, int fX, int fY, float Scale, float fScale, Color C, int totalMilleseconds)
		{
			elapsedMS = 0;
			Text = text;
			x = X; y = Y;
			finalx = fX;finaly = fY;
			scale = Scale;
			// Example: scale 1 to 2 over 500 ms gives 0.002 per ms. A total time of zero divides
			// by zero and gives infinite or NaN velocities.
			velscale = (fScale - scale) / (float)totalMilleseconds;
			velx = (fX - x) / (float)totalMilleseconds;
			vely = (fY - y) / (float)totalMilleseconds;
			totalMs = (double)totalMilleseconds;
			color = C;
			moveEnded = false;
		}
		public void Draw()
		{
		   // The game's global transformation applies the screen scaling to the label.
		   batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, game.globalTransformation);

		   batch.DrawString(font, Text, new Vector2(x, y), color, 0f, new Vector2(0,0), scale, SpriteEffects.None, 0.1f);
		   batch.End();
		}


		public void Dispose()
		{
			if (batch != null) batch.Dispose();
		}
	}
}
