/*
 * Builds ICommand instances that are wrapped in SafeDelegateCommand, for untyped or typed
 * parameters. Each command gets the message service and logger that the factory received, so every
 * command it creates shares them.
 */
using System;
using System.Windows.Input;
using Torrovio.Core.Shared.Commands;
using Torrovio.Shared;

namespace Torrovio.Core.Shared.Services
{
	/// <summary>
	/// Implements the <see cref="ICommandFactory" /> interface.
	/// </summary>
	[Registration(RegistrationType.Singleton)]
	public class CommandFactory : ICommandFactory
	{
		private readonly IMessageService mMessageService;

		private readonly ILogger mLogger;

 		/// <summary>
		/// The basic constructor.
		/// </summary>
		/// <param name="messageService">The message service.</param>
		/// <param name="logger">The logger.</param>
		public CommandFactory(IMessageService messageService, ILogger logger)
		{
			mMessageService = messageService;
			mLogger = logger;
		}

		/// <inheritdoc />
		public ICommand CreateCommand(Action<object> executeMethod, Func<object, bool> canExecuteMethod = null)
		{
			if (executeMethod == null)
			{
				throw new ArgumentNullException(nameof(executeMethod));
			}

			// With no predicate, the constructor that takes none is chosen rather than passing
			// null through.
			if (canExecuteMethod == null)
			{
				return new SafeDelegateCommand(mMessageService, mLogger, executeMethod);
			}

			return new SafeDelegateCommand(mMessageService, mLogger, executeMethod, canExecuteMethod);
		}

		/// <inheritdoc />
		public ICommand CreateCommand<T>(Action<T> executeMethod, Func<T, bool> canExecuteMethod = null) where T : class
		{
			// A null execute delegate throws before any command is built, so a command always has
			// an action.
			if (executeMethod == null)
			{
				throw new ArgumentNullException(nameof(executeMethod));
			}

			if (canExecuteMethod == null)
			{
				return new SafeDelegateCommand<T>(mMessageService, mLogger, executeMethod);
			}

			return new SafeDelegateCommand<T>(mMessageService, mLogger, executeMethod, canExecuteMethod);
		}
	}
}
