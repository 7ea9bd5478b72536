namespace Torrovio.AI.Design.Models
{
    using System;
    using System.Collections.Generic;

    using Torrovio.Core.Shared.ViewModels;
    using Torrovio.Design.Models;

    /// <summary>
    /// One question put to Buddy and the answer it got; an item of the Buddy history.
    /// </summary>
    public class BuddyResponseDataModel : BindableBase
    {
        private bool mIsVisible = true;
        private bool mIsExpanded;

        public string Question { get; set; }

        public string Answer { get; set; }

        public List<BuddyResponseReferenceModel> References { get; set; } = new List<BuddyResponseReferenceModel>();

        public DateTime Timestamp { get; set; }

        /// <summary>
        /// The day of the response: the history view groups by it.
        /// </summary>
        public DateTime Date => Timestamp.Date;

        /// <summary>
        /// False for a response that is kept out of the saved history.
        /// </summary>
        public bool CanSaveResponse { get; set; } = true;

        public bool IsVisible
        {
            get => mIsVisible;
            set => SetProperty(ref mIsVisible, value);
        }

        public bool IsExpanded
        {
            get => mIsExpanded;
            set => SetProperty(ref mIsExpanded, value);
        }
    }
}
