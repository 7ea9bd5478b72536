namespace RaltaRix.OCR
{
	/// <summary>
	/// Parameters of an "automate child" search: find a prompt text, then the element next to it.
	/// </summary>
	public static class AutomateChildParameters
	{
		/// <summary>The technique for matching the prompt text.</summary>
		public enum MatchingStrategy
		{
			Exact,
			Contains
		}

		/// <summary>Where the adjacent element lies relative to the prompt; FromPoint takes the prompt itself.</summary>
		public enum SearchPosition
		{
			Right,
			Left,
			Above,
			Below,
			FromPoint
		}

		/// <summary>
		/// The edge of the prompt the distance limit is measured from. Callers name the horizontal edges
		/// Left, Right and Center as well; they are the start, end and center.
		/// </summary>
		public enum DistanceFrom
		{
			FromStart,
			FromEnd,
			FromCenter,
			Left = FromStart,
			Right = FromEnd,
			Center = FromCenter
		}
	}
}
