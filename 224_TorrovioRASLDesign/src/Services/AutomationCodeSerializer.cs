/*
 * Converts the designer's root automation document into RASL source text and writes it next to the
 * given path with a .rasl extension. Serialize gets the designer host from the supplied container.
 * It then builds a syntax tree with a creator resolved from the DI provider on each call, and runs
 * the formatter over that tree. After that it asks the source generator for text and writes the
 * result through the file service.
 */
using System;
using System.IO;
using System.ComponentModel.Design;

namespace Torrovio.RASL.Design.Services
{
	[Torrovio.RaltaRix.Service(typeof(IAutomationCodeSerializer), Torrovio.RaltaRix.ServiceType.Singleton, Torrovio.RaltaRix.SupportedContainers.Studio | Torrovio.RaltaRix.SupportedContainers.Designer)]
	public class AutomationCodeSerializer : IAutomationCodeSerializer
	{
		private readonly Torrovio.Shared.IDIProvider mDIProvider;
		private readonly Torrovio.Shared.IFileService mFileService;
		private readonly Torrovio.RASL.Parser.Services.ISyntaxFormatter mSyntaxFormatter;
		private readonly Torrovio.RASL.Parser.Services.ISourceGenerator mSourceGenerator;

		public AutomationCodeSerializer(
			Torrovio.Shared.IDIProvider diProvider,
			Torrovio.Shared.IFileService fileService,
			Torrovio.RASL.Parser.Services.ISyntaxFormatter syntaxFormatter,
			Torrovio.RASL.Parser.Services.ISourceGenerator sourceGenerator )
		{
			mDIProvider = diProvider;
			mFileService = fileService;
			mSyntaxFormatter = syntaxFormatter;
			mSourceGenerator = sourceGenerator;
		}

		public void Serialize( Torrovio.Shared.IDIContainer container, string path )
		{
			if ( container == null )
				throw new ArgumentNullException( nameof( container ) );

			// An empty path is rejected the same way as a null one, with ArgumentNullException.
			if ( String.IsNullOrEmpty( path ) )
				throw new ArgumentNullException( nameof( path ) );

			// Get the design host from the container
			IDesignerHost designerHost = container.GetInstance<IDesignerHost>();

			// Get the root component
			var automator = designerHost.RootComponent as global::RaltaRix.Automation.IAutomator;
			// When the root component is missing or is not an IAutomator, nothing is written and
			// no error is raised.
			if ( automator == null )
				return;

			// Create a syntax tree from the design content
			var syntaxCreator = mDIProvider.GetInstance<IAutomationSyntaxCreator>();
			// The cast throws InvalidCastException if the automator's document is not an
			// IDesignAutomationDocument.
			var syntax = syntaxCreator.CreateSyntax( (global::RaltaRix.Automation.Design.IDesignAutomationDocument)automator.AutomationDocument );

			// Format the syntax
			mSyntaxFormatter.Format( syntax );

			// Generate RASL source code
			var code = mSourceGenerator.GetSource( syntax );

			// Write to file
			var newPath = Path.ChangeExtension( path, ".rasl" );
			// ChangeExtension replaces whatever extension the path had, so "flow.xml" is written
			// as "flow.rasl", and an extensionless "flow" also becomes "flow.rasl".
			mFileService.WriteAllText( newPath, code );
		}
	}
}
