namespace Tallatix.Elster.DataServer
{
    #region Using Directives

    using System.CodeDom.Compiler;
    using Valvavel.Core.Persistence;

    #endregion

    /// <summary>The deleting commands of Elster.sdb (SQL in Elster.sql).</summary>
    [GeneratedCode("Tallatix EntityDesigner", "3.0")]
    public sealed partial class ElsterDbActions : IAction
    {
        private ElsterDbActions()
        {
        }

        public static int CleanOldTaxCases(System.DateTime bEFORE, System.String aPPID)
        {
            ISqlParameterCollection parameters = new SqlParameterCollection();
            parameters.Add(new SqlParameter(ElsterDbActions.Parameters.BEFORE, bEFORE));
            parameters.Add(new SqlParameter(ElsterDbActions.Parameters.APPID, aPPID));
            return new ActionAccessor<ElsterDbActions>().Execute(ElsterDbActions.Commands.CleanOldTaxCases, parameters);
        }

        public static int CleanupElstamRecords(System.DateTime bEFORE)
        {
            ISqlParameterCollection parameters = new SqlParameterCollection();
            parameters.Add(new SqlParameter(ElsterDbActions.Parameters.BEFORE, bEFORE));
            return new ActionAccessor<ElsterDbActions>().Execute(ElsterDbActions.Commands.CleanupElstamRecords, parameters);
        }

        public static int CleanupSendCasesGuidList()
        {
            return new ActionAccessor<ElsterDbActions>().Execute(ElsterDbActions.Commands.CleanupSendCasesGuidList, new SqlParameterCollection());
        }

        public static int CleanupGeneralList()
        {
            return new ActionAccessor<ElsterDbActions>().Execute(ElsterDbActions.Commands.CleanupGeneralList, new SqlParameterCollection());
        }

        public sealed partial class Parameters
        {
            private Parameters()
            {
            }

            public static IParameterInfo BEFORE { get; } = new ParameterInfo("BEFORE");

            public static IParameterInfo APPID { get; } = new ParameterInfo("APPID");
        }

        public sealed partial class Commands
        {
            private Commands()
            {
            }

            public static ICommandInfo CleanOldTaxCases { get; } = new CommandInfo("CleanOldTaxCases");

            public static ICommandInfo CleanupElstamRecords { get; } = new CommandInfo("CleanupElstamRecords");

            public static ICommandInfo CleanupSendCasesGuidList { get; } = new CommandInfo("CleanupSendCasesGuidList");

            public static ICommandInfo CleanupGeneralList { get; } = new CommandInfo("CleanupGeneralList");
        }
    }
}
