/*
 * Binds LeaderboardViewModel.Scores to list rows, one row per score, showing rank, name and score
 * with thousands separators. The current player's row, matched by AppSettings.UserID, gets a green
 * background, and the other rows alternate between translucent white and purple by position.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using FreeTheFruit.Core;

namespace FreeTheFruit.Droid
{
	public class LeaderboardAdapter : BaseAdapter<Score>
	{
		private Activity context;
		private readonly LeaderboardViewModel model;

		private readonly Color WhiteText = Color.White;

		public LeaderboardAdapter(Activity context, LeaderboardViewModel model)
		{
			this.context = context;
			this.model = model;
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View view = convertView;
			if (view == null)
			{
				// Rows are inflated once and then reused through convertView. Every field,
				// including the background, is rewritten on each bind so a recycled row keeps
				// nothing from its previous score.
				view = context.LayoutInflater.Inflate(Resource.Layout.LeaderboardRow, null);
			}

			var rankLabel = view.FindViewById<TextView>(Resource.Id.rankLabel);
			var nameLabel = view.FindViewById<TextView>(Resource.Id.nameLabel);
			var scoreLabel = view.FindViewById<TextView>(Resource.Id.scoreLabel);

			rankLabel.Typeface = nameLabel.Typeface = scoreLabel.Typeface = Fonts.RouterMedium;

			var score = this.model.Scores[position];
			if (score.playerId == AppSettings.UserID)
			{
				view.SetBackgroundColor(Colours.GreenPlayerRanking.ToColor());
			}
			else
			{
				// Even positions get white at alpha 51 of 255, about 20% opacity. So position 0 is
				// translucent white and position 1 is purple.
				view.SetBackgroundColor((position % 2 == 0) ? Color.Argb(51, 255, 255, 255) : Colours.Purple.ToColor());
			}

			// N0 formats with group separators and no decimals; in an English culture, 12345 shows
			// as 12,345.
			rankLabel.Text = score.rank.ToString("N0");
			rankLabel.SetTextColor(Color.White);

			nameLabel.Text = score.name;
			nameLabel.SetTextColor(Color.White);

			scoreLabel.Text = score.score.ToString("N0");
			scoreLabel.SetTextColor(Color.White);

			return view;
		}

		public override int Count
		{
			get { return this.model.Scores.Length; }
		}

		public override Score this[int index]
		{
			get { return this.model.Scores[index]; }
		}

	}
}
