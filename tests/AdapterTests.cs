/*
 * Checks BaseSmevSupplierAdapter.ParseQuery through TestAdapter, a subclass that records the query
 * passed to Execute and lets a test switch AllowUseAdapter off. The tests pin down when ParseQuery
 * runs Execute: only for a query holding the adapter's own main tag, only while the adapter is
 * allowed, and only after CheckQuery passes. A failed check becomes an ArgumentException that
 * carries the validator's message.
 */
using System;
using IS.DaldeNia.Platform.BLL.Common;
using IS.DaldeNia.Platform.Smev.Common.Common;
using IS.DaldeNia.Platform.Smev.Common.Common.Param;
using Xunit;

namespace IS.Platform.Smev.Common.Tests
{
    public class AdapterTests
    {
        private class TestAdapter : BaseSmevSupplierAdapter
        {
            /// <summary>
            /// Returned by AllowUseAdapter, so a test can disable the adapter between two calls.
            /// </summary>
            public bool Enabled = true;
            /// <summary>
            /// Stays null until Execute runs; the tests read it to tell whether ParseQuery got that
            /// far.
            /// </summary>
            public BaseSmevSupplierQuery Executed;

            public TestAdapter() : base(null, 27) { }

            protected override string NameMainTagQuery() { return "GetDebt"; }

            protected override bool AllowUseAdapter { get { return Enabled; } }

            protected override void Execute(BaseSmevSupplierQuery query) { Executed = query; }

            public override ValidateResult CheckQuery(BaseSmevSupplierQuery query)
            {
                var inn = LoadXMLFromQuery(query.XmlQuery, "Inn");
                return new ValidateResult { IsValidate = inn.Count > 0, Message = "Не указан ИНН" };
            }
        }

        private static BaseSmevSupplierQuery Query(string xml)
        {
            return new BaseSmevSupplierQuery { XmlQuery = xml };
        }

        [Fact]
        public void ParseQuery_RunsExecuteForItsOwnTag()
        {
            var adapter = new TestAdapter();
            var query = Query("<Request><GetDebt><Inn>7701234567</Inn></GetDebt></Request>");
            adapter.ParseQuery(query);
            Assert.Same(query, adapter.Executed);
        }

        [Fact]
        public void ParseQuery_IgnoresForeignTagAndDisabledAdapter()
        {
            var adapter = new TestAdapter();
            adapter.ParseQuery(Query("<Request><GetPayments/></Request>"));
            Assert.Null(adapter.Executed);

            adapter.Enabled = false;
            // With the adapter disabled, even text that is not XML must pass without an exception.
            adapter.ParseQuery(Query("not xml"));
            Assert.Null(adapter.Executed);
        }

        [Fact]
        public void ParseQuery_FailedCheckQueryThrowsWithValidatorMessage()
        {
            var adapter = new TestAdapter();
            var ex = Assert.Throws<ArgumentException>(() => adapter.ParseQuery(Query("<GetDebt/>")));
            // The expected text is the fixed prefix, a newline, then CheckQuery's Message.
            Assert.Equal("Ошибка в запросе. " + Environment.NewLine + "Не указан ИНН", ex.Message);
            Assert.Null(adapter.Executed);
        }
    }
}
