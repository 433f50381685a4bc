/*
 * Carries the text, icon and presentation flags for one app screen as settable properties.
 */
namespace FreeTheFruit.Core
{
	public class AppScreenData
	{
		public AppScreenData()
		{
		}

		public string Title
		{
			get;
			set;
		}

		public string Content
		{
			get;
			set;
		}

		public bool HideExtraButtons
		{
			get;
			set;
		}

		public bool HideImage
		{
			get;
			set;
		}

		public string IconImage
		{
			get;
			set;
		}

		public bool TransitionFromBottom
		{
			get;
			set;
		}

		public bool HasTitleAndContent
		{
			get
			{
				// Title and Content must both be non-empty; if either is missing the result is
				// false.
				return !string.IsNullOrEmpty(Title) && !string.IsNullOrEmpty(Content);
			}
		}
	}
}
