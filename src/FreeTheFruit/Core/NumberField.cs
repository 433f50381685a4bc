/*
 * Draws a number or digit string as a row of frames from a character template inside the given
 * display object. The children are rebuilt only in Update, and only when the value has changed and
 * the object is attached to a parent.
 */
using Millipede.Core;
using System.Drawing;
using TK421;

namespace FreeTheFruit.Core
{
	/// <summary>
	/// This class re-creates the behaviour of UITextField for numbers.
	/// </summary>
	public class NumberField : AppNode
	{
		string chararacterTemplateID;
		RectangleF bounds;
		/// <summary>
		/// Last value passed to SetValue(int); the string overload leaves it untouched.
		/// </summary>
		int intValue;
		string value;
		bool redraw;

		public NumberField(DisplayObject view, string charTemplateID, RectangleF boundingArea = new RectangleF())
		{
			DisplayObject = view;
			chararacterTemplateID = charTemplateID;
			bounds = boundingArea;
			Spacing = 4f;
		}

		public DisplayObject DisplayObject
		{
			get;
			private set;
		}

		/// <summary>
		/// Character spacing in pixels.
		/// </summary>
		/// <value>The spacing.</value>
		public float Spacing
		{
			get;
			set;
		}

		public void SetValue (int val)
		{
			intValue = val;
			SetValue (val.ToString());
		}

		public void SetValue (string val)
		{
			if (val == value) {
				return;
			}

			value = val;
			redraw = true;
		}

		public int GetIntegerValue ()
		{
			return intValue;
		}

		public override void Update ()
		{
			base.Update ();

			if (DisplayObject.Parent == null || !redraw) {
				return;
			}

			DisplayObject.RemoveAllChildren ();
			var chars = value.ToCharArray ();
			float x1 = 0f;

			for (int i = 0; i < chars.Length; i++) {
				AnimatedDisplayObject character = (AnimatedDisplayObject)graphicsEngine.LibraryManager.LoadFromTemplate (chararacterTemplateID);
				int frame;

				// '/' uses frame 11, '0' uses frame 10, and '1' to '9' use their own digit as the
				// frame number.
				switch (chars [i]) {
				case '/':
					frame = 11;
					break;
				case '0':
					frame = 10;
					break;
				default:
					frame = (int)char.GetNumericValue (chars [i]);
					break;
				}

				character.GotoAndStop (frame);
				DisplayObject.AddChild (character);
				// x1 is the running edge: each glyph sits Spacing past it, and x1 then moves to
				// that glyph's right edge.
				character.X = x1 + Spacing;
				x1 = character.X + character.GetBounds (null).Right;
			}

			redraw = false;

			// A bounding width centres the row on the box: with (-160, 0, 320, 0) the centre X is
			// 0, so a row 90 wide gets X = -45.
			if (bounds.Width > 0f) {
				//re-position character
				DisplayObject.X = MilliMath.Center (bounds).X - (DisplayObject.GetBounds (DisplayObject.Parent).Width / 2);
			}
		}
	}
}
