/*
 * Describes one tutorial step: the message label, how the player must interact, whether to show an
 * overlay, which views to highlight and an optional custom coroutine. Tiles and
 * ClearTilesOnComplete are set after construction.
 */
using System.Collections.Generic;

namespace FreeTheFruit.Core
{
	public class TutorialStep
	{
		public string MessagingLabel { get; private set; }
		public bool ShowOverlay { get; private set; }
		public List<string> HighlightedViewNames { get; private set; }
		public List<Tile> Tiles { get; set; }
		public StepInteractionType InteractionType;
		public bool ClearTilesOnComplete { get; set; }
		public StepCustomCoroutine CustomCoroutine { get;  private set; }
		public TutorialStep(string messagingLabel, StepInteractionType interactionType, bool showOverlay = false, List<string> highlightedViewNames = null, StepCustomCoroutine customCoroutine = StepCustomCoroutine.None)
		{
			MessagingLabel = messagingLabel;
			InteractionType = interactionType;
			ShowOverlay = showOverlay;
			// This parameter defaults to null, so HighlightedViewNames may be null rather than an
			// empty list.
			HighlightedViewNames = highlightedViewNames;
			CustomCoroutine = customCoroutine;

		}
	}
}
