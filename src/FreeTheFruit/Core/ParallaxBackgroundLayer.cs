/*
 * Builds a layered rain scene for the background and shifts two of its layers each frame by the
 * device tilt. The constructor loads the scene template, adds a solid colour strip under each
 * depth layer, swaps in a screen-sized vignette and stores the resting positions of the foreground
 * and midground. OnMotion only stores the latest user acceleration. While Enabled, Update eases a
 * smoothed copy toward that input and moves the two layers away from their stored positions, the
 * midground by 60% of the foreground's shift.
 */
using System.Drawing;
using Millipede.Core;
using TK421;
using OpenTK;

namespace FreeTheFruit.Core
{
	/// <summary>
	///  Will add a parallax layer based on the minion view.
	/// </summary>
	/// 
	public class ParallaxBackgroundLayer : AppNode
	{
		/// <summary>
		/// Latest user acceleration from OnMotion; Update reads it once per frame.
		/// </summary>
		Vector3 userInput;
		Vector3 smoothInput = new Vector3();
		/// <summary>
		/// Pixels of shift per unit of smoothed input, so 0.1 gives a 2 pixel foreground offset.
		/// </summary>
		const float MaxValue = 20;

		PointF positionForeground;
		PointF positionMidground;
	
		DisplayObject bgForeground;
		DisplayObject bgMidground;
		DisplayObject bgBackground;
		DisplayObject bgVignette;

		public ParallaxBackgroundLayer(ScreenFit screen)
		{
			//Background scene
			View.AddChild(new Block1138DisplayObject(new Vector2(0, 0), new Vector2(screen.Width, screen.Height), Colours.WinterBackground));

			DisplayObject bgBase = graphicsEngine.LibraryManager.LoadFromTemplate ("BackgroundScene");

			bgForeground = bgBase["foreground"];
			var bounds = bgForeground.GetBounds(null);
			// Each layer gets a solid strip in its own colour that starts 4 pixels above the
			// layer's bottom edge, so no gap shows at the seam.
			bgForeground.AddChild(new Block1138DisplayObject(new Vector2(bounds.Left, bounds.Bottom - 4f),
								  new Vector2(bounds.Width, 117), System.Drawing.Color.FromArgb(255,48,177,228)));

			bgMidground = bgBase["midground"];
			bounds = bgMidground.GetBounds(null);
			bgMidground.AddChild(new Block1138DisplayObject(new Vector2(bounds.Left, bounds.Bottom - 4f), 
								 new Vector2(bounds.Width, 184), System.Drawing.Color.FromArgb(255,39,143,206)));

			bgBackground = bgBase["background"];
			bounds = bgBackground.GetBounds(null);
			bgBackground.AddChild(new Block1138DisplayObject(new Vector2(bounds.Left, bounds.Bottom - 4f), 
								  new Vector2(bounds.Width, 155), System.Drawing.Color.FromArgb(255,30,119,176)));

			bgVignette = bgBase["vignette"];
			//scale to add a bit more background as we shift around when the user moves the device
			bgVignette.Scale = 4f;
		
			//align the background to the top of the screen
			var baseBounds = bgBase.GetBounds(null);
			float scrollMax = baseBounds.Height - screen.Height;
			Extensions.Align (screen, bgBase, Alignment.Centre, Alignment.Top, scrollMax);

			View.AddChild(bgBase);

			//Remove the vignette and re-add it with a different texture.
			bgVignette = bgBase["vignette"];
			// The template's own vignette is replaced by the standalone bgVignette, which is
			// centred on the screen and scaled to it with a small extra margin on each axis.
			bgVignette.RemoveFromParent();
			bgVignette = graphicsEngine.LoadFromTemplate("bgVignette");
			bgVignette.X = screen.Width * 0.5f;
			bgVignette.Y = screen.Height * 0.5f;
			View.AddChild(bgVignette);
			bounds = bgVignette.GetBounds(View);
			bgVignette.ScaleX = ((screen.Width / bounds.Width)+0.08f);
			bgVignette.ScaleY = (screen.Height / bounds.Height)+0.12f;

			//cache the original positions of the scroll layers
			positionForeground = bgForeground.Position;
			positionMidground = bgMidground.Position;

			//Rain speed
			AnimatedDisplayObject rain = (AnimatedDisplayObject)bgBackground["rain"];
			rain.PlaybackSpeed= 3f;
		}

		public bool Enabled
		{
			get;
			set;
		}

		/// <summary>
		/// Will be called when a motion event occurs.
		/// </summary>
		/// <param name="accelerometerData">The raw accelerometer data.</param>
		public void OnMotion(AccelerometerData accelerometerData)
		{
			//cache the accelerometer pitch and roll data so it can be applied
			//within the update loop
			userInput = accelerometerData.user;
		}

		/// <summary>
		/// Called once per frame, before the rendering engine has performed its work.
		/// </summary>
		public override void Update()
		{
			base.Update();

			//do nothing if disabled
			if (!Enabled)
			{
				//clear down the scroll values
				smoothInput = Vector3.Zero;
				return;
			}

			//apply some speed to the scroll 
			smoothInput.X = MilliMath.Lerp(userInput.X, smoothInput.X, 0.5f);
			smoothInput.Y = MilliMath.Lerp(userInput.Y, smoothInput.Y, 0.5f);

			//now scroll the background layers back and forth.
			float offsetX = smoothInput.X * MaxValue;
			float offsetY = smoothInput.Y * MaxValue;

			//Sets the position of the midground.
			bgMidground.Position = MilliMath.Add(positionMidground, offsetX * 0.6f, offsetY * 0.6f);

			//Sets the position of the foreground.
			bgForeground.Position = MilliMath.Add(positionForeground, offsetX, offsetY);
		}

	}
}
