namespace Lannetra.Components.Elster.DataServer
{
    #region Using Directives

    using System.CodeDom.Compiler;
    using Valvavel.Core.Persistence;

    #endregion
	
	[GeneratedCode("Tallatix EntityDesigner", "3.0")]
	public sealed partial class CleanupElstam : IAction
	{
		#region Constructor

		private CleanupElstam() 
		{
		}
		#endregion

		#region Public Methods

		public static System.Int32 CleanupElstamCommand()
		{
			ISqlParameterCollection parameters = (new SqlParameterCollection());
			return new ActionAccessor<CleanupElstam>().Execute(CleanupElstam.Commands.CleanupElstamCommand, parameters);
		}
		#endregion

		#region Parameters

		public sealed partial class Parameters
		{
			private Parameters() 
			{
			}
		}

		#endregion

		#region Commands

		public sealed partial class Commands
		{
			private Commands() 
			{
			}
			private static ICommandInfo _cleanupElstamCommand = new CommandInfo("CleanupElstamCommand");
			public static ICommandInfo CleanupElstamCommand
			{
				get
				{
					return _cleanupElstamCommand;
				}
			}
		}

		#endregion

		#region StoredProcedures

		public sealed partial class StoredProcedures
		{
			private StoredProcedures() 
			{
			}
		}

		#endregion

	}

}
