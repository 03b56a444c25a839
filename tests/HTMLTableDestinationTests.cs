using Microsoft.SqlServer.Dts.Pipeline;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using Xunit;

namespace ZalnoVia.SSIS.Tests
{
    public class HTMLTableDestinationTests
    {
        private const string TABLE_START = "<TABLE BORDER=\"1\">";

        [Fact]
        public void RendersRowsIntoTheTableAndRowCountVariables()
        {
            Host host = new Host();
            host.Attach(new VirtualInputColumn("Name", DataType.DT_WSTR, 1), new VirtualInputColumn("Qty", DataType.DT_I4, 2));
            Assert.Equal(DTSValidationStatus.VS_ISVALID, host.Component.Validate());

            string html = host.Run(new object[] { "Ann", 3 }, new object[] { "Bob", 5 });

            Assert.Equal(TABLE_START + "<TR><TH>Name</TH><TH>Qty</TH></TR><TR><TD>Ann</TD><TD>3</TD></TR><TR><TD>Bob</TD><TD>5</TD></TR></TABLE>", html);
            Assert.Equal(2, host.Variables["User::RowCount"]);
        }
    }
}
