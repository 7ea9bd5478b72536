/*
 * Decides once, at construction, whether generic events should be initialized for HTML documents,
 * depending on whether the site provides an adapter event service. It then applies that decision
 * to each document passed to HandleDocument.
 */
using System.ComponentModel;
using RaltaRix.Adapters.Events;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Web
{
    /// <summary>
    /// This class ensures that the generic events are subscribed for 
    /// a Microsoft HTML translator document.
    /// </summary>
    public class MicrosoftHtmlEventHelper
    {
	    private readonly bool mEnabled;
	    private readonly bool mSubscribeAll;
	    private readonly bool mSubscribeButtons;
	    private readonly bool mSubscribeRadioButtons;
	    private readonly bool mSubscribeListBoxes;
	    private readonly bool mSubscribeComboBoxes;
	    private readonly bool mSubscribeForms;
	    private readonly bool mSubscribeLinks;
	    private readonly bool mSubscribeImages;
	    private readonly bool mSubscribeTextBoxes;

        #region Construction

        public MicrosoftHtmlEventHelper(ISite site)
        {
            // The as cast yields null when the service is absent or of another type, leaving
            // mEnabled and every subscription flag false.
            var service = site.GetService(typeof(IAdapterEventService)) as IAdapterEventService;
            if (service != null)
            {
                mEnabled = true;
                // Each flag records whether the service is configured for that target interface.
                mSubscribeAll = service.IsConfiguredType(typeof(IControlTarget));
                mSubscribeButtons = service.IsConfiguredType(typeof(IButtonTarget));
                mSubscribeRadioButtons = service.IsConfiguredType(typeof(IRadioButtonTarget));
                mSubscribeListBoxes = service.IsConfiguredType(typeof(IListBoxTarget));
                mSubscribeComboBoxes = service.IsConfiguredType(typeof(IComboBoxTarget));
                mSubscribeForms = service.IsConfiguredType(typeof(IHtmlFormTarget));
                mSubscribeLinks = service.IsConfiguredType(typeof(ILinkTarget));
                mSubscribeImages = service.IsConfiguredType(typeof(IImageTarget));
                mSubscribeTextBoxes = service.IsConfiguredType(typeof(ITextBoxBaseTarget));
            }
        }
        #endregion

        #region Processing
        public void HandleDocument(HtmlDocument document)
        {
            // Only mEnabled gates the call, and the call is made for every document passed in,
            // with no record of documents already handled.
            if (mEnabled)
            {
                document.InitializeGenericEvents();
            }
        }
        #endregion
    }
}
