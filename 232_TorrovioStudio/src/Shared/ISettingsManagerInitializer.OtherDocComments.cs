namespace Torrovio.Studio.Shared
{
	/// <summary>Represents the initializer for the settings manager.</summary>
	public interface ISettingsManagerInitializer
	{
		/// <summary>Gets a value indicating whether the initialized.</summary>
		/// <value>true if initialized, false if not.</value>
		bool Initialized { get; }

		/// <summary>Initializes the options manager.</summary>
		void Initialize();
	}
}
