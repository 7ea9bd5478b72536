namespace Torrovio.Studio.Services
{
	/// <summary>Represents the options event interface.</summary>
	public interface IOptionsEvents
	{
		/// <summary>Notifies the changed.</summary>
		void NotifyChanged();
	}
}
