/*
 * Holds the ELSTER list data as a typed DataSet with one table, ElsterDaten, keyed by its Guid
 * column. The table builds its own row type through NewRowFromBuilder, so every row it creates or
 * yields from its enumerator is an ElsterDatenRow. Each row keeps a reference to its table and
 * reaches its cells through the table's column objects. The string and CPeriod properties map null
 * to DBNull and back, while the Guid, int and DateTime properties cast the stored value directly.
 */
namespace Valvavel.Components.ElsterControl20
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// Typed DataSet of the ELSTER list: one table ElsterDaten, one row per tax case as the list
    /// shows it.
    /// </summary>
    public class ElsterDataSet : DataSet
    {
        public ElsterDataSet()
        {
            DataSetName = "ElsterDataSet";
            ElsterDaten = new ElsterDatenDataTable();
            Tables.Add(ElsterDaten);
        }

        public ElsterDatenDataTable ElsterDaten { get; }

        public class ElsterDatenDataTable : DataTable, IEnumerable<ElsterDatenRow>
        {
            public ElsterDatenDataTable() : base("ElsterDaten")
            {
                // Columns.Add returns the new column, and keeping it in a property lets each row
                // address its cells by column object instead of looking them up by name.
                GuidColumn = Columns.Add("Guid", typeof(Guid));
                TaxTypeColumn = Columns.Add("TaxType", typeof(string));
                TaxTypeTextColumn = Columns.Add("TaxTypeText", typeof(string));
                StatusIDColumn = Columns.Add("StatusID", typeof(int));
                DeliverDateColumn = Columns.Add("DeliverDate", typeof(DateTime));
                CompanyIdColumn = Columns.Add("CompanyId", typeof(string));
                CompanyColumn = Columns.Add("Company", typeof(string));
                YearColumn = Columns.Add("Year", typeof(string));
                CodeColumn = Columns.Add("Code", typeof(string));
                UserColumn = Columns.Add("User", typeof(string));
                ActionTypeColumn = Columns.Add("ActionType", typeof(string));
                InfoTypeColumn = Columns.Add("InfoType", typeof(string));
                // CPeriod is stored as an object column; the row reads it back with
                // Field<CPeriod>, whose class constraint requires CPeriod to be a reference type.
                PeriodColumn = Columns.Add("Period", typeof(CPeriod));
                // A primary key also forbids null in that column. Rows.Add throws when a row has
                // no Guid or repeats a Guid already in the table, and Rows.Find can look a row up
                // by its Guid.
                PrimaryKey = new[] { GuidColumn };
            }

            public DataColumn GuidColumn { get; }
            public DataColumn TaxTypeColumn { get; }
            public DataColumn TaxTypeTextColumn { get; }
            public DataColumn StatusIDColumn { get; }
            public DataColumn DeliverDateColumn { get; }
            public DataColumn CompanyIdColumn { get; }
            public DataColumn CompanyColumn { get; }
            public DataColumn YearColumn { get; }
            public DataColumn CodeColumn { get; }
            public DataColumn UserColumn { get; }
            public DataColumn ActionTypeColumn { get; }
            public DataColumn InfoTypeColumn { get; }
            public DataColumn PeriodColumn { get; }

            public ElsterDatenRow NewElsterDatenRow()
            {
                // NewRow goes through NewRowFromBuilder below, so this cast always holds. The row
                // stays detached until AddElsterDatenRow adds it.
                return (ElsterDatenRow)NewRow();
            }

            public void AddElsterDatenRow(ElsterDatenRow row)
            {
                Rows.Add(row);
            }

            public void RemoveElsterDatenRow(ElsterDatenRow row)
            {
                // Rows.Remove takes the row out of the collection at once rather than only marking
                // it as deleted.
                Rows.Remove(row);
            }

            public IEnumerator<ElsterDatenRow> GetEnumerator()
            {
                foreach (DataRow row in Rows)
                {
                    // Every row in this table was made by NewRowFromBuilder, so the cast cannot
                    // fail.
                    yield return (ElsterDatenRow)row;
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            protected override DataTable CreateInstance()
            {
                // DataTable calls this when it clones or copies itself, so a clone keeps the typed
                // columns and rows.
                return new ElsterDatenDataTable();
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                // This is the only place an ElsterDatenRow is constructed; the table calls it for
                // every new or loaded row.
                return new ElsterDatenRow(builder);
            }

            protected override Type GetRowType()
            {
                // Tells DataTable which row type to use when it creates arrays of rows.
                return typeof(ElsterDatenRow);
            }
        }

        public class ElsterDatenRow : DataRow
        {
            private readonly ElsterDatenDataTable _table;

            internal ElsterDatenRow(DataRowBuilder builder) : base(builder)
            {
                // The base constructor has already set Table from the builder, so the cast runs
                // once here and each property then reaches its column directly.
                _table = (ElsterDatenDataTable)Table;
            }

            public Guid Guid
            {
                // An unset cell holds DBNull, so reading Guid before it is set throws
                // InvalidCastException; StatusID and DeliverDate behave the same way.
                get { return (Guid)this[_table.GuidColumn]; }
                set { this[_table.GuidColumn] = value; }
            }

            public string TaxType
            {
                get { return Field<string>(_table.TaxTypeColumn); }
                // The cast to object lets ?? choose DBNull.Value for a null string, because a
                // DataRow cell cannot hold null.
                set { this[_table.TaxTypeColumn] = (object)value ?? DBNull.Value; }
            }

            public string TaxTypeText
            {
                get { return Field<string>(_table.TaxTypeTextColumn); }
                set { this[_table.TaxTypeTextColumn] = (object)value ?? DBNull.Value; }
            }

            public int StatusID
            {
                get { return (int)this[_table.StatusIDColumn]; }
                set { this[_table.StatusIDColumn] = value; }
            }

            public DateTime DeliverDate
            {
                get { return (DateTime)this[_table.DeliverDateColumn]; }
                set { this[_table.DeliverDateColumn] = value; }
            }

            public string CompanyId
            {
                get { return Field<string>(_table.CompanyIdColumn); }
                set { this[_table.CompanyIdColumn] = (object)value ?? DBNull.Value; }
            }

            public string Company
            {
                get { return Field<string>(_table.CompanyColumn); }
                set { this[_table.CompanyColumn] = (object)value ?? DBNull.Value; }
            }

            public string Year
            {
                get { return Field<string>(_table.YearColumn); }
                set { this[_table.YearColumn] = (object)value ?? DBNull.Value; }
            }

            public string Code
            {
                get { return Field<string>(_table.CodeColumn); }
                set { this[_table.CodeColumn] = (object)value ?? DBNull.Value; }
            }

            public string User
            {
                get { return Field<string>(_table.UserColumn); }
                set { this[_table.UserColumn] = (object)value ?? DBNull.Value; }
            }

            public string ActionType
            {
                get { return Field<string>(_table.ActionTypeColumn); }
                set { this[_table.ActionTypeColumn] = (object)value ?? DBNull.Value; }
            }

            public string InfoType
            {
                get { return Field<string>(_table.InfoTypeColumn); }
                set { this[_table.InfoTypeColumn] = (object)value ?? DBNull.Value; }
            }

            public CPeriod Period
            {
                get { return Field<CPeriod>(_table.PeriodColumn); }
                set { this[_table.PeriodColumn] = (object)value ?? DBNull.Value; }
            }

            /// <summary>
            /// Turns DBNull back into null for the reference-type columns. Any other value is cast
            /// to T, so a cell holding a different type throws InvalidCastException.
            /// </summary>
            private T Field<T>(DataColumn column) where T : class
            {
                var value = this[column];
                return value == DBNull.Value ? null : (T)value;
            }
        }
    }
}
